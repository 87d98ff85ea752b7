/*
 * Character mesh body parts, with None as the zero default value.
 */
using UnityEngine;

public enum ECharacterMeshBodyPart
{
	None,
	Head,
	Torso,
	Hands,
	HalfLegs,
	LongLegs,
	HighFeet,
	LowFeet,
	Face,
	Beard,
}
