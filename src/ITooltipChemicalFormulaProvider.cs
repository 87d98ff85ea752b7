/// <summary>
/// Supplies chemical name, molecular formula and unit strings for tooltips.
/// </summary>
public interface ITooltipChemicalFormulaProvider
{
    string GetChemicalName();
    string GetMolecularFormula();
    string GetMeasurementUnit();
}
