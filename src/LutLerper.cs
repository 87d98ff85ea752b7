/*
 * Holds two paths and a blend weight between them. The one-path constructor leaves the second path
 * blank and the weight at zero.
 */
using UnityEngine;

public struct LutLerper {
    public string FirstPath;
    public string SecondPath;
    public float Weight;

    public LutLerper(string LUTPath) {
        FirstPath = LUTPath;
        SecondPath = string.Empty;
        Weight = 0;
    }

    public LutLerper(string p1, string p2, float amount) {
        FirstPath = p1;
        SecondPath = p2;
        Weight = amount;
    }
}
