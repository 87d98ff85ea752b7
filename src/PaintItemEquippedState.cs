/// <summary>
/// Holds the mesh manager that a paint or mask item changed, so unequip can reset it.
/// </summary>
public class PaintItemEquippedState
{
    public IPaintableMeshManager MeshManager { get; set; }
}
