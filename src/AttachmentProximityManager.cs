/*
 * Keeps the registered attachment points in a map from point type to cell key to point, and
 * derives each position from its cell key through ConstructionManager. SetLocation rebuilds
 * ActiveAnchors from the points of the active type within 10 m. ActivateType reruns that search at
 * the last location, and DeActivate empties the list. RaycastAttachmentPoints searches one type
 * along a view ray, independent of the active type.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// Index of the attachment points, kept in step with ConstructionManager.AttachmentPoints, that
/// the construction ghost snaps to. While a type is active, ActiveAnchors lists the points of that
/// type around the builder's location.
/// </summary>
public class AttachmentProximityManager : Singleton<AttachmentProximityManager>
{
    private const float ProximityRange = 10f;
    private const float RayRange = 6f;
    /// <summary>
    /// These bound the ray search: points up to 6 m ahead of the eye and at most 0.5 m off the ray.
    /// </summary>
    private const float SnapRadius = 0.5f;

    /// <summary>
    /// Inner maps are created the first time a type is registered and are kept even when emptied;
    /// each cell holds one point per type.
    /// </summary>
    private readonly Dictionary<EStructureAttachmentPointType, Dictionary<long, StructureAttachmentPoint>> _points = new Dictionary<EStructureAttachmentPointType, Dictionary<long, StructureAttachmentPoint>>();
    private Vector3 _location;
    private EStructureAttachmentPointType _activeType;
    private bool _active;

    public readonly List<ActiveAnchorVisualisationData> ActiveAnchors = new List<ActiveAnchorVisualisationData>();

    public void RegisterAttachmentPoint(long cell, EStructureAttachmentPointType type, StructureAttachmentPoint point)
    {
        Dictionary<long, StructureAttachmentPoint> list;
        if (!_points.TryGetValue(type, out list))
        {
            list = new Dictionary<long, StructureAttachmentPoint>();
            _points[type] = list;
        }
        // Registering the same cell again for a type replaces the earlier point.
        list[cell] = point;
    }

    public void UnRegisterAttachmentPoint(long cell, EStructureAttachmentPointType type)
    {
        Dictionary<long, StructureAttachmentPoint> list;
        // An unknown type or cell is ignored.
        if (_points.TryGetValue(type, out list))
            list.Remove(cell);
    }

    public void SetLocation(Vector3 location)
    {
        _location = location;
        // The list is cleared before the checks, so a deactivated manager or a type with no points
        // ends with an empty list.
        ActiveAnchors.Clear();
        Dictionary<long, StructureAttachmentPoint> list;
        if (!_active || !_points.TryGetValue(_activeType, out list))
            return;
        foreach (KeyValuePair<long, StructureAttachmentPoint> pair in list)
        {
            Vector3 position = ConstructionManager.GetVectorFromCell(pair.Key);
            // Squared distances avoid a square root: a point at (6, 8, 0) with the location at the
            // origin gives 100, equal to 10 squared, so it is included.
            if ((position - location).sqrMagnitude <= ProximityRange * ProximityRange)
                ActiveAnchors.Add(new ActiveAnchorVisualisationData { Structure = pair.Value.Structure, Cell = pair.Key, Position = position, AttachmentPoint = ToAttachmentPoint(pair.Key, _activeType, pair.Value) });
        }
    }

    public void ActivateType(EStructureAttachmentPointType type)
    {
        _activeType = type;
        _active = true;
        // Reruns the search at the last location, which is the zero vector before any SetLocation
        // call.
        SetLocation(_location);
    }

    public void DeActivate()
    {
        _active = false;
        ActiveAnchors.Clear();
    }

    /// <summary>
    /// Finds the point of the type closest to the view ray (within 0.5 m of it and 6 m of the eye).
    /// </summary>
    public bool RaycastAttachmentPoints(Vector3 eyePosition, Vector3 direction, EStructureAttachmentPointType type, out AttachmentPoint location, out IStructureManager manager)
    {
        location = new AttachmentPoint();
        manager = null;
        Dictionary<long, StructureAttachmentPoint> list;
        if (!_points.TryGetValue(type, out list))
            return false;

        Vector3 dir = direction.normalized;
        // best starts at the snap radius, so only points within 0.5 m of the ray qualify; because
        // the test is <=, a later point at an equal distance replaces an earlier one.
        float best = SnapRadius;
        long bestCell = 0;
        StructureAttachmentPoint bestPoint = null;
        foreach (KeyValuePair<long, StructureAttachmentPoint> pair in list)
        {
            Vector3 offset = ConstructionManager.GetVectorFromCell(pair.Key) - eyePosition;
            // along is the distance from the eye along the ray, so points behind the eye or past 6
            // m are skipped.
            float along = Vector3.Dot(offset, dir);
            if (along < 0 || along > RayRange)
                continue;
            // This is the perpendicular distance to the ray: offset (0, 0.3, 4) with dir (0, 0, 1)
            // gives along 4 and distance 0.3, which passes.
            float distance = (offset - dir * along).magnitude;
            if (distance <= best)
            {
                best = distance;
                bestCell = pair.Key;
                bestPoint = pair.Value;
            }
        }
        // When nothing lay within reach, the result is false, location keeps its default and
        // manager stays null.
        if (bestPoint == null)
            return false;
        location = ToAttachmentPoint(bestCell, type, bestPoint);
        manager = bestPoint.Structure;
        return true;
    }

    private static AttachmentPoint ToAttachmentPoint(long cell, EStructureAttachmentPointType type, StructureAttachmentPoint point)
    {
        // Rotation is rebuilt from the point's RotationKey, and Type is the requested type.
        return new AttachmentPoint
        {
            Position = ConstructionManager.GetVectorFromCell(cell),
            Rotation = ConstructionManager.GetQuaternionFromKey(point.RotationKey),
            Type = type
        };
    }
}
