// Stand-in for Final IK (RootMotion.FinalIK): LimbIK and its solver hold their targets; no bones are posed.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class IKSolver
    {
        public float IKPositionWeight = 1f;
        public Vector3 IKPosition;

        // There is no skeleton to pose.
        public void Update()
        {
        }
    }

    public class IKSolverLimb : IKSolver
    {
        public float IKRotationWeight = 1f;
        public Quaternion IKRotation = Quaternion.identity;
        // There is no limb to bend.
        public void SetBendGoalPosition(Vector3 goalPosition, float weight)
        {
        }
    }

    public class LimbIK : MonoBehaviour
    {
        public IKSolverLimb solver = new IKSolverLimb();

        public IKSolver GetIKSolver()
        {
            return solver;
        }

        public void Disable()
        {
            enabled = false;
        }
    }
}
