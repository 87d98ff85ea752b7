/*
 * Draws a small magenta sphere at this transform in the editor's scene view, with one-unit lines
 * along its local forward, right and up axes.
 */
using UnityEngine;

public class DebugAimTransform : MonoBehaviour
{
	public void OnDrawGizmos()
	{
        Gizmos.color = Color.magenta;
        Gizmos.DrawSphere(transform.position, 0.03f);
		Gizmos.DrawLine(transform.position, transform.position+transform.rotation * Vector3.forward * 1f);
		Gizmos.DrawLine(transform.position, transform.position+transform.rotation * Vector3.right * 1f);
		Gizmos.DrawLine(transform.position, transform.position+transform.rotation * Vector3.up * 1f);
	}
}
