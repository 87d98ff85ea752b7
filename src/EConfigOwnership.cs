/*
 * Config ownership with a single member, so Server is also the default.
 */
using UnityEngine;

public enum EConfigOwnership
{
	Server,
}
