/*
 * Declares an empty public class with no fields or methods.
 */
using UnityEngine;

public class CVar {
}
