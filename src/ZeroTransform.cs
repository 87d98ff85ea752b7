/*
 * Pins the object to its parent's origin by zeroing local position after every Update call each
 * frame.
 */
using UnityEngine;

public class ZeroTransform : MonoBehaviour
{
    private Transform _transform;
    void Start()
    {
        _transform = transform;
    }

    void LateUpdate()
    {
        _transform.localPosition = Vector3.zero;
    }

}
