using UnityEngine;

/// <summary>
/// The construction-piece menu, open while "ConstructionMenu" is held. Its piece buttons call
/// SelectPrefab, which asks the server to swap the equipped construction item's piece.
/// </summary>
public class ConstructionBrowserWindow : Singleton<ConstructionBrowserWindow>
{
    public GameObject Panel;

    public bool IsOpen { get; private set; }

    public void Open()
    {
        IsOpen = true;
        Panel.SetActive(true);
    }

    public void Close()
    {
        IsOpen = false;
        Panel.SetActive(false);
    }

    public void SelectPrefab(int prefab)
    {
        var handler = GameManager.PlayerComponent<EquippedHandlerOwner>();
        if (handler != null)
        {
            handler.AddEquipNetworkEvent(new NetworkEventChangeConstructionPrefab { Prefab = (EConstructionPrefab)prefab });
        }
    }
}
