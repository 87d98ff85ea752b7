using UnityEngine;

/// <summary>
/// Dust shaped like a mesh. The caller places, turns and scales this object's parent onto the
/// built object; one particle is then emitted at each of up to MaxParticles of the mesh's vertices.
/// </summary>
public class MeshEmitterParticleSystem : MonoBehaviour
{
    public int MaxParticles = 100;
    private ParticleSystem _particles;

    public void Awake()
    {
        _particles = GetComponent<ParticleSystem>();
    }

    public void EmitFromMesh(Mesh mesh)
    {
        Vector3[] vertices = mesh.vertices;
        int step = Mathf.Max(1, vertices.Length / MaxParticles);
        for (int i = 0; i < vertices.Length; i += step)
        {
            transform.localPosition = vertices[i];
            _particles.Emit(1);
        }
        transform.localPosition = Vector3.zero;
    }

    public void EmitFromPoint(Vector3 position)
    {
        transform.position = position;
        _particles.Emit(MaxParticles);
    }
}
