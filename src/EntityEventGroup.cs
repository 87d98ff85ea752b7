/*
 * Ordered list of events. Add appends and returns the group so calls chain, and the one-item
 * constructor serves EntityEventData's implicit conversion.
 */
using UnityEngine;
using System.Collections.Generic;

public class EntityEventGroup {
	public List<EntityEventData> Events;

	public EntityEventGroup(){
		Events = new List<EntityEventData>();
	}

	public EntityEventGroup(EntityEventData item){
		Events = new List<EntityEventData>(1){item};
	}
	
	public EntityEventGroup Add(EntityEventData data){
		Events.Add(data);
		return this;
	}
}
