using UnityEngine;

/// <summary>
/// The character panel beside the inventory: the player's six equipment slots.
/// </summary>
public class CharacterWindow : Singleton<CharacterWindow>
{
    public GameObject Panel;
    public CharacterSlotsWindow SlotsWindow;

    public bool IsOpen { get; private set; }

    public void Open(GameObject player)
    {
        IsOpen = true;
        Panel.SetActive(true);
        SlotsWindow.Init(player);
    }

    public void Close()
    {
        IsOpen = false;
        Panel.SetActive(false);
    }
}
