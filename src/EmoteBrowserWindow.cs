using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The emote menu, open while "EmoteMenu" is held. EmoteButtons are indexed by EEmoteType; a press
/// raises OnEmoteButtonPressed and closes the menu. Closing drops the listeners, which the owner adds
/// again on each open.
/// </summary>
public class EmoteBrowserWindow : Singleton<EmoteBrowserWindow>
{
    [Serializable]
    public class EmoteEvent : UnityEvent<EEmoteType>
    {
    }

    public GameObject Panel;
    public Button[] EmoteButtons;
    public EmoteEvent OnEmoteButtonPressed = new EmoteEvent();

    public bool IsOpen { get; private set; }

    private void Start()
    {
        for (int i = 0; i < EmoteButtons.Length; i++)
        {
            var emote = (EEmoteType)i;
            EmoteButtons[i].onClick.AddListener(() => EmotePressed(emote));
        }
    }

    public void Open()
    {
        IsOpen = true;
        Panel.SetActive(true);
    }

    public void Close()
    {
        IsOpen = false;
        Panel.SetActive(false);
        OnEmoteButtonPressed.RemoveAllListeners();
    }

    private void EmotePressed(EEmoteType emote)
    {
        OnEmoteButtonPressed.Invoke(emote);
        Close();
    }
}
