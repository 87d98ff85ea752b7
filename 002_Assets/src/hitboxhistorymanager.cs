using System.Collections.Generic;
using UnityEngine;
using uLink;

/// <summary>
/// Position and rotation of one hitbox at one entity time.
/// </summary>
public class HitboxHistoryRow
{
    public Vector3 Position;
    public Quaternion Rotation;
}

public class HitboxHistoryContainer
{
	public HistoryBufferSeq<HitboxHistoryRow> History;
	public Transform Transform;
	public Collider Collider;
	public EHitboxItem HitBox;
}

/// <summary>
/// Records the pose of each child hitbox per entity time, so that hit checks can read past
/// positions.
/// </summary>
public class HitboxHistoryManager : NetworkEntityComponentBase
{
	Dictionary<EHitboxItem, HitboxHistoryContainer> _hitBoxLookup;
	List<HitboxHistoryContainer> _hitBoxes;

    bool _waitingForWrite;
    int _writeTime;

	public bool Verify;
	
	Transform _transform;
	
	public void Awake()
	{
        // Hitboxes are collected once, in Awake. If two share an Item, the lookup keeps the last
        // one while _hitBoxes keeps both.
        _hitBoxLookup = new Dictionary<EHitboxItem, HitboxHistoryContainer>(new EHitboxItemComparer());
		_hitBoxes = new List<HitboxHistoryContainer>();

        HitboxIdentifier[] idfs = GetComponentsInChildren<HitboxIdentifier>();
        _transform = transform;

        for(int i=0; i<idfs.Length; i++)
        {
            HitboxHistoryContainer container = new HitboxHistoryContainer();
            container.Transform = idfs[i].transform;
            container.Collider = idfs[i].GetComponent<Collider>();
            container.History = new HistoryBufferSeq<HitboxHistoryRow>();
            container.HitBox = idfs[i].Item;

            _hitBoxLookup[idfs[i].Item] = container;
			_hitBoxes.Add(container);
		}
	}
	
	/// <summary>
	/// Clears all history, so rows from before this network start are never read.
	/// </summary>
	protected override void NetworkStart()
    {
        _writeTime = 0;
        _waitingForWrite = false;

		for (int i = 0; i < _hitBoxes.Count; i++)
		{
			_hitBoxes[i].History.Clear();
        }
    }

	public Transform GetHitboxTransform(EHitboxItem item) {
        HitboxHistoryContainer container = _hitBoxLookup[item];
		return container.Transform;
	}

	/// <summary>
	/// Rows go to the time stored by the previous call, with identity rotation. entityTime is only
	/// stored for the next write, and ReadyForWrite later rewrites the rows at that stored time.
	/// </summary>
	public void WriteHistory(int entityTime) {
		//Write history all blindly. We will clean them next frame
		for (int i = 0; i < _hitBoxes.Count; i++)
		{
            var container = _hitBoxes[i];
            HistoryBufferTimeContainerSeq<HitboxHistoryRow> historyContainer = container.History.GetForSave(_writeTime);
            historyContainer.Data.Position = container.Transform.position;
            historyContainer.Data.Rotation = Quaternion.identity;
		}

        _waitingForWrite = true;
        _writeTime = entityTime;
    }

	/// <summary>
	/// Throws for an item that was not found in Awake.
	/// </summary>
	public HitboxHistoryRow GetRowData(int entityTime, EHitboxItem item, out Collider outCollider) {
        HitboxHistoryContainer container = _hitBoxLookup[item];
		outCollider = container.Collider;

        return container.History.GetTime(entityTime, false);
    }

    /// <summary>
    /// Does nothing until WriteHistory has run once. It does not clear the waiting flag, so
    /// repeated calls rewrite the same rows.
    /// </summary>
    public void ReadyForWrite() {
        if (_waitingForWrite) {
            for (int i = 0; i < _hitBoxes.Count; i++) {
                var container = _hitBoxes[i];
                HistoryBufferTimeContainerSeq<HitboxHistoryRow> historyContainer = container.History.GetForSave(_writeTime);
                historyContainer.Data.Position = container.Transform.position;
                historyContainer.Data.Rotation = container.Transform.rotation;
            }
        }
    }
}
