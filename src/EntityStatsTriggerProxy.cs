/*
 * Holds a reference to an EntityStats and, during Awake, looks one up among the ancestors if none
 * is assigned.
 */
using UnityEngine;
	
public class EntityStatsTriggerProxy : MonoBehaviour {

    public EntityStats Stats;

	// Use this for initialization
	public void Awake () {
	    Stats = Stats ?? transform.GetComponentInAncestors<EntityStats>();
	}
}
