using UnityEngine;

[System.Serializable]
public struct AttachmentPoint
{
	public Vector3 Position;
	/// <summary>
	/// default(Quaternion) is all zeros, not identity, so an unset rotation is invalid.
	/// </summary>
	public Quaternion Rotation;
	public EStructureAttachmentPointType Type;
	//If this is a resource port
	public bool IsResourcePort;
	public ResourcePortData ResourcePortData;
};
