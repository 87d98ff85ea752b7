/*
 * Holds one public float, Value, and has no behaviour of its own.
 */
using UnityEngine;

public class GUIAlphaOverride : MonoBehaviour
{
    public float Value;
}
