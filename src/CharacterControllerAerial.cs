using UnityEngine;
 
#if DUPLICATE_OF_CORE_TYPE
public interface ICharacterControllerAerial
{
	Vector3 Move(Vector3 velocity, Quaternion targetRotation, float deltaTime, float turnSpeed);
}
#endif

public class CharacterControllerAerial: NetworkEntityComponentBase, ICharacterControllerAerial
{
	public bool IsDebug = true;


	/// <summary>
	/// Moves by velocity * deltaTime with no collision query. Rotation snaps straight to
	/// targetRotation, turnSpeed is not read, and the velocity comes back unchanged.
	/// </summary>
	public Vector3 Move (Vector3 velocity, Quaternion targetRotation, float deltaTime, float turnSpeed)
	{
		transform.position += (velocity * deltaTime);
		transform.rotation = targetRotation;
		return velocity;
	}

}
