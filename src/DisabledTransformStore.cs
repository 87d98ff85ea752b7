/*
 * Parks transforms out of the way: storing one records its parent and local pose, moves it under
 * this singleton and deactivates it. Restoring puts it back under the recorded parent and
 * reactivates it. The dictionary keyed by transform marks what is stored, so Awake must run before
 * any call.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisabledTransformStore : Singleton<DisabledTransformStore>
{
    Dictionary<Transform, OriginalGameObjectState> _store;
    private Transform _storeParent;

    public override void Awake()
    {
        base.Awake();
        _storeParent = transform;
        _store = new Dictionary<Transform, OriginalGameObjectState>();
    }

    public void StoreTransform(Transform trans)
    {
        if (trans == null)
            return;

        // A second store is ignored, so the first recorded parent is kept.
        if (_store.ContainsKey(trans))
        {
            return;
        }

        var originalState = new OriginalGameObjectState()
        {
            Parent = trans.parent,
            Position = trans.localPosition,
            Rotation = trans.localRotation
        };

        _store.Add(trans, originalState);

        // Passing false keeps the local position and rotation values instead of preserving the
        // world pose.
        trans.SetParent(_storeParent, false);
        trans.gameObject.SetActive(false);
    }

    public void RestoreTransform(Transform trans)
    {
        if (trans == null)
            return;

        OriginalGameObjectState originalState;
        if (_store.TryGetValue(trans, out originalState))
        {
            if (originalState.Parent == null)
                Debug.Log("Original parent is now null");

            trans.SetParent(originalState.Parent, false);
            trans.gameObject.SetActive(true);
            _store.Remove(trans);
        }
    }

    public void SetStored(Transform trans,bool isStored)
    {
        if(isStored)
        {
            StoreTransform(trans);
        }
        else
        {
            RestoreTransform(trans);
        }
    }

    public void DestroyIfStored(Transform trans)
    {
        if (trans == null || trans.gameObject == null)
            return;

        // Only parked transforms are destroyed; any other transform is left alone.
        if (_store.ContainsKey(trans))
        {
            Destroy(trans.gameObject);
        }
    }
}
