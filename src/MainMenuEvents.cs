using UnityEngine;
using UnityEngine.UI;

#if DUPLICATE_OF_CORE_TYPE
public interface IMainMenuWindow
{
	void Close();

	void Init();
}
#endif

public class MainMenuEvents : Singleton<MainMenuEvents>
{
	private UIFocusManager _focusManager;
	private IMainMenuWindow _focusedRightPanel;

	public Button ResumeButton;
	public Button DisconnectButton;
	public Button JoinButton;
	public Button LocalPlayButton;
	public Button HostButton;
	public Button OptionsButton;
	public Button QuitButton;
	public Button ChangeLogButton;

	public GameObject Background;
	public GameObject FadeBackImage;

	public OptionsMenu OptionsMenu;
	public ChangeLogWindow ChangeLogWindow;


	/// <summary>
	/// Start in the pre-game menu: join and change log are shown; resume, disconnect, local play
	/// and host stay hidden until the state changes.
	/// </summary>
	void Start()
	{
		_focusManager = FindObjectOfType<UIFocusManager>();

		ChangeLogWindow = Singleton<ChangeLogWindow>.Instance;

		Singleton<GameManager>.Instance.OnGameStateChange += StateChanged;

		ResumeButton.gameObject.SetActive(false);
		DisconnectButton.gameObject.SetActive(false);

		FadeBackImage.gameObject.SetActive(false);

		JoinButton.gameObject.SetActive(true);
        ChangeLogButton.gameObject.SetActive(true);

		LocalPlayButton.gameObject.SetActive(false);
		HostButton.gameObject.SetActive(false);
	}

	public void StateChanged(EGameState oldState, EGameState newState)
	{
		UpdateFromState(newState);
	}

	public void UpdateFromState(EGameState state)
	{
		// A connected client hides the menu backdrop behind a fade and offers resume and
		// disconnect.
		if (state == EGameState.ClientReady) //ingame
		{
			ResumeButton.gameObject.SetActive(true);
			DisconnectButton.gameObject.SetActive(true);

			Background.SetActive(false);
			FadeBackImage.SetActive(true);

			LocalPlayButton.gameObject.SetActive(false);
			HostButton.gameObject.SetActive(false);

			OptionsButton.gameObject.SetActive(true);
			QuitButton.gameObject.SetActive(true);
		}
		else if (state == EGameState.Hosting)
		{
			// Hosting offers disconnect but not resume, and leaves both backdrops as they were.
			ResumeButton.gameObject.SetActive(false);
			DisconnectButton.gameObject.SetActive(true);

			LocalPlayButton.gameObject.SetActive(false);
			HostButton.gameObject.SetActive(false);

			OptionsButton.gameObject.SetActive(true);
			QuitButton.gameObject.SetActive(true);
		}
        else
		{
			FadeBackImage.SetActive(false);
			Background.SetActive(true);

			// Every state outside a game shows the menu; a join passes through several of them.
			if (!_focusManager.IsMenuFocused())
			{
				_focusManager.ToggleMainMenu();
			}

			ResumeButton.gameObject.SetActive(false);
			DisconnectButton.gameObject.SetActive(false);

			OptionsButton.gameObject.SetActive(true);
			QuitButton.gameObject.SetActive(true);
		}

        // A host with a display also gets the console opened.
        if (state == EGameState.Hosting && !GameManager.Instance.HeadlessBuild)
        {
            Singleton<ConsoleUIManager>.Instance.Open();
        }
	}

    void Update() {}

	public void Resume()
	{
		_focusManager.ToggleMainMenu();
	}

	public void Disconnect()
	{
		GameManager.Instance.Disconnect();
	}

	public void HostLocal()
	{
		// Same port as ConnectLocal, so a local client finds this host.
		GameManager.Instance.Host(12871, null, "DiemensLand");
	}

	public void ConnectLocal()
	{
		// Loopback, so this connects only to a host on the same machine.
		GameManager.Instance.Connect("127.0.0.1", 12871);
	}

	public void CancelConnect()
	{
		GameManager.Instance.CancelConnect();
	}

	public void OpenOptions()
	{
		Singleton<UnityAnalyticsIntegration>.Instance.CustomEvent("Options Menu Opened", true);
		ChangePanel(OptionsMenu);
	}

	public void OpenChangeLog()
	{
		Singleton<UnityAnalyticsIntegration>.Instance.CustomEvent("Change Log Opened", true);
		ChangePanel(ChangeLogWindow);
	}

	public void OpenServerBrowser()
	{
		Singleton<UnityAnalyticsIntegration>.Instance.CustomEvent("Server Browser Opened", true);
		ChangePanel(Singleton<ServerBrowserWindow>.Instance);
	}

	public void Quit()
	{
		Application.Quit();
	}
	
	/// <summary>
	/// Only one right-hand panel is open at a time: the old one closes before the new one
	/// initialises. Reopening the same panel closes it, then initialises it again.
	/// </summary>
	private void ChangePanel(IMainMenuWindow window)
	{
		if (_focusedRightPanel != null)
		{
			_focusedRightPanel.Close();
		}

		window.Init();
		_focusedRightPanel = window;
	}

}
