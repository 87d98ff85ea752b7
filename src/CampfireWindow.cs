/*
 * Drives the campfire interaction window. OnOpen binds the fuel and storage slots to the
 * campfire's storable component, subscribes to its Invalidated delegate and shows the window by
 * setting the canvas group alpha to 1. OnClose clears that delegate and hides the window again.
 * While a campfire is bound, Update refreshes the burn and temperature bars and the
 * light/extinguish button every frame. TogglePower flips the powered state and refreshes at once.
 */
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class CampfireWindow : InteractionWindowBase, IInteractionWindow
{
    private CampfireMachine _campfire;
    private CanvasGroup _canvasGroup;
    private IStorable _storage;

    public Slider BurnBar;
    public ItemSlot FuelSlot;
    public Text LightButtonText;
    public Text OutputLabel;
    public ItemSlot[] StorageSlots;
    public Slider TemperatureBar;
    public Text TemperatureText;
    public Text TitleText;
    public Button ToggleButton;

    public void Start()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0;
    }

    public void Update()
    {
        if (_campfire != null)
        {
            UpdateBars();
        }
    }

    private void UpdateBars()
    {
        // NextFuelConsumption divided by the seconds per fuel unit (1 / FuelPerSecond); for
        // example, FuelPerSecond 0.5 and NextFuelConsumption 1.5 give 1.5 / 2 = 0.75.
        float burnPercent = _campfire.NextFuelConsumption / (1f / _campfire.FuelPerSecond);
        BurnBar.value = burnPercent;
        TemperatureBar.value = _campfire.Temperature;
        TemperatureText.text = _campfire.Temperature.ToString("F");
        if (!_campfire.GetPowered())
        {
            LightButtonText.text = LocalizationUtilities.TryTranslation("Machines/Light").ToUpper();
        }
        else
        {
            LightButtonText.text = LocalizationUtilities.TryTranslation("Machines/Extinguish").ToUpper();
        }
        // A lit campfire that is not extinguishable hides the toggle button, so it can't be put
        // out from this window.
        if (!_campfire.Extinguishable && _campfire.GetPowered())
        {
            ToggleButton.gameObject.SetActive(false);
        }
        else
        {
            ToggleButton.gameObject.SetActive(true);
        }
    }

    public override void OnClose()
    {
        if (_campfire != null)
        {
            // Assigning null removes every subscriber on the delegate, including the one added in
            // OnOpen.
            _campfire.Invalidated = null;
        }
        _campfire = null;
        _canvasGroup.alpha = 0;
    }

    public override void OnOpen(GameObject target)
    {
        CampfireMachine temp = target.GetComponent<CampfireMachine>();
        _storage = temp.GetComponentByInterface<IStorable>();
        temp.Invalidated += Invalidated;
        _campfire = temp;

        FuelSlot.SetStorage(_storage);
        _storage.Invalidate(false);
        // Refreshes the bars once right away instead of waiting for the next Update.
        Invalidated();

        _canvasGroup.alpha = 1;
        TitleText.text = LocalizationUtilities.TryTranslation(temp.WindowTitleKey).ToUpper();

        for (var i = 0; i < StorageSlots.Length; i++)
        {
            StorageSlots[i].SetStorage(_storage);
            StorageSlots[i].Refresh();
        }

        _storage.Invalidate(false);
        _campfire.Initialize();
    }

    private void Invalidated()
    {
        UpdateBars();
    }

    public void TogglePower()
    {
        _campfire.SetPowered(!_campfire.GetPowered());
        Invalidated();
    }
}
