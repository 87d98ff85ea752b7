/*
 * Drives the options menu, saved settings, rebinding, analytics, a Slack web hook, the voice relay
 * and the licence-key check through the running game world. Each test begins with Fresh, which
 * reloads the default input maps before starting the world, because the input player lives as long
 * as the process. Restart rebuilds the game on the same PlayerPrefs, so a test can show what a
 * later run reads back. Tests that change bindings reload the defaults in a finally block so the
 * next test does not inherit them. The helpers open the menu, switch tabs, click rows and press
 * named buttons; results are read back through the mapping query, the audio mixer and PlayerPrefs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Options, controls, analytics, Slack and the licence-key check.
/// </summary>
public class OptionsTests
{
    /// <summary>
    /// A saved keyboard map holding one element, bound to key F. Once loaded it makes Use answer F.
    /// Because it is the whole saved keyboard map, actions absent from it, such as Inventory, come
    /// back with no key at all.
    /// </summary>
    private const string UseOnF =
        "<ControllerMap controllerType=\"Keyboard\" enabled=\"true\"><ActionElementMap id=\"0\" actionId=\"2\" elementType=\"Button\" " +
        "elementIdentifierId=\"102\" elementIdentifierName=\"F\" keyCode=\"F\" axisContribution=\"Positive\" invert=\"false\" /></ControllerMap>";

    /// <summary>
    /// Rewired's player lives as long as the process: each test starts from the default bindings.
    /// </summary>
    internal static void Fresh(bool headless = true)
    {
        DefaultControls();
        TestWorld.Start(headless);
    }

    /// <summary>
    /// Restores the state a device starts in: default keyboard and mouse maps, and mouse XY
    /// sensitivity 1. PlayerPrefs are not touched, so saved settings survive into a Restart.
    /// </summary>
    private static void DefaultControls()
    {
        Player input = ReInput.players.GetPlayer(0);
        input.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
        input.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
        ReInput.mapping.GetInputBehavior(0, 0).mouseXYAxisSensitivity = 1f;
    }

    /// <summary>
    /// The program's next run on the same data folder: PlayerPrefs kept, input as the device starts.
    /// </summary>
    private static void Restart()
    {
        // Input is reset first so that whatever bindings are seen afterwards come from
        // PlayerPrefs, not from maps still loaded from before. The network and engine loop are
        // reset before the build, and one frame runs before anything is asserted.
        DefaultControls();
        uLink.Network.Disconnect();
        EngineLoop.Reset();
        GameSetup.Build(true);
        EngineLoop.RunFrame();
    }

    private static OptionsMenu OpenOptions()
    {
        // One frame passes between opening and returning, so callers get the menu as it is shown.
        Singleton<MainMenuEvents>.Instance.OpenOptions();
        TestWorld.Frames(1);
        return Singleton<MainMenuEvents>.Instance.OptionsMenu;
    }

    private static void ShowTab(OptionsMenu menu, Toggle tab)
    {
        // A toggle is set on only when it is the requested tab, so exactly one of the three ends
        // up on; the frame after lets the menu show that tab's container.
        menu.GraphicsToggle.isOn = tab == menu.GraphicsToggle;
        menu.SoundToggle.isOn = tab == menu.SoundToggle;
        menu.ControlsToggle.isOn = tab == menu.ControlsToggle;
        TestWorld.Frames(1);
    }

    private static OptionsControlAssigner Row(OptionsMenu menu, string action)
    {
        // Rows are found by the name "ControlAssigner " plus the menu label, which can differ from
        // the action name the mapping query takes: the "Primary Fire" row against the
        // "PrimaryFire" action.
        return menu.ControlManager.ControlAssignContainer.Find("ControlAssigner " + action).GetComponent<OptionsControlAssigner>();
    }

    private static void Click(OptionsControlAssigner row, PointerEventData.InputButton button)
    {
        // A click built without an event system. In these tests the right button clears the row's
        // binding and the left button starts listening for a new key.
        row.GetComponentInChildren<OptionsAssignerButton>().OnPointerClick(new PointerEventData(null) { button = button });
    }

    private static void Press(OptionsMenu menu, string button)
    {
        menu.transform.Find(button).GetComponent<Button>().onClick.Invoke();
    }

    private static string Mapping(string action)
    {
        return Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMapping(action);
    }

    private static float Mixer(string name)
    {
        // The bool result of GetFloat is ignored, so a missing parameter reads as 0.
        Singleton<OptionsManager>.Instance.Mixer.GetFloat(name, out float value);
        return value;
    }

    /// <summary>
    /// With nothing saved, the first start applies its built-in defaults and writes them to
    /// PlayerPrefs. The mixer holds 0 on Master and 5 on Voice, and the field of view is saved as
    /// 90.
    /// </summary>
    [Fact]
    public void FirstStartAppliesAndSavesTheDefaults()
    {
        Fresh();
        Assert.Equal(4, QualitySettings.shadowCascades);
        Assert.Equal(0, QualitySettings.maxQueuedFrames);
        Assert.Equal(ShadowProjection.CloseFit, QualitySettings.shadowProjection);
        Assert.Equal(BlendWeights.FourBones, QualitySettings.blendWeights);
        Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal(90f, PlayerPrefs.GetFloat("HWConfig_FoV"));
        Assert.Equal(0f, Mixer("Master"), 3);
        Assert.Equal(5f, Mixer("Voice"), 3);
    }

    /// <summary>
    /// Saved values are indices or raw numbers that are turned into settings on load. Cascade pref
    /// 1 becomes 2 shadow cascades, resolution 0 becomes 1600×900 windowed, blend weight 1 becomes
    /// two bones, and a master volume of 0 becomes -80 on the mixer.
    /// </summary>
    [Fact]
    public void SavedOptionsAndInputMapsAreLoadedOnTheNextStart()
    {
        Fresh();
        PlayerPrefs.SetInt("HWConfig_ShadowCascades", 1);
        PlayerPrefs.SetInt("HWConfig_Resolution", 0);
        PlayerPrefs.SetInt("HWConfig_Fullscreen", 0);
        PlayerPrefs.SetInt("HWConfig_MaxBlendWeights", 1);
        PlayerPrefs.SetFloat("HWConfig_MasterVolume", 0f);
        PlayerPrefs.SetString("HWConfig_InputBehaviour", "<InputBehavior mouseXYAxisSensitivity=\"0.25\" />");
        PlayerPrefs.SetString("HWConfig_KeyboardMapping", UseOnF);
        try
        {
            Restart();
            Assert.Equal(2, QualitySettings.shadowCascades);
            Assert.Equal((1600, 900, false), (Screen.width, Screen.height, Screen.fullScreen));
            Assert.Equal(BlendWeights.TwoBones, QualitySettings.blendWeights);
            Assert.Equal(-80f, Mixer("Master"), 3);
            Assert.Equal(0.25f, ReInput.mapping.GetInputBehavior(0, 0).mouseXYAxisSensitivity);
            Assert.Equal("F", Mapping("Use"));
            Assert.Equal(string.Empty, Mapping("Inventory"));
        }
        finally
        {
            // The saved keyboard map was loaded into the process-wide input player, so the
            // defaults are put back even when an assertion fails.
            DefaultControls();
        }
    }

    [Fact]
    public void UnsupportedSavedLanguageKeepsTheCurrentOne()
    {
        // A saved language that localisation doesn't support is logged by name and skipped, so the
        // language already current, English, stays.
        Fresh();
        PlayerPrefs.SetString("HWConfig_Language", "Klingon");
        Restart();
        Assert.True(TestWorld.Logged("Language \"Klingon\" is not supported."));
        Assert.Equal("English", I2.Loc.LocalizationManager.CurrentLanguage);
    }

    // The terrain setting changes the world's ground.
    [Fact]
    public void OptionsMenuAppliesEditsToPrefsMixerEffectsAndTerrain()
    {
        // Runs with headless false, then finds the scene's SSAOPro effect and the terrain on the
        // GroundMarker object. Menu edits are only staged: SSAOOn still reads 1 until Apply saves
        // all tabs at once, sets the effect and terrain, and closes the menu. The typed 150 is
        // saved as 100. Stepping terrain quality back to 1 raises the heightmap pixel error from 5
        // to 10.
        Fresh(false);
        SSAOPro ssaoEffect = Object.FindObjectOfType<SSAOPro>();
        Terrain terrain = Object.FindObjectOfType<GroundMarker>().GetComponent<Terrain>();
        Assert.True(ssaoEffect.enabled);
        Assert.Equal(5f, terrain.heightmapPixelError);
        OptionsMenu menu = OpenOptions();
        Toggle ssao = menu.GraphicsContainer.transform.Find("SSAO/Toggle").GetComponent<Toggle>();
        Assert.True(ssao.isOn);
        ssao.isOn = false;
        menu.GraphicsContainer.transform.Find("TerrainQuality/Field/Previous").GetComponent<Button>().onClick.Invoke();
        ShowTab(menu, menu.SoundToggle);
        menu.SoundContainer.GetComponentInChildren<InputField>().onEndEdit.Invoke("150");
        Assert.Equal(1, PlayerPrefs.GetInt("HWConfig_SSAOOn"));

        Press(menu, "Apply");
        Assert.Equal(0, PlayerPrefs.GetInt("HWConfig_SSAOOn"));
        Assert.Equal(1, PlayerPrefs.GetInt("HWConfig_TerrainQuality"));
        Assert.Equal(100f, PlayerPrefs.GetFloat("HWConfig_MasterVolume"));
        Assert.False(ssaoEffect.enabled);
        Assert.Equal(10f, terrain.heightmapPixelError);
        Assert.False(menu.gameObject.activeSelf);
    }

    [Fact]
    public void ResetRestoresOnlyTheShownTabsDefaults()
    {
        Fresh();
        OptionsMenu menu = OpenOptions();
        Toggle ssao = menu.GraphicsContainer.transform.Find("SSAO/Toggle").GetComponent<Toggle>();
        ssao.isOn = false;
        ShowTab(menu, menu.SoundToggle);
        menu.SoundContainer.GetComponentInChildren<InputField>().onEndEdit.Invoke("40");
        menu.ResetControlsButton.onClick.Invoke();
        Assert.Equal(100f, menu.GetConfig().Sound.MasterVolume);
        Assert.False(menu.GetConfig().Graphics.SSAOOn);
    }

    [Fact]
    public void ClearedBindingAndSensitivityAreSavedUntilControlsAreReset()
    {
        // Right-clicking the Use row clears its key. Typing 15 on the sensitivity slider, whose
        // default reads 30 for a sensitivity of 1, is saved as 0.25: half the slider value gives a
        // quarter of the sensitivity here. After a restart both are read back, and Inventory keeps
        // Tab. Resetting controls then brings back E for Use and deletes the saved keyboard map.
        Fresh();
        OptionsMenu menu = OpenOptions();
        ShowTab(menu, menu.ControlsToggle);
        Assert.Equal(30f, menu.ControlManager.MouseSensitivitySlider.Value);
        Click(Row(menu, "Use"), PointerEventData.InputButton.Right);
        menu.ControlManager.MouseSensitivitySlider.GetComponentInChildren<InputField>().onEndEdit.Invoke("15");
        // Apply is called on the menu directly, not through its button, so the menu's open state
        // is not part of what the restart reads.
        menu.Apply();
        try
        {
            Restart();
            Assert.Equal(string.Empty, Mapping("Use"));
            Assert.Equal("Tab", Mapping("Inventory"));
            Assert.Equal(0.25f, ReInput.mapping.GetInputBehavior(0, 0).mouseXYAxisSensitivity, 4);

            menu = OpenOptions();
            ShowTab(menu, menu.ControlsToggle);
            menu.ResetControlsButton.onClick.Invoke();
            Assert.Equal("E", Mapping("Use"));
            Assert.False(PlayerPrefs.HasKey("HWConfig_KeyboardMapping"));
        }
        finally
        {
            DefaultControls();
        }
    }

    [Fact]
    public void ClearingAMouseBindingKeepsTheKeyboardOnes()
    {
        // Clearing the Primary Fire row removes only that action's binding and leaves the keyboard
        // map alone, so Use still answers E after Apply.
        Fresh();
        OptionsMenu menu = OpenOptions();
        ShowTab(menu, menu.ControlsToggle);
        Click(Row(menu, "Primary Fire"), PointerEventData.InputButton.Right);
        menu.Apply();
        Assert.Equal(string.Empty, Mapping("PrimaryFire"));
        Assert.Equal("E", Mapping("Use"));
    }

    [Fact]
    public void ListeningCatchesAPressedKeyOrMouseButtonAndApplySavesIt()
    {
        // Each capture takes a frame after the click to begin listening, then a frame with the key
        // or button held for the press to be seen. Nothing reaches PlayerPrefs until Apply writes
        // the keyboard and mouse maps.
        Fresh();
        OptionsMenu menu = OpenOptions();
        ShowTab(menu, menu.ControlsToggle);
        Player input = ReInput.players.GetPlayer(0);
        Click(Row(menu, "Use"), PointerEventData.InputButton.Left);
        TestWorld.Frames(1);
        input.controllers.Keyboard.SetKey(KeyCode.F, true);
        TestWorld.Frames(1);
        input.controllers.Keyboard.SetKey(KeyCode.F, false);
        // The first capture has already ended on the F press, so the next row's click starts a
        // fresh one.
        Assert.False(menu.ControlManager.ListeningForMapping);
        Click(Row(menu, "Primary Fire"), PointerEventData.InputButton.Left);
        TestWorld.Frames(1);
        input.controllers.Mouse.SetButton(5, true);
        TestWorld.Frames(1);
        input.controllers.Mouse.SetButton(5, false);
        try
        {
            Press(menu, "Apply");
            Assert.Equal("F", Mapping("Use"));
            Assert.Contains("keyCode=\"F\"", PlayerPrefs.GetString("HWConfig_KeyboardMapping"));
            // A mouse button is bound beside the action's other buttons.
            Assert.Contains("Middle Mouse Button", PlayerPrefs.GetString("HWConfig_MouseMapping"));
        }
        finally
        {
            DefaultControls();
        }
    }

    [Fact]
    public void ListeningForANewKeyEndsAfterFiveSecondsWithNothingStaged()
    {
        // Listening shows a prompt counting down from 5. The 260 frames carry it past the end of
        // that window, after which listening has stopped and the row has no staged change, so
        // Apply would leave Use as it was.
        Fresh();
        OptionsMenu menu = OpenOptions();
        ShowTab(menu, menu.ControlsToggle);
        OptionsControlAssigner row = Row(menu, "Use");
        Click(row, PointerEventData.InputButton.Left);
        TestWorld.Frames(1);
        Assert.True(menu.ControlManager.InputListenerPrompt.activeSelf);
        Assert.Equal("5", menu.ControlManager.ListenerCountDown.text);
        TestWorld.Frames(260);
        Assert.False(menu.ControlManager.ListeningForMapping);
        Assert.False(row.HasUnappliedChange);
    }

    [Fact]
    public void UniqueAnalyticsEventIsSentOnceAndNoneWhenSwitchedOff()
    {
        // The options-opened event is unique: opening the menu twice logs it once. After the
        // analytics console command with 0, a custom event produces no log line at all.
        Fresh();
        UnityAnalyticsIntegration analytics = Singleton<UnityAnalyticsIntegration>.Instance;
        Singleton<MainMenuEvents>.Instance.OpenOptions();
        Singleton<MainMenuEvents>.Instance.OpenOptions();
        Assert.Single(TestWorld.Log, x => x.StartsWith("Analytics event Options Menu Opened"));
        TestWorld.Run("analytics 0");
        analytics.CustomEvent("Death");
        Assert.False(TestWorld.Logged("Analytics event Death"));
    }

    [Theory]
    [InlineData("Creatures/Albino Tokar", "Albino Tokar")]
    [InlineData("Someone", "Player")]
    [InlineData("", "Other")]
    public void DeathSourcesMapToACategory(string source, string category)
    {
        // Source paths under Creatures map to the creature's name, any other non-empty source to
        // Player, and the empty string to Other.
        Assert.Equal(category, UnityAnalyticsIntegration.ParseDeathSourceString(source));
    }

    [Fact]
    public void SlackNotificationPostsTheServerStartToTheWebHook()
    {
        // The earlier value of the host-map variable is kept so the finally block can put it back
        // for later tests.
        string oldMap = Environment.GetEnvironmentVariable("UNITY_HOST_MAP");
        var hook = new HttpListener();
        hook.Prefixes.Add("http://127.0.0.1:23620/");
        hook.Start();
        try
        {
            // Maps the web hook's host to the local listener started above, so the notification is
            // received here instead of leaving the machine.
            Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "team.example=127.0.0.1:23620");
            Task<HttpListenerContext> post = hook.GetContextAsync();
            Fresh();
            // The slack command switches notifications on before host starts a server on 23621;
            // that server start is what gets posted, and two frames give it time to go out.
            TestWorld.Run("slack");
            TestWorld.Run("host 23621");
            TestWorld.Frames(2);
            // Waits at most ten seconds for the post. The body is read before the response is
            // closed, which also completes the sender's request.
            Assert.True(post.Wait(10000));
            string body = new StreamReader(post.Result.Request.InputStream).ReadToEnd();
            post.Result.Response.Close();
            Assert.Equal("/services/hooks/incoming-webhook", post.Result.Request.Url.AbsolutePath);
            Assert.Contains("Server Unnamed server started on DiemensLand", body);
        }
        finally
        {
            // Runs even when an assertion fails: it restores the variable, stops the listener and
            // drops the hosted server.
            Environment.SetEnvironmentVariable("UNITY_HOST_MAP", oldMap);
            hook.Stop();
            uLink.Network.Disconnect();
        }
    }

    // Each player is one collider on the characters' layer, so the relay sends a packet
    // to a near listener once; the speaker's proxy plays it on a source of its own.
    [Fact]
    public void VoicePacketReachesAListenerOnceAndPlaysOnItsOwnSource()
    {
        // Player 6 stands 10 m from the speaker, player 5.
        Session.Host(23622);
        GameObject speaker = CombatWorld.Join(5);
        CombatWorld.Join(6).transform.position = speaker.transform.position + new Vector3(10f, 0f, 0f);
        TestWorld.Frames(1);
        // Uses the layout of PlatformTests.VoicePacket: a UInt64 packet index, one byte for the
        // rate in kHz, then the sample bytes.
        var packet = new uLink.BitStream(false);
        packet.WriteUInt64(1);
        packet.WriteByte(16);
        packet.WriteBytes(new byte[] { 0, 64, 0, 192 });
        // A new stream over the written bytes is handed to the server router as if sent by player
        // 5. The relay's send to player 6 fails for want of a connection, and uLink's log line for
        // that failure is what counts the sends.
        speaker.GetComponent<PlayerServerRPCRouter>().SendToServer(new uLink.BitStream(packet._data, false), Session.Info(5));
        // uLink names each send to a joined player that has no connection here.
        Assert.Single(TestWorld.Log, x => x.StartsWith("uLink: RPC ReceiveFromServer not sent, 6 "));

        GameObject proxy = Object.Instantiate(Singleton<NetworkObjectPool>.Instance.GetPrefabConfig("Player").Proxy.Prefab.gameObject);
        proxy.SetActive(true);
        // The same bytes are replayed on a proxy as if they came from the server.
        proxy.GetComponent<PlayerProxyRPCRouter>().ReceiveFromServer(new uLink.BitStream(packet._data, false), Session.Info(0));
        AudioSource voice = proxy.GetComponent<AudioSource>();
        Assert.True(voice.isPlaying);
        Assert.NotSame(proxy.GetComponent<PlayerAudioManager>().FootstepSource, voice);
    }

    [Fact]
    public void LicenceKeysAreRefused()
    {
        // A key in the five groups of five form is still refused by the check.
        Assert.False(LicenceChalengeCalculator.LicenceAppearsValid("ABCDE-FGHIJ-KLMNO-PQRST"));
    }
}
