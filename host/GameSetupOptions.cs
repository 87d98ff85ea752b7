/*
 * Builds the options side of the scene at start-up. It turns analytics on, gives the debug overlay
 * its output text and adds voice chat parts to the player prefab's server, proxy and owner
 * objects. It then builds the options window and loads translations. BuildOptionsMenu creates the
 * window inactive, fills every reference of OptionsMenu and ControlMenuManager, and hangs it under
 * the main menu when one exists. Field builds the stepper that the language and terrain options
 * share, and each option names its setting by GroupName and VariableName.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene's Options objects: analytics, the debug overlay's text, the voice relay on the player
/// and the options window.
/// </summary>
public static partial class GameSetup
{
    private static void BuildOptions()
    {
        Manager<UnityAnalyticsIntegration>(0, x => x.AnalyticsEnabled = true);
        // The scene must already hold an InstantDebug; its Output becomes a new Text child named
        // Output under it.
        InstantDebug debug = Object.FindObjectOfType<InstantDebug>();
        debug.Output = Child<Text>("Output", debug.transform);

        uLink.NetworkView player = Prefabs.Find(x => x.name == "Player");
        // When no prefab is named Player, the voice components are skipped and the rest of the
        // set-up still runs.
        if (player != null)
        {
            player.gameObject.AddComponent<VoiceChatServer>();
            // The server object gets VoiceChatServer and the proxy copy gets VoiceChatWorker; only
            // the owner copy gets the microphone input and sender below.
            player.GetComponent<NetworkInstantiateConfig>().ProxyObject.AddComponent<VoiceChatWorker>();
            // The owner's copy is the local player, which only a client (a display build) has.
            GameObject owner = player.GetComponent<NetworkInstantiateConfig>().OwnerObject;
            owner.AddComponent<CustomMicrophoneInputModule>();
            owner.AddComponent<VoiceChatSender>();
        }

        BuildOptionsMenu();

        // The scene's start-up reads the translation files before OptionsManager applies the saved
        // language.
        LocalizationUtilities.LoadTranslationsFromFile();
    }

    /// <summary>
    /// The options window, closed: tab toggles and containers, one control of each kind, and the
    /// controls tab with its assigner row template.
    /// </summary>
    private static void BuildOptionsMenu()
    {
        var root = new GameObject("OptionsMenu");
        // The root is deactivated before OptionsMenu is added, so the menu starts closed and its
        // Unity start-up callbacks wait until it is opened, by which time every field below is
        // set.
        root.SetActive(false);
        OptionsMenu menu = root.AddComponent<OptionsMenu>();
        menu.GraphicsToggle = Child<Toggle>("GraphicsTab", root.transform);
        // The graphics tab starts selected; the sound and controls toggles keep their default
        // state.
        menu.GraphicsToggle.isOn = true;
        menu.SoundToggle = Child<Toggle>("SoundTab", root.transform);
        menu.ControlsToggle = Child<Toggle>("ControlsTab", root.transform);
        menu.ResetControlsButton = Child<Button>("Reset", root.transform);
        Child<Button>("Apply", root.transform).onClick.AddListener(menu.Apply);
        Child<Button>("Close", root.transform).onClick.AddListener(menu.Close);
        // Every option below is parented to one of these three containers, which is how it lands
        // in a tab.
        menu.GraphicsContainer = new GameObject("Graphics");
        menu.GraphicsContainer.transform.SetParent(root.transform);
        menu.SoundContainer = new GameObject("Sound");
        menu.SoundContainer.transform.SetParent(root.transform);
        menu.ControlsContainer = new GameObject("Controls");
        menu.ControlsContainer.transform.SetParent(root.transform);

        // Every option pairs a GroupName with a VariableName; the Toggle built for SSAO is a child
        // with no stored reference here.
        OptionsToggle ssao = Child<OptionsToggle>("SSAO", menu.GraphicsContainer.transform);
        ssao.GroupName = "Graphics";
        ssao.VariableName = "SSAOOn";
        Child<Toggle>("Toggle", ssao.transform);
        LanguagePickerOption language = Child<LanguagePickerOption>("Language", menu.GraphicsContainer.transform);
        language.GroupName = "Language";
        language.VariableName = "CurrentLanguage";
        Field(language.transform);
        OptionsIntEnum terrain = Child<OptionsIntEnum>("TerrainQuality", menu.GraphicsContainer.transform);
        terrain.GroupName = "Graphics";
        terrain.VariableName = "TerrainQuality";
        // The stepper's entries are these three keys, kept in this order.
        Field(terrain.transform).Enum = new[] { "Options/Low", "Options/Medium", "Options/High" };
        OptionsDropdown quality = Child<OptionsDropdown>("Quality", menu.GraphicsContainer.transform);
        quality.GroupName = "Graphics";
        quality.VariableName = "ShadowResolution";
        // The same DropdownMenu is both quality.Menu and the local used to wire its parts.
        DropdownMenu dropdown = quality.Menu = quality.gameObject.AddComponent<DropdownMenu>();
        dropdown.CurrentOptionText = Child<Text>("Text", quality.transform);
        dropdown.ClosedButton = Child("Closed", quality.transform);
        dropdown.MenuContainer = Child("Options", quality.transform);
        // The button template is registered under UI/DropdownButton with a Text child, and only
        // its GameObject is kept on the dropdown.
        dropdown.DropdownButtonPrefab = Prefab<Button>("UI/DropdownButton", x => Child<Text>("Text", x.transform)).gameObject;
        OptionsSlider master = Child<OptionsSlider>("MasterVolume", menu.SoundContainer.transform);
        master.GroupName = "Sound";
        master.VariableName = "MasterVolume";
        // The master volume slider spans 0 to 100; its Slider and InputField children carry no
        // stored reference here.
        master.SliderRange = new Vector2(0f, 100f);
        Child<Slider>("Slider", master.transform);
        Child<InputField>("Input", master.transform);

        ControlMenuManager controls = menu.ControlsContainer.AddComponent<ControlMenuManager>();
        menu.ControlManager = controls;
        // Assigner rows go under Rows, a sibling of the listener prompt, whose CountDown text is
        // the only child the prompt gets.
        controls.ControlAssignContainer = new GameObject("Rows").transform;
        controls.ControlAssignContainer.SetParent(menu.ControlsContainer.transform);
        controls.InputListenerPrompt = new GameObject("ListenerPrompt");
        controls.InputListenerPrompt.transform.SetParent(menu.ControlsContainer.transform);
        controls.ListenerCountDown = Child<Text>("CountDown", controls.InputListenerPrompt.transform);
        controls.MouseSensitivitySlider = Child<SimpleSliderSync>("MouseSensitivity", menu.ControlsContainer.transform);
        Slider sensitivity = Child<Slider>("Slider", controls.MouseSensitivitySlider.transform);
        // Mouse sensitivity is bounded to 1 to 60 on the Slider itself.
        sensitivity.minValue = 1f;
        sensitivity.maxValue = 60f;
        Child<InputField>("Input", controls.MouseSensitivitySlider.transform);
        controls.InvertYToggle = Child<CustomToggle>("InvertY", menu.ControlsContainer.transform);

        // The row template stays inactive, holds an OptionsControlAssigner with a Label and a
        // Button carrying its own Text, and is handed to ControlMenuManager as
        // ControlAssignPrefab.
        var row = new GameObject("ControlAssigner");
        row.SetActive(false);
        row.AddComponent<OptionsControlAssigner>();
        Child<Text>("Label", row.transform);
        Child<Text>("Text", Child<OptionsAssignerButton>("Button", row.transform).transform);
        controls.ControlAssignPrefab = row;

        MainMenuEvents mainMenu = Object.FindObjectOfType<MainMenuEvents>();
        // Without a MainMenuEvents in the scene, the window stays at the scene root and the main
        // menu holds no reference to it.
        if (mainMenu != null)
        {
            root.transform.SetParent(mainMenu.transform);
            mainMenu.OptionsMenu = menu;
        }
    }

    /// <summary>
    /// An option's stepper: the shown entry and the next and previous buttons.
    /// </summary>
    private static EnumField Field(Transform option)
    {
        // Output is the Text named Text under Field, and both buttons get an Image added after
        // their Button component.
        EnumField field = Child<EnumField>("Field", option);
        field.Output = Child<Text>("Text", field.transform);
        field.IncrementButton = Child<Button>("Next", field.transform);
        field.IncrementButton.gameObject.AddComponent<Image>();
        field.DecrementButton = Child<Button>("Previous", field.transform);
        field.DecrementButton.gameObject.AddComponent<Image>();
        return field;
    }
}
