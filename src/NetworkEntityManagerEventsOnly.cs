/*
 * Drives an entity only by replaying its network events, one tick at a time, so that EntityTime
 * catches up with the fluid clock.
 */
using UnityEngine;

public class NetworkEntityManagerEventsOnly : NetworkEntityManagerBase {
	protected override void NetworkStart() {
		base.NetworkStart();
		TickLocally = true;
		EntityTimeFluid = EntityTime;
	}


	public override void Tick() {
		EntityTime++;
		ApplyEvents(EntityTime, EEventExecutionSource.StandardTickProxy);
	}

	public override void NetworkUpdate(double amount) {
		if (EntityTime < 0) return;
		
		int currentTick = (int)EntityTimeFluid;
		// When the entity is more than 20 ticks behind, it jumps ahead in one step. For example,
		// with EntityTime 100 and a fluid tick of 130, events up to 130 go through a single
		// ApplyAllToTime call and EntityTime becomes 130, so the loop below has nothing left to
		// run.
		if (currentTick - EntityTime > 20) {
			
			SkipForwardTime(currentTick);
		}
		while (currentTick > EntityTime) {
			Tick();
		}
	}

	private void SkipForwardTime(int toTime) {
		ApplyAllToTime(EntityTime, toTime, EEventExecutionSource.StandardTickProxy);

		EntityTime = toTime;
	}
}
