/*
 * Unity curve helpers: one sets straight-line tangents between keys in place; the other resamples
 * a curve into 25 strictly rising keys at times 0 to 24.
 */
using UnityEngine;
public class AnimationCurveUtility
{
    public static void CalculateLinearTangents(Keyframe[] keys)
    {
        for (int i = 0; i < keys.Length; i++)
		{
			Keyframe keyframe = keys[i];
			if (i > 0)
			{
				Keyframe keyframe2 = keys[i - 1];
				keyframe.inTangent = (keyframe.value - keyframe2.value) / (keyframe.time - keyframe2.time);
			}
			if (i < keys.Length - 1)
			{
				Keyframe keyframe3 = keys[i + 1];
				keyframe.outTangent = (keyframe3.value - keyframe.value) / (keyframe3.time - keyframe.time);
			}
            // Keyframe is a struct, so the edited copy is written back.
            keys[i] = keyframe;
		}
    }
	public static void ApproximateCurve(AnimationCurve source, out Keyframe[] resKeys)
	{
		resKeys = new Keyframe[25];


        float previous = -0.01f;
		for (int i = 0; i < 25; i++)
		{
            // Flooring at previous+0.01 keeps keys rising: a flat 5 gives 5, 5.01, 5.02.
            previous = Mathf.Max(previous+0.01f, source.Evaluate(i));
            resKeys[i] = new Keyframe(i, previous);
		}
	}
}
