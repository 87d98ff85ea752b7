/*
 * Publishes an entity's position to a listener at slow-update rate and holds its tracker id, owner
 * and name key. On the server, NetworkStart calls ResetEntity, which registers with EntityTracker
 * for a uid and reports the current position. OnNetDestroy deregisters it, and _initialized pairs
 * the two calls so each registration is undone only once. GetCachedPosition and GetGridPosition
 * read the stored position, not the live transform.
 */
using System;
using UnityEngine;

/// <summary>
/// Keeps a copy of the object's position last recorded.
/// </summary>
[RequireComponent(typeof(uLink.NetworkView))]
public class MemoryObject : SlowUpdater, IPerceivableObject, ITrackedObject, INameKeyProvider
{
	[SerializeField]
	private string _nameKey = string.Empty;

	protected EntityStats _entityStats;

	private AIICommunicator _communicator;

	private Vector3 _lastPosition;

	private Action<ITrackedObject> _onPositionChanged;

	private ITrackedObject _owner;

	private int _uid;
	private bool _initialized;

	protected virtual void Awake()
	{
		_communicator = gameObject.GetComponentByInterface<AIICommunicator>();

		_entityStats = GetComponent<EntityStats>();
	}

	public override void NetworkStart()
	{
		if (!uLink.Network.isServer) { return; }

		ResetEntity();
	}

	public ITrackedObject Owner
	{
		get { return _owner; }
	}

	public Action<ITrackedObject> PositionChanged
	{
		get { return _onPositionChanged; }
		set { _onPositionChanged = value; }
	}

	public void ResetUID()
	{
		_uid = int.MinValue;
	}

	public void ResetEntity(bool clearTags = false)
	{
		if (_initialized)
		{
			Debug.LogError("Tried to reset entity but it has not been disposed properly!", gameObject);
		}

		_initialized = true;
		_uid = Singleton<EntityTracker>.Instance.Register(this);
		_owner = null;
		
		_lastPosition = transform.position;
		
		// The delegate is invoked without a null check, so PositionChanged must be assigned before
		// this runs.
		_onPositionChanged(this);
	}

	public GridPos GetGridPosition()
	{
		return Singleton<EntityTracker>.Instance.GetGridPos(GetCachedPosition());
	}

	/// <summary>
	/// Do not poll this due to performance.
	/// </summary>
	/// <returns> A fast, ticked cached position</returns>
	public Vector3 GetCachedPosition()
	{
		return _lastPosition;
	}

	public int GetUID()
	{
		return _uid;
	}

	public GameObject GetGameObject()
	{
		//Is destroyed check.
		if (gameObject == null || !gameObject.activeInHierarchy)
		{
			return null;
		}
		return gameObject;
	}

	public EntityStats GetEntityStats()
	{
		return _entityStats;
	}

	public void ReceiveMessage(AIIMessage message)
	{
		// Equals(null) also catches a destroyed Unity component held through the interface
		// reference, which the plain null comparison misses.
		if (_communicator != null && !_communicator.Equals(null))
		{
			_communicator.ReceiveMessage(message);
		}
	}

	public override float SlowUpdate(float delta)
	{
		if (_onPositionChanged == null)
		{
			//An optimization to allow us to not waste resources updating objects that won't be tracked anyway.
			return 0.0f;
		}
		// Unity's Vector3 equality treats nearly equal positions as equal, so tiny drift does not
		// notify the listener.
		if (transform.position == _lastPosition)
		{
			return 0;
		}

		_lastPosition = transform.position;
		_onPositionChanged(this);

		return 15;
	}

	public override void OnNetDestroy()
	{
		// Without a prior ResetEntity nothing is deregistered, and the base OnNetDestroy is
		// skipped as well.
		if (!_initialized)
		{
			return;
		}
		_initialized = false;
		//Deregister if instance exists
		if (Singleton<EntityTracker>.HasInstance())
		{
			Singleton<EntityTracker>.Instance.Deregister(_uid, this);	
		}
		base.OnNetDestroy();
	}

	public void SetOwner(ITrackedObject newOwner)
	{
		_owner = newOwner;
	}

	public string NameKey
	{
		get { return _nameKey; }
	}
}
