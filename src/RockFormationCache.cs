  /*
   * Plain data holder for a terrain height and a previous position.
   */
  using UnityEngine;

public class RockFormationCache : HurtMonoBehavior {
	public float TerrainHeight;

	public Vector3 OldPosition;
}
