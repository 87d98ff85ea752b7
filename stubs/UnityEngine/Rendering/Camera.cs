// Stand-in for Unity's engine (UnityEngine): Camera; nothing is drawn, projections are computed from the transform, fieldOfView and Screen size.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float width = Screen.width;
            float height = Screen.height;
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = height > 0f ? width / height : 1f;
            float z = Mathf.Approximately(local.z, 0f) ? 1e-5f : local.z;
            float x = (local.x / (z * tan * aspect) + 1f) * 0.5f * width;
            float y = (local.y / (z * tan) + 1f) * 0.5f * height;
            return new Vector3(x, y, local.z);
        }
    }
}
