/*
 * Implements a throwable item that is charged by holding Secondary, cancelled by pressing Primary
 * during the hold, and thrown on release. The owner client runs this input logic for animation,
 * the HUD hint and the charge indicator. The server runs the same logic, sends
 * NetworkEventTriggerItemThrow events, spawns the thrown world object and takes one item from the
 * stack. Proxies receive flags through SetThrowingProxy and play animations only when IsCharging
 * differs from the previous tick's LastCharging. The setters return this for chained
 * configuration.
 */
using UnityEngine;
using Assets.Scripts.Core;
using System;

public class ThrowableItemEquippedState : ItemBaseEquippedState
{
	/// <summary>
	/// Seconds of charge held, capped at _maxChargeTime and reset to 0 on a throw or a cancel.
	/// </summary>
	public float Charge;
	public bool IsCharging;
	/// <summary>
	/// IsCharging from the previous tick, used to spot the tick on which charging starts or stops.
	/// </summary>
	public bool LastCharging;
	/// <summary>
	/// Counts down by delta each tick; a new charge may start only once it is at or below 0, and
	/// each throw sets it to _reloadTime.
	/// </summary>
	public float ReloadTimer;
	/// <summary>
	/// Set when Primary is pressed while Secondary is held; on the owner it blocks charging until
	/// Secondary is released.
	/// </summary>
	public bool IsCancelling;
}

public class ThrowableItem : WeaponBaseItem<ThrowableItem, ThrowableItemEquippedState>, INetSerialiable<EItemStateType>, IItem, IEquipTriggerFire, ITooltipShotpowerProvider
{
	private Vector3 _throwVelocityOffset;
	private Vector3 _throwPositionOffset;
	private float _reloadTime = 1f;
	private float _maxChargeTime = 5f;
	private float _throwStrength = 5f;
	private float _minimumThrowStrength = 3f;
	private string _prefabName = "WorldItem";

	public ThrowableItem(int itemId, string name, string iconName) : base(itemId, name, iconName)
	{
		// Registers the shot power tooltip panel, whose value GetShotPower supplies, and tags the
		// animation weapon type as throwable.
		base.AddTooltipPanel(EToolTipPanel.Shotpower);
		AnimationWeaponType((int)EWeaponType.Throwable);
	}

	public void TriggerFireProxy(EquippedHandlerBase handler)
	{
	}

	private void StartCharging(ThrowableItemEquippedState state)
	{
		state.IsCharging = true;
		// Sprint is disabled for 0.5 seconds as the windup begins; resetting the other triggers
		// stops a queued cancel or drop from playing after StartThrow.
		state.Character.DisableSprintTimeout(0.5f);
		if (state.Animator)
		{
			state.Animator.ResetTrigger("CancelThrow");
			state.Animator.ResetTrigger("Drop");
			state.Animator.SetTrigger("StartThrow");
		}
	}

	protected override void EquipOwner(EquippedHandlerOwner player, ThrowableItemEquippedState state, bool gearSlot = false)
	{
		// Looks up the bound inputs for both fire actions, translates their names, and fills the
		// context format with secondary as {0} and primary as {1}.
		string secondaryButton = Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMapping("SecondaryFire");
		string primaryButton = Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMapping("PrimaryFire");

		secondaryButton = LocalizationUtilities.TryTranslation(string.Format("UI/InputElements/{0}", secondaryButton));
		primaryButton = LocalizationUtilities.TryTranslation(string.Format("UI/InputElements/{0}", primaryButton));

		string contextFormat = LocalizationUtilities.TryTranslation("EquipmentHUD/Throwable Item Context");

		Singleton<EquipmentContextHUD>.Instance.SetTextRaw(string.Format(contextFormat, secondaryButton, primaryButton));

		// Clears any leftover throw triggers and the reload timer so a fresh equip starts idle.
		state.Animator.ResetTrigger("StartThrow");
		state.Animator.ResetTrigger("CancelThrow");
		state.Animator.ResetTrigger("Drop");
		state.ReloadTimer = 0f;
	}

	public override void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner handler, ref InputControls input, int slotNumber, bool gearSlot = false)
	{
		ThrowableItemEquippedState state = EquippedState(handler);
		if (!UpdateCommon(state, delta))
		{
			return;
		}

		state.ReloadTimer -= delta;
		// Charging needs Secondary held, the reload timer run out and no cancel pending.
		if (input.Secondary && state.ReloadTimer <= 0f && !state.IsCancelling)
		{
			// Pressing Primary while holding Secondary cancels; the cancel animation plays only if
			// a charge was under way, and the charge drops to 0 either way.
			if (input.Primary)
			{
				if (state.IsCharging)
				{
					state.Animator.ResetTrigger("StartThrow");
					state.Animator.ResetTrigger("Drop");
					state.Animator.SetTrigger("CancelThrow");
				}
				state.IsCharging = false;
				state.IsCancelling = true;
				state.Charge = 0f;
			}
			else
			{
				// The first charging tick only starts the windup, so Charge starts growing on the
				// next tick; with delta 0.5 and a 5 second cap, full charge is reached ten ticks
				// after the start tick.
				if (!state.IsCharging)
				{
					StartCharging(state);
				}
				else
				{
					state.Charge = Mathf.Min(state.Charge + delta, _maxChargeTime);
				}
				state.IsCharging = true;
			}
		}
		else
		{
			// IsCancelling persists until Secondary is released, so holding it after a cancel
			// cannot begin a new charge.
			if (!input.Secondary)
			{
				state.IsCancelling = false;
			}
			// Releasing after charging throws; releasing after a cancel does not, because the
			// cancel already cleared IsCharging.
			if (state.IsCharging)
			{
				ThrowClient(state);
			}
			state.IsCharging = false;
			state.Charge = 0f;
		}

		// The indicator shows charge as a fraction of the cap, e.g. 1.25 of 5 seconds gives 0.25.
		Singleton<ThrowChargeIndicator>.Instance.SetValue(state.Charge / _maxChargeTime);

		state.LastCharging = state.IsCharging;
	}

	private void ThrowClient(ThrowableItemEquippedState state)
	{
		state.Animator.ResetTrigger("CancelThrow");
		state.Animator.ResetTrigger("StartThrow");
		state.Animator.SetTrigger("Drop");
		state.IsCharging = false;
		state.Charge = 0f;
		// Only the owner's local state changes here; the thrown object itself is spawned by
		// ThrowServer on the server.
		state.ReloadTimer = _reloadTime;
		Singleton<ThrowChargeIndicator>.Instance.SetValuePure(0f);
	}

	protected override void UnEquipOwner(EquippedHandlerOwner player, ThrowableItemEquippedState state, bool gearSlot = false)
	{
		// Clears the context hint and hides the charge indicator shown while this item was held.
		Singleton<EquipmentContextHUD>.Instance.SetTextRaw(string.Empty);
		Singleton<ThrowChargeIndicator>.Instance.SetActive(false);
		state.Character.State.HasSightedWeapon = false;
	}

	protected override void EquipProxy(EquippedHandlerProxy player, ThrowableItemEquippedState state, bool gearSlot = false)
	{
		state.Character.State.HasSightedWeapon = true;
		// Resets all throw triggers so the proxy starts from idle.
		state.Animator.ResetTrigger("CancelThrow");
		state.Animator.ResetTrigger("StartThrow");
		state.Animator.ResetTrigger("Drop");
	}

	public override void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy handler, int slotNumber, bool gearSlot = false)
	{
		ThrowableItemEquippedState state = EquippedState(handler);
		if (!UpdateCommon(state, delta))
		{
			return;
		}
		// Proxies animate only on transitions, comparing IsCharging as last written by
		// SetThrowingProxy with the previous tick's value.
		if (state.IsCharging && !state.LastCharging)
		{
			state.Animator.ResetTrigger("CancelThrow");
			state.Animator.ResetTrigger("Drop");
			state.Animator.SetTrigger("StartThrow");
		}
		else if (!state.IsCharging && state.LastCharging)
		{
			// Leaving the charging state plays the cancel animation if IsCancelling is set,
			// otherwise the drop animation for a throw.
			if (state.IsCancelling)
			{
				state.Animator.ResetTrigger("StartThrow");
				state.Animator.ResetTrigger("Drop");
				state.Animator.SetTrigger("CancelThrow");
			}
			else
			{
				state.Animator.ResetTrigger("CancelThrow");
				state.Animator.ResetTrigger("StartThrow");
				state.Animator.SetTrigger("Drop");
			}
		}
		state.LastCharging = state.IsCharging;
	}

	protected override void UnEquipProxy(EquippedHandlerProxy player, ThrowableItemEquippedState state, bool gearSlot = false)
	{
		state.Character.State.HasSightedWeapon = false;
	}

	protected override void EquipServer(EquippedHandlerServer player, ThrowableItemEquippedState state, bool gearSlot = false)
	{
		state.Character.State.HasSightedWeapon = true;
		state.ReloadTimer = 0f;
	}

	public override void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
	{
		ThrowableItemEquippedState state = EquippedState(handler);
		if (!UpdateCommon(state, delta))
		{
			return;
		}

		state.ReloadTimer -= delta;
		// Unlike the owner, the server checks the cancel flag inside this branch, so a held cancel
		// stays here doing nothing until Secondary is released.
		if (input.Secondary && state.ReloadTimer <= 0f)
		{
			if (!state.IsCancelling)
			{
				if (input.Primary)
				{
					state.IsCharging = false;
					state.Charge = 0f;
					state.IsCancelling = true;
					// Cancel and charge start are each sent once as a network event; growth of the
					// charge is not sent.
					handler.AddEquipNetworkEvent(new NetworkEventTriggerItemThrow
					{
						IsCancelling = true
					}, true);
				}
				else
				{
					if (!state.IsCharging)
					{
						StartCharging(state);
						handler.AddEquipNetworkEvent(new NetworkEventTriggerItemThrow
						{
							IsCharging = true
						}, true);
					}
					else
					{
						state.Charge = Mathf.Min(state.Charge + delta, _maxChargeTime);
					}
					state.IsCharging = true;
				}
			}
		}
		else
		{
			// ThrowServer reads state.Charge before it is reset below, so it must run first;
			// afterwards one item is taken from the stack and the storage invalidated.
			if (state.IsCharging)
			{
				ThrowServer(handler, state);
				itemInstance.ReduceStackSize(1);
				handler.GetStorage().Invalidate(false);
			}
			state.IsCharging = false;
			state.Charge = 0f;
			// The server clears the cancel flag whenever this branch runs, including while
			// Secondary is still held during the reload delay.
			state.IsCancelling = false;
			state.IsCharging = false;
		}
	}

	private void ThrowServer(EquippedHandlerServer handler, ThrowableItemEquippedState state)
	{
		// Sent with no flags set to mark the throw itself.
		handler.AddEquipNetworkEvent(new NetworkEventTriggerItemThrow(), true);
		state.ReloadTimer = _reloadTime;
		state.IsCharging = false;
		// Direction and spawn offset are both rotated by the camera pivot, so the position offset
		// is relative to where the player looks.
		Vector3 forward = state.CamPivot.rotation * Vector3.forward;
		Vector3 spawnPosition = state.CamPivot.position + state.CamPivot.rotation * _throwPositionOffset;
		// Strength scales linearly with charge and never drops below the minimum: with the
		// defaults, 2.5 of 5 seconds gives 2.5, raised to 3, and full charge gives 5.
		float strength = state.Charge / _maxChargeTime * _throwStrength;
		strength = Mathf.Max(strength, _minimumThrowStrength);
		Vector3 currentVelocity = state.Character.CurrentVelocity;
		GameObject thrownObject = Singleton<NetworkManager>.Instance.NetInstantiate(_prefabName, spawnPosition, Quaternion.LookRotation(forward), GameManager.GetSceneTime());
		Rigidbody body = thrownObject.GetComponent<Rigidbody>();
		body.position = spawnPosition;
		// The thrower's velocity is added, and the velocity offset joins the forward direction
		// before scaling, so its effect grows with strength.
		body.velocity = currentVelocity + strength * (forward + _throwVelocityOffset);
		// Random starting orientation with each Euler angle within plus or minus 360 degrees, and
		// a random spin of at most 3 radians per second.
		body.rotation = Quaternion.Euler(UnityEngine.Random.insideUnitSphere * 360f);
		body.angularVelocity = UnityEngine.Random.insideUnitSphere * 3f;
		MemoryObject memoryObject = thrownObject.GetComponent<MemoryObject>();
		// The spawned object's owner is taken from the player's tracked object component.
		memoryObject.SetOwner(state.PlayerStats.GetComponentByInterface<ITrackedObject>());
	}

	protected override void UnEquipServer(EquippedHandlerServer player, ThrowableItemEquippedState state, bool gearSlot = false)
	{
		state.Character.State.HasSightedWeapon = false;
	}

	public ThrowableItem SetMaxChargeTime(float maxChargeTime)
	{
		_maxChargeTime = maxChargeTime;
		return this;
	}

	public ThrowableItem SetThrowStrength(float throwStrength)
	{
		_throwStrength = throwStrength;
		return this;
	}

	public ThrowableItem SetWorldItem(string prefabName)
	{
		_prefabName = prefabName;
		return this;
	}

	public ThrowableItem SetMinimumThrowStrength(float minimumThrowStrength)
	{
		_minimumThrowStrength = minimumThrowStrength;
		return this;
	}

	public ThrowableItem SetThrowVelocityOffset(Vector3 offset)
	{
		_throwVelocityOffset = offset;
		return this;
	}

	public ThrowableItem SetThrowPositionOffset(Vector3 offset)
	{
		_throwPositionOffset = offset;
		return this;
	}

	protected override void OnReady(ThrowableItemEquippedState state, float delta)
	{
		state.Character.State.HasSightedWeapon = true;
	}
	
	/// <summary>
	/// Writes the flags the proxy update reads to pick animations on its next tick.
	/// </summary>
	public void SetThrowingProxy(EquippedHandlerBase handler, bool isCharging, bool isCancelling)
	{
		ThrowableItemEquippedState state = EquippedState(handler);
		state.IsCharging = isCharging;
		state.IsCancelling = isCancelling;
	}

	public override string GetClassTag()
	{
		return "Tooltips/Throwable Item";
	}

	/// <summary>
	/// Reports the full-charge strength, not the current charge.
	/// </summary>
	public float GetShotPower()
	{
		return _throwStrength;
	}
}
