using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The text chat panel with its input field, opened with "TextChat" and closed with the HUD windows.
/// </summary>
public class ChatWindow : Singleton<ChatWindow>
{
    public GameObject Panel;
    public InputField Input;

    public bool IsOpen { get; private set; }

    public void Open()
    {
        IsOpen = true;
        Input.text = string.Empty;
        Panel.SetActive(true);
    }

    public void Close()
    {
        IsOpen = false;
        Panel.SetActive(false);
    }
}
