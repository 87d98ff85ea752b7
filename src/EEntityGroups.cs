/*
 * Entity groups as single-bit values: None is 1, DynamicObjects 2.
 */
using UnityEngine;

public enum EEntityGroups
{
	None	=	1<<0,
	DynamicObjects	=	1<<1
}
