using System.Collections.Generic;
using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// Collects the registered attachment points of one type within SCAN_RANGE of a location, once
/// activated. An explosive activates it shortly before it goes off and removes what it finds.
/// </summary>
public class AttachmentAsyncScanner : MonoBehaviour
{
    public float SCAN_RANGE = 5f;
    private bool _active;
    private Vector3 _location;
    private EStructureAttachmentPointType _type;

    public void OnNetInstantiate()
    {
        _active = false;
    }

    public bool IsActive()
    {
        return _active;
    }

    public void SetLocation(Vector3 location)
    {
        _location = location;
    }

    public void ActivateType(EStructureAttachmentPointType type)
    {
        _type = type;
        _active = true;
    }

    /// <summary>
    /// Empty until the scanner is activated.
    /// </summary>
    public List<ActiveAnchorVisualisationData> GetInRange()
    {
        List<ActiveAnchorVisualisationData> result = new List<ActiveAnchorVisualisationData>();
        if (!_active)
            return result;
        foreach (KeyValuePair<long, StructureAttachmentPoint> pair in Singleton<ConstructionManager>.Instance.AttachmentPoints[_type])
        {
            Vector3 position = ConstructionManager.GetVectorFromCell(pair.Key);
            if ((position - _location).sqrMagnitude <= SCAN_RANGE * SCAN_RANGE)
                result.Add(new ActiveAnchorVisualisationData { Structure = pair.Value.Structure, Cell = pair.Key, Position = position });
        }
        return result;
    }
}
