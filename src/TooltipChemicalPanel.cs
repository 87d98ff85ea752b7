/*
 * Shows a chemical's name, molecular formula and measurement unit, and hides both the label and
 * the value for any of the three that comes back null or empty. Because of the direct cast, the
 * item must implement ITooltipChemicalFormulaProvider.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipChemicalPanel : TooltipPanelBase
{
    public GameObject ChemicalNameLabel;
    public Text ChemicalNameText;
    public GameObject MolecularFormulaLabel;
    public Text MolecularFormulaText;
    public GameObject MeasurementUnitLabel;
    public Text MeasurementUnit;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.ChemicalFormula;
    }

    public override void SetItem(ItemInstance instance)
    {
        ITooltipChemicalFormulaProvider provider = (ITooltipChemicalFormulaProvider)instance.Item;

        ChemicalNameText.text = provider.GetChemicalName();
        MolecularFormulaText.text = provider.GetMolecularFormula();
        MeasurementUnit.text = provider.GetMeasurementUnit();

        // Each label and its value object are toggled as a pair from the same emptiness test on
        // the assigned text.
        MolecularFormulaLabel.SetActive(!string.IsNullOrEmpty(MolecularFormulaText.text));
        MolecularFormulaText.gameObject.SetActive(!string.IsNullOrEmpty(MolecularFormulaText.text));
        MeasurementUnitLabel.SetActive(!string.IsNullOrEmpty(MeasurementUnit.text));
        MeasurementUnit.gameObject.SetActive(!string.IsNullOrEmpty(MeasurementUnit.text));
        ChemicalNameLabel.SetActive(!string.IsNullOrEmpty(ChemicalNameText.text));
        ChemicalNameText.gameObject.SetActive(!string.IsNullOrEmpty(ChemicalNameText.text));
    }
}
