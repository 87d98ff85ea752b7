using UnityEngine;

/// <summary>
/// The AI brain of a creature; it stops thinking when the creature dies.
/// </summary>
public class AIEntity : MonoBehaviour
{
    public bool IsThinking = true;
}
