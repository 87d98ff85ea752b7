/*
 * Casts a ray once at start, up to 10 units along Direction (down when left at zero), turns the
 * object to face the hit surface's normal, then removes this component.
 */
using UnityEngine;

public class AlignToSurface : MonoBehaviour
{
    public Vector3 Direction;
    public LayerMask Mask;

    void Start()
    {
        if (Direction == Vector3.zero)
        {
            Direction = Vector3.down;
        }
        Ray r = new Ray(transform.position, Direction);
        RaycastHit recmp;
        if (Physics.Raycast(r, out recmp, 10f, Mask.value))
        {
            // Force look Z
            transform.LookAt(transform.position + recmp.normal);
        }

        Destroy(this);

    }

}
