using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The name plate over another player: it shows the name the server sends and hides while the
/// player is dead.
/// </summary>
public class DisplayProxyName : MonoBehaviour
{
    public Text NameText;

    private void Awake()
    {
        if (NameText == null)
        {
            var plate = new GameObject("NamePlate");
            plate.transform.SetParent(transform, false);
            NameText = plate.AddComponent<Text>();
        }
    }

    public void UpdateName(string playerName)
    {
        NameText.text = playerName;
    }

    public void Enable()
    {
        NameText.gameObject.SetActive(true);
    }

    public void Disable()
    {
        NameText.gameObject.SetActive(false);
    }
}
