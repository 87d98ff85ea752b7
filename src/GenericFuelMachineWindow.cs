/*
 * Drives one pooled window that is reused for any machine with fuel, coolant and storage. OnOpen
 * resets the usage counters, finds the machine and storage on the target, and passes the window to
 * the machine's BuildInterface. The chainable AddBar, AddFuelSlot, AddCoolantSlot and
 * SetToggleVerbs methods reuse or create pooled entries and advance those counters. Once
 * BuildInterface returns, unused pooled entries are hidden and storage slots fill the rest of the
 * capacity. While a machine is attached, Update refreshes the title and the power-button label
 * each frame, and OnClose detaches it.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;

public class GenericFuelMachineWindow : InteractionWindowBase
{
    private IStorable _storage;
    private IFuelInventoryMachine _machine;

    public GameObject ItemSlotPrefab;
    private List<ItemSlot> _storageSlots;

    public GameObject FuelSlotPrefab;
    private List<ItemSlot> _fuelSlots;
    /// <summary>
    /// Counts the pooled fuel slots claimed by the current machine; entries at or after this index
    /// are hidden in OnOpen.
    /// </summary>
    private int _fuelSlotCount = 0;

    public GameObject CoolantSlotPrefab;
    private List<ItemSlot> _coolantSlots;
    private int _coolantSlotCount = 0;

    public Transform SlotContainer;

    public Button TogglePowerButton;
    private Text _togglePowerButtonText;

    private LocalizedTerm _onVerb;
    private LocalizedTerm _offVerb;

    private CanvasGroup _canvasGroup;

    public Transform ItemSlotContainer;
    public Text WindowText;

    private LocalizedTerm _windowLabel;

    public Transform BarContainer;
    public GameObject MachineDisplayBarPrefab;

    private List<MachineDisplayBar> _bars;
    private int _barCount = 0;

    /// <summary>
    /// The window begins transparent so nothing shows until OnOpen sets alpha to 1; the lists and
    /// terms created here must exist before OnOpen or Update run.
    /// </summary>
    public void Start()
    {
        _storageSlots = new List<ItemSlot>();
        _canvasGroup = GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0;

        _togglePowerButtonText = TogglePowerButton.GetComponentInChildren<Text>();

        _bars = new List<MachineDisplayBar>();
        _fuelSlots = new List<ItemSlot>();
        _coolantSlots = new List<ItemSlot>();

        _onVerb = new LocalizedTerm("Machines/Machine Actions/Turn On");
        _offVerb = new LocalizedTerm("Machines/Machine Actions/Turn Off");
        _windowLabel = new LocalizedTerm("Machines/Machine");
    }


    public void Update()
    {
        if (_machine != null)
        {
            UpdateWindowTitle();
            UpdateToggle();
        }
    }

    private void UpdateWindowTitle()
    {
        // The title text is rewritten only when the term reports it is not Valid, so a label that
        // has not changed is not reassigned each frame.
        if (!_windowLabel.Valid)
        {
            _windowLabel.Recalculate();
            WindowText.text = _windowLabel.String.ToUpper();
        }
    }

    private void UpdateToggle()
    {
        // The button names the action it will take, so a powered machine shows the off verb and an
        // unpowered one the on verb.
        if (_machine.GetPowered())
        {
            if (!_offVerb.Valid)
            {
                _offVerb.Recalculate();
            }

            _togglePowerButtonText.text = _offVerb.String.ToUpper();
        }
        else
        {
            if (!_onVerb.Valid)
            {
                _onVerb.Recalculate();
            }

            _togglePowerButtonText.text = _onVerb.String.ToUpper();
        }
    }

    public override void OnClose()
    {
        if (_machine != null)
        {
            // Assigning null removes every handler on the machine's Invalidated delegate, this
            // window's included.
            _machine.Invalidated = null;

            for (var i = 0; i < _bars.Count; i++)
            {
                var bar = _bars[i];
                bar.Clear();
            }
        }

        _machine = null;

        // The Unity truthiness check skips the alpha change when the CanvasGroup is missing or
        // destroyed.
        if (_canvasGroup)
            _canvasGroup.alpha = 0;
    }

    public override void OnOpen(GameObject target)
    {
        _canvasGroup.alpha = 1;

        // The counters restart at zero so BuildInterface reuses pooled bars and slots from index 0
        // before any new ones are instantiated.
        _coolantSlotCount = 0;
        _fuelSlotCount = 0;
        _barCount = 0;

        var machine = target.GetComponentByInterface<IFuelInventoryMachine>();
        _storage = target.GetComponentByInterface<IStorable>();

        machine.Invalidated += Invalidated;
        _machine = machine;
        // The machine's own title key replaces the default label, and the text is set at once
        // instead of waiting for Update.
        _windowLabel = new LocalizedTerm(_machine.WindowTitleKey);
        WindowText.text = _windowLabel.String.ToUpper();

        // Each Add call made during BuildInterface claims the next pooled entry, and the counters
        // it leaves behind decide what the loops below hide.
        _machine.BuildInterface(this);

        //hide any extra bars/slots
        for (var i = _barCount; i < _bars.Count; i++)
            _bars[i].gameObject.SetActive(false);

        for (var i = _coolantSlotCount; i < _coolantSlots.Count; i++)
            _coolantSlots[i].gameObject.SetActive(false);

        for (var i = _fuelSlotCount; i < _fuelSlots.Count; i++)
            _fuelSlots[i].gameObject.SetActive(false);

        // Storage slots cover the capacity left after fuel and coolant; with capacity 10, one fuel
        // and one coolant slot, i runs 2..9, index 0..7 and SlotNumber 2..9.
        for (var i = _fuelSlotCount + _coolantSlotCount; i < _storage.Capacity; i++)
        {
            var index = i - _fuelSlotCount - _coolantSlotCount;
            // The pool grows only when this machine needs more storage slots than any earlier one
            // did.
            if (_storageSlots.Count <= index)
            {
                var slot = Instantiate(ItemSlotPrefab);
                slot.transform.SetParent(ItemSlotContainer);
                var itemSlot = slot.GetComponent<ItemSlot>();
                itemSlot.SlotNumber = i;
                _storageSlots.Add(itemSlot);
            }
            _storageSlots[index].gameObject.SetActive(true);
            // SlotNumber is reassigned on reused slots because an earlier machine may have mapped
            // the same pooled slot to another index.
            _storageSlots[index].SlotNumber = i;
            _storageSlots[index].SetStorage(_storage);
            _storageSlots[index].Refresh();
        }

        // Hides the storage slots left over from a larger earlier machine; in the example above,
        // pooled index 8 onward is deactivated.
        for (var i = _storage.Capacity - _fuelSlotCount - _coolantSlotCount; i < _storageSlots.Count; i++)
            _storageSlots[i].gameObject.SetActive(false);

        // Storage is invalidated before the machine is initialized, and Invalidated runs last,
        // once every slot is bound.
        _storage.Invalidate(false);
        _machine.Initialize();
        Invalidated();
    }

    /// <summary>
    /// Restores the default terms and counters and hides every pooled bar and slot, clearing each
    /// bar's data as well.
    /// </summary>
    public void Clear()
    {
        _onVerb.Term = "Machines/Machine Actions/Turn On";
        _offVerb = new LocalizedTerm("Machines/Machine Actions/Turn Off");

        _windowLabel = new LocalizedTerm("Machines/Machine");

        _coolantSlotCount = 0;
        _fuelSlotCount = 0;
        _barCount = 0;

        for (var i = 0; i < _storageSlots.Count; i++)
        {
            if (_storageSlots[i].gameObject.activeInHierarchy)
                _storageSlots[i].gameObject.SetActive(false);
        }

        for (var i = 0; i < _bars.Count; i++)
        {
            _bars[i].Clear();
            if (_bars[i].gameObject.activeInHierarchy)
                _bars[i].gameObject.SetActive(false);
        }

        for (var i = 0; i < _coolantSlots.Count; i++)
        {
            if (_coolantSlots[i].gameObject.activeInHierarchy)
                _coolantSlots[i].gameObject.SetActive(false);
        }

        for (var i = 0; i < _fuelSlots.Count; i++)
        {
            if (_fuelSlots[i].gameObject.activeInHierarchy)
                _fuelSlots[i].gameObject.SetActive(false);
        }
    }

    private void Invalidated()
    {

    }


    public void TogglePower()
    {
        _machine.SetPowered(!_machine.GetPowered());
        Invalidated();
    }

    /// <summary>
    /// Reuses the pooled bar at _barCount or instantiates one under BarContainer, then binds the
    /// data and returns the window so calls can be chained.
    /// </summary>
    public GenericFuelMachineWindow AddBar(MachineBar bar)
    {
        if (_barCount >= _bars.Count)
        {
            var b = Instantiate(MachineDisplayBarPrefab);
            b.transform.SetParent(BarContainer);
            _bars.Add(b.GetComponent<MachineDisplayBar>());
        }

        var target = _bars[_barCount];
        target.gameObject.SetActive(true);
        target.SetData(bar);
        _barCount++;

        return this;
    }

    /// <summary>
    /// slotIndex is the storage index the slot binds to; _storage must already be set, which OnOpen
    /// does before BuildInterface.
    /// </summary>
    public GenericFuelMachineWindow AddFuelSlot(int slotIndex = 0)
    {
        if (_fuelSlotCount >= _fuelSlots.Count)
        {
            var b = Instantiate(FuelSlotPrefab);
            b.transform.SetParent(SlotContainer);
            _fuelSlots.Add(b.GetComponent<ItemSlot>());
        }
        var target = _fuelSlots[_fuelSlotCount];
        target.gameObject.SetActive(true);
        target.SlotNumber = slotIndex;
        target.SetStorage(_storage);
        _fuelSlotCount++;

        return this;
    }

    /// <summary>
    /// Works like AddFuelSlot, but uses the coolant pool and prefab and the same SlotContainer.
    /// </summary>
    public GenericFuelMachineWindow AddCoolantSlot(int slotIndex = 0)
    {
        if (_coolantSlotCount >= _coolantSlots.Count)
        {
            var b = Instantiate(CoolantSlotPrefab);
            b.transform.SetParent(SlotContainer);
            _coolantSlots.Add(b.GetComponent<ItemSlot>());
        }
        var target = _coolantSlots[_coolantSlotCount];
        target.gameObject.SetActive(true);
        target.SlotNumber = slotIndex;
        target.SetStorage(_storage);
        _coolantSlotCount++;

        return this;
    }



    /// <summary>
    /// The new terms are resolved lazily by UpdateToggle, which recalculates each one when it is
    /// not Valid.
    /// </summary>
    public GenericFuelMachineWindow SetToggleVerbs(string onVerbKey, string offVerbKey)
    {
        _onVerb = new LocalizedTerm(onVerbKey);
        _offVerb = new LocalizedTerm(offVerbKey);
        return this;
    }
}
