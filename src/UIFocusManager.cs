using Rewired;
using UnityEngine;

/// <summary>
/// Tracks which UI holds focus: the main menu, toggled on and off, and the HUD windows, which
/// PlayerHudManager reports. Gameplay input (and push-to-talk) is locked while the menu is up or a
/// text input (chat, console) is open.
/// </summary>
public class UIFocusManager : Singleton<UIFocusManager>
{
    public GameObject MainMenu;

    private bool _menuFocused;
    private bool _hudFocused;

    public bool InputLocked
    {
        get
        {
            var chat = Singleton<ChatWindow>.Instance;
            var console = Singleton<ConsoleUIManager>.Instance;
            return _menuFocused || (chat != null && chat.IsOpen) || (console != null && console.IsOpen);
        }
    }

    public override void Awake()
    {
        base.Awake();
        // The menu focus starts as the scene shows it.
        _menuFocused = MainMenu != null && MainMenu.activeSelf;
    }

    private void Start()
    {
        if (Singleton<GameManager>.HasInstance() && Singleton<GameManager>.Instance.CurrentPlayerInput != null)
        {
            Singleton<GameManager>.Instance.CurrentPlayerInput.AddInputEventDelegate(OnMenuPressed,
                UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Menu");
        }
    }

    /// <summary>
    /// In game, "Menu" opens or closes the main menu unless a HUD window holds focus; PlayerHudManager
    /// closes those windows on the same press, and HUD focus is only released 0.1 s later.
    /// </summary>
    private void OnMenuPressed(InputActionEventData data)
    {
        if (!_hudFocused && Singleton<GameManager>.Instance.GameState == EGameState.ClientReady)
        {
            ToggleMainMenu();
        }
    }

    public bool IsMenuFocused()
    {
        return _menuFocused;
    }

    public void ToggleMainMenu()
    {
        _menuFocused = !_menuFocused;
        if (MainMenu != null)
        {
            MainMenu.SetActive(_menuFocused);
        }
    }

    public void HudGainFocus()
    {
        _hudFocused = true;
    }

    public void HudLoseFocus()
    {
        _hudFocused = false;
    }
}
