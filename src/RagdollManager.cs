using uLink;
using UnityEngine;

/// <summary>
/// On death, replaces the character with a pooled ragdoll posed like the visible skeleton, and
/// parks the original 1000 units below.
/// </summary>
public class RagdollManager : HurtMonoBehavior
{
    public EPooledObjectType RagdollType;
    public Transform TargetRoot;
    public Transform TargetRootLOD;
    public float ImpactMultiplier = 20f;
    public Transform ActiveRoot;
    public string standardString = string.Empty;
    public string lodString = string.Empty;
    public bool UseLodString;

    public void OnNetInstantiate()
    {
        // Undoes the -1000 offset left by a previous GoRagdoll, with the full skeleton as the
        // active root.
        ActiveRoot = TargetRoot;

        if (ActiveRoot)
        {
            ActiveRoot.gameObject.transform.localPosition = Vector3.zero;
        }

        if (TargetRootLOD)
        {
            TargetRootLOD.gameObject.transform.localPosition = Vector3.zero;
        }
   }

    // Always pass the point of impact transform AND the impact force. Used to push away the ragdoll even 
    public GameObject GoRagdoll(Transform hitTransform, Vector3 ImpactVector)
    {
        // The pose is copied from whichever skeleton is active. When the full skeleton is the
        // source and a LOD exists, ragdoll bone names have lodString replaced by standardString
        // before lookup.
        if (TargetRoot.gameObject.activeSelf)
        {
            ActiveRoot = TargetRoot;

            if (TargetRootLOD != null)
            {
                UseLodString = true;
            }
        }
        else if (TargetRootLOD && TargetRootLOD.gameObject.activeSelf)
        {
            ActiveRoot = TargetRootLOD;
            UseLodString = false;
        }
        else
        {
            Debug.Log("Ragdoll script not setup properly");
            // Returns null without a ragdoll, so callers must handle null.
            return null;
        }

        var newDollPool = Singleton<GameObjectPool>.Instance.GetPooledObject(RagdollType);

        
        // Mesh settings are copied only when the pooled doll has a CharacterMeshManager. This
        // object then needs one as well.
        var newDollMesh = newDollPool.GetComponent<CharacterMeshManager>();


        if (newDollMesh != null)
        {
            var characterMeshParent = GetComponent<CharacterMeshManager>();
            characterMeshParent.CopyToRagdoll(newDollMesh);
        }

        // Falls back to this object's transform when the active root sits under an inactive
        // parent.
        if (!ActiveRoot.gameObject.activeInHierarchy)
        {
            newDollPool.transform.position = transform.position;
            newDollPool.transform.rotation = transform.rotation;
        }
        else
        {
            newDollPool.transform.position = ActiveRoot.transform.position;
            newDollPool.transform.rotation = ActiveRoot.transform.rotation;
        }

        // copy rotation snapshot and bone positions from all levels of ragdoll in the current active character doll
        SyncTransformsRecursive(ActiveRoot.transform, newDollPool.transform, true);

        ActiveRoot.gameObject.transform.localPosition = new Vector3(0, -1000, 0); // Move original character doll off-screen.

        // Activated after the pose copy and before forces, so the impulses hit live bodies.
        newDollPool.SetActive(true);

        ApplyImpactForce(newDollPool.transform, hitTransform, ImpactVector);

        return newDollPool;
    }

    private void ApplyImpactForce(Transform newDoll, Transform hitTransform, Vector3 ImpactVector)
    {
        // Clears velocity left over from the pooled object's previous use.
        var childRigidBodies = newDoll.GetComponentsInChildren<Rigidbody>();

        for (int i = 0; i < childRigidBodies.Length; i++)
        {
            childRigidBodies[i].velocity = Vector3.zero;
            childRigidBodies[i].angularVelocity = Vector3.zero;
        }


        // Impacts of length 1 or less push nothing. For example, (1,0,0) has a squared length of
        // exactly 1 and is ignored.
        if (ImpactVector.sqrMagnitude > 1)
        {
            if (hitTransform != null)
            {
                // Find the transform in our new ragdoll that has the same name as the one we hit earlier:
                var newDollHitTransform = newDoll.FindChild(hitTransform.name);

                if (newDollHitTransform != null && newDollHitTransform.GetComponent<Rigidbody>() != null)
                {
                    newDollHitTransform.GetComponent<Rigidbody>().AddForce(ImpactVector * ImpactMultiplier, ForceMode.Impulse);
                }
            }
            //So we don't have a hitTransform
            else
            {
                // Just apply a force to all rigidbodies
                for (int i = 0; i < childRigidBodies.Length; i++)
                {
                    // Each body gets a random factor of 0.5–1.5. An impact of (0,0,2) with
                    // multiplier 20 gives impulses of 20–60.
                    childRigidBodies[i].AddForce(ImpactVector * ImpactMultiplier * Random.Range(0.5f, 1.5f), ForceMode.Impulse);
                }
            }
        }
    }

    public void GoNormal()
    {
        // ActiveRoot is unset until OnNetInstantiate or GoRagdoll has run.
        if (ActiveRoot == null)
        {
            Debug.Log("Ragdoll script not setup properly");
            return;
        }
        ActiveRoot.gameObject.transform.localPosition = new Vector3(0, 0, 0);
    }

    // Now that we have positioned our two skeletons, we need to "sync" them afterwards, by cloning
    // the position and rotation values from our ragdoll skeleton onto our non-ragdoll skeleton
    public void SyncTransformsRecursive(Transform source, Transform target, bool foundMatch)
    {
        // Set target transform values to those of the source transform:
        if (foundMatch)
        {
            // Values flow from source to target. In GoRagdoll the source is the character skeleton
            // and the target is the new ragdoll.
            target.position = source.position;
            target.rotation = source.rotation;
        }
        
        // Now repeat this step for all children of the target transform
        var limit = target.childCount;
        for (int i = 0; i < limit; i++)
        {
            // Children with a SkinnedMeshRenderer are treated as meshes, not bones, and are
            // skipped.
            var mesh = target.GetChild(i).GetComponent<SkinnedMeshRenderer>();
            if (mesh == null)
            {
                // Cache the child at [i]
                var nextTargetChild = target.GetChild(i);
                string carryName = nextTargetChild.name;

                if (UseLodString)
                {
                    carryName = carryName.Replace(lodString, standardString);
                }

                // Find the transform in the source, with the same name as the one above
                var nextSourceChild = source.Find(carryName);

                int medecIterations = source.childCount;

                if (nextSourceChild != null)
                {
                    // Search for children
                    SyncTransformsRecursive(nextSourceChild, nextTargetChild, true);
                }

                // When no child has the same name, every source child is searched against the same
                // target with foundMatch false. This matches bones across extra intermediate
                // transforms without overwriting the target itself.
                if (nextSourceChild == null)
                {
                    for (int y = 0; y < medecIterations; y++)
                    {
                        var grandChildTransform = source.GetChild(y);

                        SyncTransformsRecursive(grandChildTransform, target, false);
                    }
                }
            }
        }
    }
}
