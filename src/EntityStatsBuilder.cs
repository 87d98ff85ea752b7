/*
 * Holds serialized initial stat values for an entity. Get returns the first parameter whose key
 * matches, plus a random offset from its range. When no key matches, it logs a warning naming the
 * owner and returns NaN.
 */
using System;
using UnityEngine;

#region Binary stats

public class EntityStatsBuilder : MonoBehaviour
{
	public InitialParametersBuilder InitialParametersBuilder;

	private void Awake()
	{
		// Gives the parameter set its owner so that missing-key warnings can name the object.
		InitialParametersBuilder.Parent = this;
	}

	public virtual void Build(EntityStats entity)
	{

	}
}

#endregion

#region Instance Building
[Serializable]
public class InitialParametersBuilder
{
	public InitParamPair[] Parameters;
	[HideInInspector]
	public EntityStatsBuilder Parent;

	public float Get(string p)
	{
		for (int i = 0; i < Parameters.Length; i++)
		{
			var pair = Parameters[i];
            
			if (pair.Key == p)
				return pair.RandomisedValue;
		}

		if (Parent)
		{
            Debug.LogWarning(String.Format("Attempted to build entity {1} initial value \"{0}\" but it has not been set!", p, Parent.name));

		}
		else
		{
            Debug.LogWarning(String.Format("Attempted to build entity NULL initial value \"{0}\" but it has not been set!", p));
		}

		return float.NaN;
	}
}

[Serializable]
public struct InitParamPair
{
	public string Key;
	public float Value;
	public Vector2 RandomRange;

	/// <summary>
	/// Value 10 with range (-2, 3) gives a number from 8 to 13, drawn anew on each read.
	/// </summary>
	public float RandomisedValue { get { return Value + UnityEngine.Random.Range(RandomRange.x, RandomRange.y); } }
}
#endregion
