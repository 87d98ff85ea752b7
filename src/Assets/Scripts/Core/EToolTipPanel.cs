/*
 * Tooltip panel sections, from title and description to damage, fuel, coolant and colour.
 */
using System;

namespace Assets.Scripts.Core
{
	public enum EToolTipPanel
	{
		Title,
		GenericMain,
		TransitionsPanel,
		Modifiers,
		Damage,
		Ammunition,
		ChemicalFormula,
		FuelMain,
		DescriptionPanel,
		Coolant,
		VehicleAttachment,
		Range,
		Icon,
		Shotpower,
		EffectsOnConsumptionLabel,
		Color
	}
}
