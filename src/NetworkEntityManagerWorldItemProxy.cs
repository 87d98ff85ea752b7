/*
 * Shows a networked world item on a client by running a fluid tick clock that eases toward a
 * target tick derived from server messages. Update advances the clock and applies queued events
 * for each whole tick it passes. Once started, it asks the rigid-body proxy to place the item at
 * the fractional tick. P and R feed server state to the movement proxy. R, or the first P after
 * the proxy is ready, reveals the renderer and snaps the clock to the target.
 */
using Assets.Scripts.Game;
using NSpeex;
using UnityEngine;
using uLink;

public class NetworkEntityManagerWorldItemProxy : NetworkEntityManagerBase {
	private NetMovementRigidBodyProxy _movement;
	public Renderer Renderer;
	public float PredictionAmount = -0.1f;
	public float MaxFluctuationShift = 0.15f;

	public float TickOffset = 4;

	private double _lastFrameNetworkTime;
	private double _desiredTick;
	public int TicksPerUpdate;

	private bool _isStarted;

	protected override void NetworkStart() {
		base.NetworkStart();

		_movement = GetComponent<NetMovementRigidBodyProxy>();
		TicksPerUpdate = 1;
		// Starts far in the past, so the first frame's delta is clamped to one tick.
		_lastFrameNetworkTime = -9999f;
		_isStarted = false;
	}

	public override void Tick() {}

	public override void NetworkUpdate(double amount) {
		
	}

	public void Update() {
		RefreshCurrentTick();
		int currentTick = (int)EntityTimeFluid;
		while (currentTick > EntityTime) {
			EntityTime++;
			ApplyEvents(EntityTime, EEventExecutionSource.StandardTickProxy);
		}

		if (_isStarted) {
			_movement.UpdateToTick(EntityTimeFluid);
		}
	}

	private void RefreshCurrentTick() {
		double now = NetworkTime.localTime;
		// Converts local time to ticks at 20 per second and caps the step at one tick per frame,
		// so a 0.1 s frame still advances only 1.
		double delta = (now - _lastFrameNetworkTime)*20;
		if (delta > 1) {
			delta = 1;
		}
		EntityTimeFluid += delta;
		_desiredTick += delta;
		_lastFrameNetworkTime = now;

		double deltaTicksFluid = _desiredTick - EntityTimeFluid;
		// Beyond 60 ticks the clock jumps straight to the target. Within that range it closes the
		// gap by the fraction delta per frame; for example, a gap of 10 with a delta of 0.5 moves
		// 5 ticks.
		if (deltaTicksFluid > 60) {
			EntityTimeFluid = _desiredTick;
			return;
		}
		EntityTimeFluid = EntityTimeFluid + deltaTicksFluid*delta;
	}

	
	void RecalculateTargetTime(int time, uLink.NetworkMessageInfo info) {
		// The target tick trails the server's stamped time by TickOffset + 1, for example 100 - 4
		// - 1 = 95.
		_desiredTick = time - TickOffset - 1;
	}

	[uLink.RPC]
	public void P(uLink.BitStream stream, uLink.NetworkMessageInfo info) {
		int time = stream.ReadInt32();

		RecalculateTargetTime(time, info);
		_movement.ReadServerUpdate(time, false, stream, info);
		// P starts display only once the movement proxy reports ready, whereas R starts it
		// unconditionally.
		if (!_isStarted && _movement.IsReady()) {
			Renderer.enabled = true;
			_isStarted = true;
			EntityTimeFluid = _desiredTick;
		}
		Update();
	}

	[uLink.RPC]
	public void R(uLink.BitStream stream, uLink.NetworkMessageInfo info) {
		int time = stream.ReadInt32();

		RecalculateTargetTime(time, info);
		_movement.ReadServerUpdate(time, true, stream, info);
		Update();
		if (!_isStarted) {
			Renderer.enabled = true;
			_isStarted = true;
			EntityTimeFluid = _desiredTick;
			_movement.UpdateToTick(EntityTimeFluid);
		}
	}

	[uLink.RPC]
	public void CUR(uLink.BitStream stream, uLink.NetworkMessageInfo info) {
		 TicksPerUpdate = stream.ReadByte();
	}

	[uLink.RPC]
	public void NE(uLink.BitStream stream, uLink.NetworkMessageInfo info) {
		ReceiveEvent(stream, info);
	}
}
