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
	/// Rows go to entityTime with the pose as it is now; ReadyForWrite later rewrites them once the
	/// pose is final for that tick.
	/// </summary>
	public void WriteHistory(int entityTime) {
        _writeTime = entityTime;
		//Write history all blindly. We will clean them next frame
		for (int i = 0; i < _hitBoxes.Count; i++)
		{
            var container = _hitBoxes[i];
            HistoryBufferTimeContainerSeq<HitboxHistoryRow> historyContainer = container.History.GetForSave(_writeTime);
            historyContainer.Data.Position = container.Transform.position;
            historyContainer.Data.Rotation = container.Transform.rotation;
		}

        _waitingForWrite = true;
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

    /// <summary>
    /// A claimed shot line is tested from VerifyReach before the claimed position and on past it
    /// without end, since the server's copy of the shot may still be behind the claimed tick, and
    /// hitboxes are widened by VerifyTolerance, so that a claim made from the shooter's view still
    /// passes.
    /// </summary>
    private const float VerifyReach = 4f;
    private const float VerifyTolerance = 0.1f;

    /// <summary>
    /// Checks a claimed hit on one hitbox against where it was at hitTime (where it is now when that
    /// tick is not held). nowOffset is how far it has moved since, so effects can land where it is
    /// now.
    /// </summary>
    public bool VerifyHit(int hitTime, EHitboxItem item, Vector3 pos, Vector3 dir, out HitInfo hit, out Vector3 nowOffset)
    {
        HitboxHistoryContainer container;
        float distance;
        hit = new HitInfo();
        nowOffset = Vector3.zero;
        return _hitBoxLookup.TryGetValue(item, out container) && CheckHitbox(container, hitTime, pos, dir, out hit, out nowOffset, out distance);
    }

    /// <summary>
    /// As VerifyHit, for the hitbox the claimed shot line meets first.
    /// </summary>
    public bool VerifyHitAny(int hitTime, Vector3 pos, Vector3 dir, out HitInfo hit, out Vector3 nowOffset, out EHitboxItem item)
    {
        hit = new HitInfo();
        nowOffset = Vector3.zero;
        item = EHitboxItem.None;
        float nearest = float.MaxValue;
        for (int i = 0; i < _hitBoxes.Count; i++)
        {
            HitInfo candidate;
            Vector3 offset;
            float distance;
            if (CheckHitbox(_hitBoxes[i], hitTime, pos, dir, out candidate, out offset, out distance) && distance < nearest)
            {
                nearest = distance;
                hit = candidate;
                nowOffset = offset;
                item = _hitBoxes[i].HitBox;
            }
        }
        return nearest < float.MaxValue;
    }

    /// <summary>
    /// The collider's present bounds are moved back by how far the hitbox moved since hitTime and
    /// the line (dir of unit length) is clipped against them.
    /// </summary>
    private bool CheckHitbox(HitboxHistoryContainer container, int hitTime, Vector3 pos, Vector3 dir, out HitInfo hit, out Vector3 nowOffset, out float distance)
    {
        HitboxHistoryRow row = container.History.GetTime(hitTime, false);
        nowOffset = row == null ? Vector3.zero : container.Transform.position - row.Position;
        hit = new HitInfo();
        distance = 0f;
        Bounds bounds = container.Collider.bounds;
        Vector3 min = bounds.min - nowOffset - Vector3.one * VerifyTolerance;
        Vector3 max = bounds.max - nowOffset + Vector3.one * VerifyTolerance;
        Vector3 origin = pos - dir * VerifyReach;
        float exit = float.MaxValue;
        for (int axis = 0; axis < 3; axis++)
        {
            if (Mathf.Abs(dir[axis]) < 1e-6f)
            {
                if (origin[axis] < min[axis] || origin[axis] > max[axis]) return false;
                continue;
            }
            float t1 = (min[axis] - origin[axis]) / dir[axis];
            float t2 = (max[axis] - origin[axis]) / dir[axis];
            distance = Mathf.Max(distance, Mathf.Min(t1, t2));
            exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            if (distance > exit) return false;
        }
        hit.Transform = container.Transform;
        hit.Collider = container.Collider;
        hit.Point = origin + dir * distance;
        hit.Normal = -dir;
        hit.HitBox = container.HitBox;
        return true;
    }
}
