/*
 * Base component whose virtual drawback and launch hooks do nothing unless overridden.
 */
using UnityEngine;
using uLink;

public class DrawBackAdapter : UnityEngine.MonoBehaviour {

	public virtual void SetDrawback(bool drawing)
	{
	}
	public virtual void Launch()
	{
	}
}
