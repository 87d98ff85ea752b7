// Stand-in for the SEF audio filters: SEF_lowpass holds its settings; no audio is filtered.
using UnityEngine;

public class SEF_lowpass : MonoBehaviour
{
    public int cutoffFrequency = 5000;
    public float resonance = 1f;
}
