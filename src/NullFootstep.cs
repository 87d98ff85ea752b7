/*
 * Gives objects a Footstep method that does nothing; Start and Update are empty too.
 */
using UnityEngine;

public class NullFootstep : MonoBehaviour
{
	public void Footstep()
	{
		
	}

	void Start ()
	{
		
	}
	
	void Update () {
	
	}
}
