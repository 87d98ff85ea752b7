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
        InstantDebug debug = Object.FindObjectOfType<InstantDebug>();
        debug.Output = OptionsPart<Text>("Output", debug.transform);

        uLink.NetworkView player = Prefabs.Find(x => x.name == "Player");
        if (player != null)
        {
            player.gameObject.AddComponent<VoiceChatServer>();
            player.GetComponent<NetworkInstantiateConfig>().ProxyObject.AddComponent<VoiceChatWorker>();
        }

        BuildOptionsMenu();
    }

    /// <summary>
    /// The options window, closed: tab toggles and containers, one control of each kind, and the
    /// controls tab with its assigner row template.
    /// </summary>
    private static void BuildOptionsMenu()
    {
        var root = new GameObject("OptionsMenu");
        root.SetActive(false);
        OptionsMenu menu = root.AddComponent<OptionsMenu>();
        menu.GraphicsToggle = OptionsPart<Toggle>("GraphicsTab", root.transform);
        menu.GraphicsToggle.isOn = true;
        menu.SoundToggle = OptionsPart<Toggle>("SoundTab", root.transform);
        menu.ControlsToggle = OptionsPart<Toggle>("ControlsTab", root.transform);
        menu.ResetControlsButton = OptionsPart<Button>("Reset", root.transform);
        menu.GraphicsContainer = new GameObject("Graphics");
        menu.GraphicsContainer.transform.SetParent(root.transform);
        menu.SoundContainer = new GameObject("Sound");
        menu.SoundContainer.transform.SetParent(root.transform);
        menu.ControlsContainer = new GameObject("Controls");
        menu.ControlsContainer.transform.SetParent(root.transform);

        OptionsToggle ssao = OptionsPart<OptionsToggle>("SSAO", menu.GraphicsContainer.transform);
        ssao.GroupName = "Graphics";
        ssao.VariableName = "SSAOOn";
        OptionsPart<Toggle>("Toggle", ssao.transform);
        LanguagePickerOption language = OptionsPart<LanguagePickerOption>("Language", menu.GraphicsContainer.transform);
        language.GroupName = "Language";
        language.VariableName = "CurrentLanguage";
        EnumField field = OptionsPart<EnumField>("Field", language.transform);
        field.Output = OptionsPart<Text>("Text", field.transform);
        field.IncrementButton = OptionsPart<Button>("Next", field.transform);
        field.IncrementButton.gameObject.AddComponent<Image>();
        field.DecrementButton = OptionsPart<Button>("Previous", field.transform);
        field.DecrementButton.gameObject.AddComponent<Image>();
        OptionsSlider master = OptionsPart<OptionsSlider>("MasterVolume", menu.SoundContainer.transform);
        master.GroupName = "Sound";
        master.VariableName = "MasterVolume";
        master.SliderRange = new Vector2(0f, 100f);
        OptionsPart<Slider>("Slider", master.transform);
        OptionsPart<InputField>("Input", master.transform);

        ControlMenuManager controls = menu.ControlsContainer.AddComponent<ControlMenuManager>();
        menu.ControlManager = controls;
        controls.ControlAssignContainer = new GameObject("Rows").transform;
        controls.ControlAssignContainer.SetParent(menu.ControlsContainer.transform);
        controls.InputListenerPrompt = new GameObject("ListenerPrompt");
        controls.InputListenerPrompt.transform.SetParent(menu.ControlsContainer.transform);
        controls.ListenerCountDown = OptionsPart<Text>("CountDown", controls.InputListenerPrompt.transform);
        controls.MouseSensitivitySlider = OptionsPart<SimpleSliderSync>("MouseSensitivity", menu.ControlsContainer.transform);
        Slider sensitivity = OptionsPart<Slider>("Slider", controls.MouseSensitivitySlider.transform);
        sensitivity.minValue = 1f;
        sensitivity.maxValue = 60f;
        OptionsPart<InputField>("Input", controls.MouseSensitivitySlider.transform);
        controls.InvertYToggle = OptionsPart<CustomToggle>("InvertY", menu.ControlsContainer.transform);

        var row = new GameObject("ControlAssigner");
        row.SetActive(false);
        row.AddComponent<OptionsControlAssigner>();
        OptionsPart<Text>("Label", row.transform);
        OptionsPart<Text>("Text", OptionsPart<OptionsAssignerButton>("Button", row.transform).transform);
        controls.ControlAssignPrefab = row;

        MainMenuEvents mainMenu = Object.FindObjectOfType<MainMenuEvents>();
        if (mainMenu != null)
        {
            root.transform.SetParent(mainMenu.transform);
            mainMenu.OptionsMenu = menu;
        }
    }

    private static T OptionsPart<T>(string name, Transform parent) where T : Component
    {
        var obj = new GameObject(name);
        obj.transform.SetParent(parent);
        return obj.AddComponent<T>();
    }
}
