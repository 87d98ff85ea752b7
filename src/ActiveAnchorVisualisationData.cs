/*
 * Groups a transform, structure, cell index, position and attachment point for one anchor.
 */
using System;
using UnityEngine;

public struct ActiveAnchorVisualisationData
{
	public Transform Transform;
	public IStructureManager Structure;
	public Int64 Cell;
	public Vector3 Position;
	public AttachmentPoint AttachmentPoint;
};
