/*
 * Declares a component type with no fields or behaviour of its own.
 */
using UnityEngine;

using Path = System.IO.Path;

public class PlayerMaterialOverlayer : MonoBehaviour {}
