/*
 * An options window with Graphics, Sound and Controls tabs. It edits a copy of the OptionsManager
 * configuration, which OptionsComponent children read and write through GetConfig and SetConfig.
 * Apply hands the copy to OptionsManager, applies the control page and closes; Close alone leaves
 * OptionsManager unchanged. Init must run before use, to take the copy, wire the reset button and
 * initialize the control page.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenu : MonoBehaviour, IMainMenuWindow
{
	public enum Tab
	{
		Graphics,
		Sound,
		Controls
	}

	public ControlMenuManager ControlManager;

	public GameObject ControlsContainer;

	public Toggle ControlsToggle;

	public OptionsMenu.Tab CurrentTab;

	public GameObject GraphicsContainer;

	public Toggle GraphicsToggle;

	public Button ResetControlsButton;

	public GameObject SoundContainer;

	public Toggle SoundToggle;

	private OptionsManager _optionsManager;

	/// <summary>
	/// A value copy, since OptionsConfiguration is a struct, so edits do not reach OptionsManager
	/// before Apply.
	/// </summary>
	private OptionsConfiguration _tempConfiguration;

	private MainMenuEvents _events;

	public OptionsConfiguration GetConfig()
	{
		return this._tempConfiguration;
	}

	public void SetConfig(OptionsConfiguration newConfig)
	{
		this._tempConfiguration = newConfig;
	}

	public void Init()
	{
		// Removing the old listeners first keeps repeated Init calls from stacking reset handlers.
		this.ResetControlsButton.onClick.RemoveAllListeners();
		this.ResetControlsButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnResetClicked));
		this._optionsManager = Singleton<OptionsManager>.Instance;
		this._events = base.transform.GetComponentInAncestors<MainMenuEvents>();
		this._tempConfiguration = this._optionsManager.CurrentOptions;
		this.ControlManager.Init();
		base.gameObject.SetActive(true);
	}

	private void OnResetClicked()
	{
		OptionsConfiguration defaultOptionsConfiguration = this._optionsManager.GetDefaultOptionsConfiguration();
		// A reset affects only the current tab: the Graphics or Sound group is taken from the
		// defaults, or the control bindings are reset.
		switch (this.CurrentTab)
		{
		case OptionsMenu.Tab.Graphics:
			this._tempConfiguration.Graphics = defaultOptionsConfiguration.Graphics;
			break;
		case OptionsMenu.Tab.Sound:
			this._tempConfiguration.Sound = defaultOptionsConfiguration.Sound;
			break;
		case OptionsMenu.Tab.Controls:
			this.ControlManager.ResetControls();
			break;
		}
		this.Refresh();
	}

	private void Refresh()
	{
		// Without includeInactive, only widgets on active objects refresh; widgets on hidden tabs
		// reload in their own OnEnable.
		OptionsComponent[] componentsInChildren = base.gameObject.GetComponentsInChildren<OptionsComponent>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].UpdateValueFromConfig();
		}
	}

	private void Update()
	{
		// The toggles are checked in order on every frame, so the first one that is on picks the
		// tab; with none on, the last state stays.
		if (this.GraphicsToggle.isOn)
		{
			this.CurrentTab = OptionsMenu.Tab.Graphics;
			this.GraphicsContainer.SetActive(true);
			this.SoundContainer.SetActive(false);
			this.ControlsContainer.SetActive(false);
			this.ResetControlsButton.gameObject.SetActive(true);
		}
		else if (this.SoundToggle.isOn)
		{
			this.CurrentTab = OptionsMenu.Tab.Sound;
			this.GraphicsContainer.SetActive(false);
			this.SoundContainer.SetActive(true);
			this.ControlsContainer.SetActive(false);
			this.ResetControlsButton.gameObject.SetActive(true);
		}
		else if (this.ControlsToggle.isOn)
		{
			this.CurrentTab = OptionsMenu.Tab.Controls;
			this.GraphicsContainer.SetActive(false);
			this.SoundContainer.SetActive(false);
			this.ControlsContainer.SetActive(true);
			this.ResetControlsButton.gameObject.SetActive(true);
		}
	}

	public void Apply()
	{
		this._optionsManager.SetNewConfiguration(this._tempConfiguration);
		this.ControlManager.Apply();
		this.Close();
	}

	public void Close()
	{
		base.gameObject.SetActive(false);
		// Falls back to the MainMenuEvents singleton when no ancestor was found or Init never ran.
		if (this._events == null)
		{
			this._events = Singleton<MainMenuEvents>.Instance;
		}
		this._events.UpdateFromState(Singleton<GameManager>.Instance.GameState);
	}
}
