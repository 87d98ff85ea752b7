using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ConstructionManager : Singleton<ConstructionManager> {
#region Constants
	public const int GRID_SLICES = 4;
	public const float GRID_SIZE = 0.25f;
	public const long GRID_MAX = 400000L;
	public const long UNSIGNED_GRID_MAX = 800000L;
	public const long UNSIGNED_GRID_MAX_SQUARED = 640000000000L;

	public const int ROTATION_INTERVAL = 90;
	public const sbyte ROTATION_AXIS_STEPS = 4;
	public const sbyte ROTATION_AXIS_STEPS_SQUARED = 16;

	public const float OWNERSHIP_GRID_SIZE = 40f;
	public const int OWNERSHIP_GRID_MAX = 2500;
	public const int OWNERSHIP_UNSIGNED_GRID_MAX = 5000;
	public const int OWNERSHIP_UNSIGNED_GRID_MAX_SQUARED = 25000000;

	public const int NEAR_STRUCTURE_COUNT = 10;
#endregion

	public Dictionary<EStructureAttachmentPointType, Dictionary<long, StructureAttachmentPoint>> AttachmentPoints;
	public Dictionary<int, OwnershipStake> OwnershipCells;
	public Dictionary<GameObject, GameObject> _structureWorkingInstances;
	private readonly Dictionary<int, StructureManager> _structureCells;

	public bool GlobalBatchMode = false;

	public Collider MagicalAnchorRaycastCollider;
	public Transform MagicalAnchorRaycastColliderTransform;
	
	public OwnershipCellVisuasiation OwnershipCellVisualisation;
	public GameObject AnchorPointVisualisationPrefab;
	
	public ConstructionManager() {
		AttachmentPoints = new Dictionary<EStructureAttachmentPointType, Dictionary<long, StructureAttachmentPoint>>(new EStructureAttachmentPointTypeComparer());
		OwnershipCells = new Dictionary<int, OwnershipStake>();
		_structureWorkingInstances = new Dictionary<GameObject, GameObject>();
		_structureCells = new Dictionary<int, StructureManager>();

		// Every enum value gets a map here, so AttachmentPoints[type] never throws. ClearData
		// empties these maps but keeps the keys.
		foreach (EStructureAttachmentPointType v in Enum.GetValues(typeof(EStructureAttachmentPointType))) {
			AttachmentPoints[v] = new Dictionary<long, StructureAttachmentPoint>();
		}
	}

	public void Start() {
		MagicalAnchorRaycastColliderTransform = MagicalAnchorRaycastCollider.transform;
	}

	/// <summary>
	/// Floors to 40 m cells, offsets by 2500 and packs as x + z * 5000. This covers the same
	/// ±100000 m as the structure grid. Example: (50, 0, -10) gives 2501 + 2499 * 5000 = 12497501.
	/// The largest value, 25000000, fits in an int.
	/// </summary>
	public static int GetOwnershipCell(Vector3 position) {
		return Mathf.FloorToInt(position.x / OWNERSHIP_GRID_SIZE) + OWNERSHIP_GRID_MAX
			+ (Mathf.FloorToInt(position.z / OWNERSHIP_GRID_SIZE) + OWNERSHIP_GRID_MAX) * OWNERSHIP_UNSIGNED_GRID_MAX;
	}

	/// <summary>
	/// Adding 1 + 5000 steps one cell in both x and z, so the min corner of that cell is this
	/// cell's max corner. Example: cell 12497501 has min (40, -40) and max (80, 0). Vector2.y holds
	/// world z.
	/// </summary>
	public static Vector2 GetOwnershipCellMax(int cell) {
		return GetOwnershipCellMin(cell + 1 + OWNERSHIP_UNSIGNED_GRID_MAX);
	}

	public static Vector2 GetOwnershipCellMin(int cell) {
		return (new Vector2(cell % OWNERSHIP_UNSIGNED_GRID_MAX, cell / OWNERSHIP_UNSIGNED_GRID_MAX % OWNERSHIP_UNSIGNED_GRID_MAX)
					 - new Vector2(OWNERSHIP_GRID_MAX, OWNERSHIP_GRID_MAX)
				) * OWNERSHIP_GRID_SIZE;
	}

	/// <summary>
	/// Packs quarter-metre steps per axis, each offset by GRID_MAX, into base UNSIGNED_GRID_MAX
	/// digits (x, then y, then z). Example: (1, 0, 0.5) gives x digit 400004, y digit 400000 and z
	/// digit 400002. The largest key, about 5.1e17, fits in a long.
	/// </summary>
	public static long GetCell(Vector3 position) {
		return Mathf.RoundToInt(position.x * GRID_SLICES) + GRID_MAX
			+ (Mathf.RoundToInt(position.y * GRID_SLICES) + GRID_MAX) * UNSIGNED_GRID_MAX
			+ (Mathf.RoundToInt(position.z * GRID_SLICES) + GRID_MAX) * UNSIGNED_GRID_MAX_SQUARED;
	}

	/// <summary>
	/// Components are rounded as step counts and not multiplied by GRID_SLICES.
	/// </summary>
	public static long GetCellOffsetRaw(Vector3 position) {
		return Mathf.RoundToInt(position.x) + GRID_MAX
			+ (Mathf.RoundToInt(position.y) + GRID_MAX) * UNSIGNED_GRID_MAX
			+ (Mathf.RoundToInt(position.z) + GRID_MAX) * UNSIGNED_GRID_MAX_SQUARED;
	}

	public static StructureCell GetStructureCell(Vector3 position)
	{
		return new StructureCell(Mathf.RoundToInt(position.x * GRID_SLICES), Mathf.RoundToInt(position.y * GRID_SLICES), Mathf.RoundToInt(position.z * GRID_SLICES));
	}

	public static long GetCell(StructureCell position)
	{
		return position.x + GRID_MAX
			+ (position.y + GRID_MAX) * UNSIGNED_GRID_MAX
			+ (position.z + GRID_MAX) * UNSIGNED_GRID_MAX_SQUARED;
	}

	/// <summary>
	/// Rounds to whole metres before scaling to steps, so seed keys share GetCell's key space but
	/// only land on metre-aligned cells. Example: x = 1.4 gives step 4, the same as x = 1.0.
	/// </summary>
	public static long GetSeedCell(Vector3 position) {
		return Mathf.RoundToInt(position.x) * GRID_SLICES + GRID_MAX
			+ (Mathf.RoundToInt(position.y) * GRID_SLICES + GRID_MAX) * UNSIGNED_GRID_MAX
			+ (Mathf.RoundToInt(position.z) * GRID_SLICES + GRID_MAX) * UNSIGNED_GRID_MAX_SQUARED;
	}

	/// <summary>
	/// Returns a key with steps of 90 degrees per axis stored as 0-3 respectively 
	/// to store the rotation in 8 bits.
	/// 4^3 = 64 snap rotations total
	/// </summary>
	/// <param name="rotation">Unrounded rotation reference.</param>
	public static sbyte GetRotationKey(Quaternion rotation) {
		// Packs x + 4y + 16z quarter turns, so keys stay within 0..63 and fit an sbyte.
		// GetQuaternionFromKey must decode in the same order. Example: (0, 90, 180) gives 0 + 4 +
		// 32 = 36.
		Vector3 rotationEuler = rotation.eulerAngles;
		return (sbyte)((Mathf.RoundToInt( Mathfx.Clamp360(rotationEuler.x) / ROTATION_INTERVAL) % ROTATION_AXIS_STEPS)
				+ (Mathf.RoundToInt(Mathfx.Clamp360(rotationEuler.y) / ROTATION_INTERVAL) % ROTATION_AXIS_STEPS) * ROTATION_AXIS_STEPS
				+ (Mathf.RoundToInt(Mathfx.Clamp360(rotationEuler.z) / ROTATION_INTERVAL) % ROTATION_AXIS_STEPS) * ROTATION_AXIS_STEPS_SQUARED);
	}

	/// <summary>
	/// Inverse of GetCell. Keys are never negative, so % yields each digit. Each digit is below
	/// 2^24, so it converts to float exactly before the offset is removed. Example: x digit 400004
	/// becomes (400004 - 400000) / 4 = 1.
	/// </summary>
	public static Vector3 GetVectorFromCell(long key) {
		return (new Vector3(key % UNSIGNED_GRID_MAX, key / UNSIGNED_GRID_MAX % UNSIGNED_GRID_MAX, key / UNSIGNED_GRID_MAX_SQUARED % UNSIGNED_GRID_MAX)
					 - new Vector3(GRID_MAX, GRID_MAX, GRID_MAX)) / (float)GRID_SLICES;
	}

	public static Vector3 GetVectorFromCell(StructureCell cell)
	{
		return GetVectorFromCell(GetCell(cell));
	}

	public static Quaternion GetQuaternionFromKey(sbyte key) {
		return Quaternion.Euler(
			(key % ROTATION_AXIS_STEPS) * ROTATION_INTERVAL,
			(key / ROTATION_AXIS_STEPS % ROTATION_AXIS_STEPS) * ROTATION_INTERVAL,
			(key / ROTATION_AXIS_STEPS_SQUARED % ROTATION_AXIS_STEPS) * ROTATION_INTERVAL
		);
	}

	public void VisualizeOwnershipCell(int cell, float height) {
		OwnershipCellVisualisation.SetCell(cell, height);
	}

	public void DisableOwnershipCellVisualisation() {
		if(OwnershipCellVisualisation != null)
			OwnershipCellVisualisation.Disable();
	}

	/// <summary>
	/// Angles near 360 round to 360, which Quaternion.Euler treats as 0.
	/// </summary>
	public static Quaternion QuantizeRotation(Quaternion rotation) {
		Vector3 rotationEuler = rotation.eulerAngles;
		rotationEuler.x = Mathf.Round(rotationEuler.x / ROTATION_INTERVAL) * ROTATION_INTERVAL;
		rotationEuler.y = Mathf.Round(rotationEuler.y / ROTATION_INTERVAL) * ROTATION_INTERVAL;
		rotationEuler.z = Mathf.Round(rotationEuler.z / ROTATION_INTERVAL) * ROTATION_INTERVAL;
		rotation.eulerAngles = rotationEuler;

		return rotation;
	}

	/// <summary>
	/// Quantize the passed position to GLOBAL grid
	/// </summary>
	/// <param name="position">Unrounded center position.</param>
	public static Vector3 QuantizePosition(Vector3 position) {
		return new Vector3(QuantiseFloat(position.x), QuantiseFloat(position.y), QuantiseFloat(position.z));
	}
	/// <summary>
	/// Quantize the passed position to GLOBAL grid
	/// </summary>
	public static Vector3 QuantizeSeedPosition(Vector3 position)
	{
		// x and z snap to whole metres, while y keeps quarter-metre steps.
		return new Vector3(QuantiseFloatByMeter(position.x), QuantiseFloat(position.y), QuantiseFloatByMeter(position.z));
	}

	/// <summary>
	/// Mathf.RoundToInt rounds halfway values to even. Example: 1.13 becomes 1.25, while 0.125
	/// becomes 0.
	/// </summary>
	public static float QuantiseFloat(float value)
	{
		return Mathf.RoundToInt(value * GRID_SLICES) / (float)GRID_SLICES;
	}

	public static float QuantiseFloatByMeter(float value)
	{
		return Mathf.RoundToInt(value);
	}

	/// <summary>
	/// Structure builds must point to own cells, wheter above a target structure (which uses a top-mount point) or near a structure (side-mount point).
	/// No two structure of the same mount types can share the same attachment point.
	/// 
	/// A side-mount might also be a pillar attachment point placed at ground level (parent cell y must be 0)
	/// 
	/// Any stucture above or near can be used as a mount source, so long the two structures in question are not of the same mount type.
	/// Structure with the same mount type can be side-by-side. For example: You can place a foundation next to another, but not a pillar under it, since the top-mount point is occupied.
	/// 
	/// Likewise: Mount points prevent structures from being built too close, for example, there cannot be two pillars directly next to each other, nor floors diagonal for each other.
	/// </summary>
	public void RegisterAttachmentPoint(long cell, EStructureAttachmentPointType type, IStructureManager manager, sbyte rotationKey) {
		// The first registration of a cell wins. Duplicates leave both this map and
		// AttachmentProximityManager unchanged, which keeps the two in step.
		Dictionary<long, StructureAttachmentPoint> list = AttachmentPoints[type];
		if (list.ContainsKey(cell))
			return;

		StructureAttachmentPoint structurePoint = new StructureAttachmentPoint() {
			Structure = manager,
			RotationKey = rotationKey
		};
		list[cell] = structurePoint;

		Singleton<AttachmentProximityManager>.Instance.RegisterAttachmentPoint(cell, type, structurePoint);
	}

	public void UnRegisterAttachmentPoint(long cell, EStructureAttachmentPointType type) {
		Dictionary<long, StructureAttachmentPoint> list = AttachmentPoints[type];
		// The proximity manager is told only when the point existed here.
		if (!list.ContainsKey(cell))
			return;
		
		list.Remove(cell);
		
		Singleton<AttachmentProximityManager>.Instance.UnRegisterAttachmentPoint(cell, type);
	}
	#region Attachments
	public static void GetAttachedTransform(Vector3 attachmentPosition, Quaternion attachmentRotation, Vector3 localAttachmentPosition, Quaternion localAttachmentRotation, out Vector3 rootPosition, out Quaternion rootRotation)
	{
		// Chosen so that rootRotation * localAttachmentRotation equals attachmentRotation.
		rootRotation = attachmentRotation * Quaternion.Inverse(localAttachmentRotation);
		rootPosition = attachmentPosition - (rootRotation * localAttachmentPosition);
	}
	#endregion
	#region Ownership Cells
	public OwnershipStake GetOwnerStake(Vector3 position) {
		OwnershipStake stake;
		// Returns null when no stake owns the cell.
		OwnershipCells.TryGetValue(GetOwnershipCell(position), out stake);
		return stake;
	}
	#endregion
	#region Building
	public void ClearData() {
		foreach(KeyValuePair<EStructureAttachmentPointType, Dictionary<long, StructureAttachmentPoint>> d in AttachmentPoints) {
			d.Value.Clear();
		}
		OwnershipCells.Clear();
		_structureWorkingInstances.Clear();
		_structureCells.Clear();
	}

	/// <summary>
	/// The working instance of a the structure prefab, so we don't instantiate a new one just to check for colliders every time. Hopefully speeds things up a bit.
	/// Optional, thought, since the going over the same object consistently might have it's own issues? idk.
	/// gets created if non-existing.
	/// </summary>
	public GameObject GetWorkingInstance(GameObject prefab) {
		GameObject instance;
		// One instance per prefab, created at the origin and shared by every caller.
		if (!_structureWorkingInstances.TryGetValue(prefab, out instance)) {
			instance = (GameObject)Instantiate(prefab.gameObject, Vector3.zero, Quaternion.identity);
			_structureWorkingInstances.Add(prefab, instance);
		}
		return instance;
	}

	/// <summary>
	/// Return the closest structure cell, for regular non-seed structures. This is used for locating position in attachment cells, but also to 
	/// limit the amoount of structure objects that must be managed in the scene, currently 40.
	/// 
	/// Each object manages it's own mesh too, so the smaller cluster structures are, the smaller the mesh instances should be.
	/// </summary>
	public StructureManager GetStructureCellManager(Vector3 position) {
		StructureManager manager;

		// Up to 40 unit-cells
		int ownershipCell = GetOwnershipCell(position);
		
		// One manager per 40 m ownership cell. The == null test also catches a destroyed manager,
		// which is then replaced, first by a manager already standing in the cell (one read from the
		// save). A new manager spawns at the requesting position, not at the cell corner.
		if (!_structureCells.TryGetValue(ownershipCell, out manager) || manager == null) {
			manager = RefTrackedBehavior<StructureManager>.GetAll().FirstOrDefault(x => GetOwnershipCell(x.transform.position) == ownershipCell);
			if (manager == null)
				manager = NetworkManager.Instance.NetInstantiate("StructureManager", position, Quaternion.identity, GameManager.GetSceneTime()).GetComponent<StructureManager>();
			_structureCells[ownershipCell] = manager;
		}
		return manager;
	}
	#endregion
	public IEnumerator InitClientStructures(PlayerIdentity identity)
	{
		// ToList snapshots the set, so structures added during the yields are not iterated.
		List<StructureManager> structures = RefTrackedBehavior<StructureManager>.GetAll().ToList();
		for (int i = 0; i < structures.Count; i++)
		{
			// The player can drop during any yield, so the connection is rechecked before each
			// send.
			if (!identity.IsConnected || !identity.ConnectedNetworkPlayer.HasValue)
			{
				Debug.Log("Client disconnected, aborting");
				yield break;
			}
			structures[i].InitializeClient(identity.ConnectedNetworkPlayer.Value);
			// Two frames per structure spread the sends out.
			yield return null;
			yield return null;
		}
		// This loop exits on its first pass, so it acts as a single check.
		while (!identity.IsConnected || !identity.ConnectedNetworkPlayer.HasValue)
		{
			Debug.Log("Client disconnected, aborting");
			yield break;
		}
		// Sent last, so the client builds meshes only after every structure has been initialised
		// for it.
		RPC("BuildStructures", identity.ConnectedNetworkPlayer.Value, new object[0]);
	}

	[RPC]
	public void BuildStructures() {
		
		// Only clients build meshes.
		if (uLink.Network.isServer)
			return;

		StartCoroutine(BuildStructureMeshes());
	}

	public IEnumerator BuildStructureMeshes() {
		GameManager.Instance.LoadingText = "Structure data loaded.";
		GameManager.Instance.LoadingProgress = 0.8f;

		Debug.Log(GameManager.Instance.LoadingText);
		Debug.Log("Combining Structure Prefabs ");
		yield return SlowUpdateConst.Wait1s;

		List<StructureManager> structures = RefTrackedBehavior<StructureManager>.GetAll();
		for (int i = 0; i < structures.Count; i++) {
			structures[i].ProcessCommandBuffer();
			Debug.Log(".");
			yield return null;
		}
		Debug.Log(" Completed");
		// Sent only after every command buffer has been processed. The server then sets IsLoaded.
		RPC("StructureBuildCompleted", uLink.RPCMode.Server, new object[0]);
		
		GameManager.Instance.LoadingText = "Requesting Spawn";
		GameManager.Instance.LoadingProgress = 0.9f;
		Debug.Log(GameManager.Instance.LoadingText);
	}

	[RPC]
	public void StructureBuildCompleted(uLink.NetworkMessageInfo info)
	{
		Debug.Log("Player requesting spawn.");
		PlayerIdentity identity = GameManager.Instance.GetIdentity(info.sender);
		// An unknown sender is disconnected rather than marked loaded.
		if (identity == null)
		{
			Debug.LogError("StructureBuildCompleted failed, no identity");
			StartCoroutine(GameManager.Instance.DisconnectPlayerSync(info.sender, "StructureBuildCompleted failed, no identity"));
			return;
		}
		identity.IsLoaded = true;
	}
}
