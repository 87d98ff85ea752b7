/*
 * Runs in the editor as well as in play mode: each update casts a ray straight down through the
 * object and records the collider it hits, and setting Scan logs every active collider once, split
 * into non-convex mesh colliders and colliders lacking a MeshRenderer.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// This is so that we can remove the ghost environment in the copy/export removal process
/// </summary>
[ExecuteInEditMode]
public class RogueColliderScanner : MonoBehaviour
{
    public GameObject HittingObject;
    public LayerMask Mask;
    public Vector3 LastHit;

    public bool Scan;

    public void Update()
    {
        // The ray starts 1000 units above and travels 2000, so it reaches hits up to 1000 units
        // below the object.
        RaycastHit hit;
        // Does the ray intersect any objects on the masked layers
        if (Physics.Raycast(transform.position + Vector3.up * 1000, Vector3.down, out hit, 2000, Mask.value))
        {
            Debug.DrawLine(transform.position + Vector3.up * 1000, hit.point, Color.red, 0.1f, true);
            HittingObject = hit.collider.gameObject;
            LastHit = hit.point;
        }
        else
        {
            HittingObject = null;
        }

        if (Scan)
        {
            var cams = FindObjectsOfType<Collider>();
            Debug.Log("Colliders " + cams.Length);

            var triggers = cams.ToList().Where(x => x.GetComponent<MeshCollider>() != null && !x.GetComponent<MeshCollider>().convex);
            foreach (var trigger in triggers)
            {
                Debug.Log("Trigger: " + trigger);
            }

            var noMeshes = cams.ToList().Where(x => x.GetComponent<MeshRenderer>() == null);
            foreach (var nomesh in noMeshes)
            {
                Debug.Log("NoMesh: " + nomesh.name);
            }
            // Cleared after one pass so the flag acts as a one-shot button.
            Scan = false;
        }
    }

    public void OnDrawGizmos()
    {
        if (HittingObject != null)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawSphere(LastHit, 2.0f);
        }
    }

}
