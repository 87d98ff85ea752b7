/*
 * Builds the control-binding page of the options menu and carries edits through to the player's
 * Rewired maps and PlayerPrefs. Init captures all Rewired actions, and Load fills one
 * OptionsControlAssigner row per user-assignable button action, reusing rows across loads and
 * hiding spare ones. A row's left click starts a five-second listen in Update, which turns the
 * first keyboard key or mouse button into a pending ElementAssignment stored on that row. Nothing
 * touches the maps until Apply, which runs only after SetDirty. It writes pending and cleared rows
 * into the keyboard or mouse map, stores mouse sensitivity and Y inversion, and saves XML to three
 * PlayerPrefs keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class ControlMenuManager : MonoBehaviour
{
    public Transform ControlAssignContainer;

    public GameObject ControlAssignPrefab;

    public GameObject InputListenerPrompt;

    public Text ListenerCountDown;

    /// <summary>
    /// Read by OptionsControlAssigner.ListenForNewMapping to refuse a second listen, and by Update
    /// to drive the prompt.
    /// </summary>
    public bool ListeningForMapping;

    /// <summary>
    /// Init must run first: it fills this list and calls Load, which sets the player, the maps and
    /// the rows that Apply and ResetControls use.
    /// </summary>
    private List<InputAction> _actions;

    /// <summary>
    /// A pool of rows kept across loads; rows beyond the number of bindable actions are
    /// deactivated, not destroyed.
    /// </summary>
    private List<OptionsControlAssigner> _assigners;

    /// <summary>
    /// The row whose binding is being listened for; set by StartListeningForNewMapping and read by
    /// Update.
    /// </summary>
    private OptionsControlAssigner _currentAssigner;

    private Player _currentControlPlayer;

    private InputBehavior _currentInputBehavior;

    /// <summary>
    /// The keyboard and mouse maps come from the first entry of the player's save data in Load;
    /// Apply edits and serializes them.
    /// </summary>
    private KeyboardMap _keyboardMap;

    private MouseMap _mouseMaps;

    public SimpleSliderSync MouseSensitivitySlider;

    public CustomToggle InvertYToggle;

    /// <summary>
    /// Seconds left in the current listen; it starts at 5 and counts down in Update.
    /// </summary>
    private float _promptTime;

    /// <summary>
    /// Set by SetDirty from row edits, captured input, the sensitivity slider and the Y-inversion
    /// toggle; Apply does nothing while it is false.
    /// </summary>
    private bool _isDirty;

	private void Start() 
	{
		// A change to either control marks the page dirty so Apply will save it.
		this.MouseSensitivitySlider.OnValueChanged.AddListener(this.SetDirty);
		this.InvertYToggle.onValueChanged.AddListener((bool x) => this.SetDirty());
	}
	
    public void Init()
    {
        this._actions = new List<InputAction>(ReInput.mapping.Actions);
        this.Load();
        // Load assigns the slider and the toggle, which can fire the listeners added in Start and
        // call SetDirty; clearing the flag afterwards keeps a fresh open from counting as an edit.
        this._isDirty = false;
    }

    private void Load()
    {
        if (this._assigners == null)
        {
            this._assigners = new List<OptionsControlAssigner>();
        }
        this._currentControlPlayer = Singleton<GameManager>.Instance.CurrentPlayerInput;
        this._keyboardMap = this._currentControlPlayer.GetSaveData(true).keyboardMapSaveData[0].keyboardMap;
        this._mouseMaps = this._currentControlPlayer.GetSaveData(true).mouseMapSaveData[0].GetMap<MouseMap>();
        // Rewired input behavior 0 of player 0 supplies the mouse sensitivity that Apply later
        // writes back.
        this._currentInputBehavior = ReInput.mapping.GetInputBehavior(0, 0);
        // This reverses the mapping in Apply (slider squared over 900): a sensitivity of 0.25
        // gives sqrt(225) = 15 on the slider.
        this.MouseSensitivitySlider.Value = Mathf.Sqrt(this._currentInputBehavior.mouseXYAxisSensitivity * 900f);
        // Y inversion is read from the mouse map, so the maps must be set before this line.
        this.InvertYToggle.isOn = this.GetYInversion();
        int row = 0;
        for (int i = 0; i < this._actions.Count; i++)
        {
            InputAction inputAction = this._actions[i];
            // Only actions that are user-assignable and not axes get a row.
            if (inputAction.type == InputActionType.Axis || !inputAction.userAssignable)
            {
                continue;
            }
            OptionsControlAssigner optionsControlAssigner;
            // row grows by one for each bound action, and a row is added only when row equals the
            // pool size, so the new row lands at index row and the next line picks it up.
            if (row >= this._assigners.Count)
            {
                GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.ControlAssignPrefab);
                gameObject.transform.SetParent(this.ControlAssignContainer);
                optionsControlAssigner = gameObject.GetComponent<OptionsControlAssigner>();
                this._assigners.Add(optionsControlAssigner);
            }
            optionsControlAssigner = this._assigners[row];
            optionsControlAssigner.gameObject.SetActive(true);
            // Rows call back into this manager to start listening and to mark the page dirty.
            optionsControlAssigner.Manager = this;
            row++;
            optionsControlAssigner.SetData(inputAction.descriptiveName, inputAction);
        }
        // Example: with 12 pooled rows and 9 bindable actions, rows 9 to 11 are hidden.
        for (int j = row; j < this._assigners.Count; j++)
        {
            this._assigners[j].gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (this.ListeningForMapping)
        {
            // The prompt stays visible for the whole listen and is hidden by the else branch once
            // ListeningForMapping is cleared.
            this.InputListenerPrompt.SetActive(true);
            this._promptTime -= Time.deltaTime;
            // The countdown rounds up, so 4.2 seconds left shows 5 and 0.3 shows 1.
            this.ListenerCountDown.text = Mathf.CeilToInt(this._promptTime).ToString();
            // The keyboard is polled on every frame of the listen, and the first pressed key ends
            // it.
            ControllerPollingInfo controllerPollingInfo = Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.Keyboard.PollForFirstKey();
            if (controllerPollingInfo.success)
            {
                ElementAssignment result;
                // With no current binding, the assignment creates a new element map. With a
                // binding, it carries that element map's id so that ReplaceOrCreateElementMap in
                // Apply replaces it.
                if (this._currentAssigner.ActionElementMap == null)
                {
                    result = new ElementAssignment(ControllerType.Keyboard, ControllerElementType.Button, controllerPollingInfo.elementIdentifierId, AxisRange.Full, controllerPollingInfo.keyboardKey, ModifierKeyFlags.None, this._currentAssigner.Action.id, Pole.Positive, false);
                }
                else
                {
                    result = new ElementAssignment(ControllerType.Keyboard, ControllerElementType.Button, controllerPollingInfo.elementIdentifierId, AxisRange.Full, controllerPollingInfo.keyboardKey, ModifierKeyFlags.None, this._currentAssigner.Action.id, Pole.Positive, false, this._currentAssigner.ActionElementMap.id);
                }
                // Override is the element name the row shows until Apply.
                this._currentAssigner.Override = controllerPollingInfo.elementIdentifierName;
                this.StopListeningForNewMapping(result);
                this.SetDirty();
            }
            // Mouse buttons are polled after the keyboard in the same frame.
            controllerPollingInfo = Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.Mouse.PollForFirstButton();
            if (controllerPollingInfo.success)
            {
                // This short constructor takes only the element id and the action id; Apply sends
                // any assignment whose controller type is not Keyboard to the mouse map.
                ElementAssignment result = new ElementAssignment(controllerPollingInfo.elementIdentifierId, this._currentAssigner.Action.id, false);
                this._currentAssigner.Override = controllerPollingInfo.elementIdentifierName;
                this.StopListeningForNewMapping(result);
                this.SetDirty();
            }
            // A timeout ends the listen and leaves no pending change on the row.
            if (this._promptTime < 0f)
            {
                this.StopListeningForNewMapping();
            }
        }
        else
        {
            this.InputListenerPrompt.SetActive(false);
        }
    }

    public void StartListeningForNewMapping(OptionsControlAssigner optionsControlAssigner)
    {
        this.ListeningForMapping = true;
        this._currentAssigner = optionsControlAssigner;
        // A five-second window, which Update counts down.
        this._promptTime = 5f;
    }

    public void StopListeningForNewMapping(ElementAssignment result)
    {
        // Marks the row so that Apply writes ReplaceAction into a map; the map itself is untouched
        // until then.
        this._currentAssigner.HasUnappliedChange = true;
        this._currentAssigner.ReplaceAction = new ElementAssignment?(result);
        this.StopListeningForNewMapping();
    }

    public void StopListeningForNewMapping()
    {
        this.ListeningForMapping = false;
    }

    /// <summary>
    /// Deletes the three PlayerPrefs keys that Apply writes, reloads Rewired's default keyboard and
    /// mouse maps for the player, re-enables all maps and rebuilds the rows and sensitivity through
    /// Load.
    /// </summary>
    public void ResetControls()
    {
        PlayerPrefs.DeleteKey("HWConfig_InputBehaviour");
        PlayerPrefs.DeleteKey("HWConfig_KeyboardMapping");
        PlayerPrefs.DeleteKey("HWConfig_MouseMapping");
        Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
        Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
        this._currentControlPlayer.controllers.maps.SetAllMapsEnabled(true);
        Singleton<OptionsManager>.Instance.ControlMappingQuery.Clear(string.Empty);
        this.Load();
    }

    public void SetDirty()
    {
        this._isDirty = true;
    }

    public void Apply()
    {
        // When nothing was marked dirty, all writes are skipped, including sensitivity and
        // PlayerPrefs.
        if (!this._isDirty)
        {
            return;
        }
        this._isDirty = false;
        // Every pooled row is visited, hidden ones included, and each is Reset afterwards, so
        // pending state is used up here.
        foreach (OptionsControlAssigner optionsControlAssigner in this._assigners)
        {
            if (optionsControlAssigner.HasUnappliedChange)
            {
                optionsControlAssigner.HasUnappliedChange = false;
                if (optionsControlAssigner.ReplaceAction != null)
                {
                    // A keyboard assignment goes to the keyboard map and any other to the mouse map.
                    if (optionsControlAssigner.ReplaceAction.Value.controllerType == ControllerType.Keyboard)
                    {
                        this._keyboardMap.ReplaceOrCreateElementMap(optionsControlAssigner.ReplaceAction.Value);
                    }
                    else
                    {
                        this._mouseMaps.ReplaceOrCreateElementMap(optionsControlAssigner.ReplaceAction.Value);
                    }
                }
                else if (optionsControlAssigner.ElementMappingID >= 0)
                {
                    // A cleared row deletes the element map with the id recorded when the row
                    // was loaded, from the map (keyboard or mouse) that binds it to the row's
                    // action. An id of -1 means nothing was mapped.
                    int id = optionsControlAssigner.ElementMappingID;
                    // The lookup matches both id and action, so a keyboard element map with the
                    // same id but bound to another action does not pull the deletion to the
                    // keyboard map.
                    ControllerMap map = this._keyboardMap.AllMaps.Any(x => x.id == id && x.actionId == optionsControlAssigner.Action.id) ? (ControllerMap)this._keyboardMap : this._mouseMaps;
                    map.DeleteElementMap(id);
                }
            }
            optionsControlAssigner.Reset();
        }
        // Example: a slider value of 15 gives 15^2 / 900 = 0.25.
        this._currentInputBehavior.mouseXYAxisSensitivity = Mathf.Pow(this.MouseSensitivitySlider.Value, 2f) / 900f;
        // Y inversion is written into the mouse map before that map is serialized on the next
        // line.
        this.SetYInversion(this.InvertYToggle.isOn);
        PlayerPrefs.SetString("HWConfig_MouseMapping", this._mouseMaps.ToXmlString());
        string text = this._currentInputBehavior.ToXmlString();
        PlayerPrefs.SetString("HWConfig_InputBehaviour", text);
        this._currentInputBehavior.ImportXmlString(text);
        text = this._keyboardMap.ToXmlString();
        PlayerPrefs.SetString("HWConfig_KeyboardMapping", text);
        Singleton<OptionsManager>.Instance.ControlMappingQuery.Clear(string.Empty);
    }

    /// <summary>
    /// The first mouse element map bound to action id 30 decides the result; if there is none, the
    /// result is false.
    /// </summary>
    private bool GetYInversion()
    {
        IEnumerable<ActionElementMap> allMaps = this._mouseMaps.AllMaps;
        foreach (ActionElementMap actionElementMap in allMaps)
        {
            if (actionElementMap.actionId == 30)
            {
                return actionElementMap.invert;
            }
        }
        return false;
    }

    /// <summary>
    /// Unlike GetYInversion, this updates every mouse element map bound to action id 30, not only
    /// the first.
    /// </summary>
    private void SetYInversion(bool b)
    {
        IEnumerable<ActionElementMap> allMaps = this._mouseMaps.AllMaps;
        foreach (ActionElementMap actionElementMap in allMaps)
        {
            if (actionElementMap.actionId == 30)
            {
                actionElementMap.invert = b;
            }
        }
    }
}
