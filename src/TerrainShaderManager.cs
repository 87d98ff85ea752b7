/*
 * Each frame outside headless builds, publishes this terrain's tree billboard distance as a global
 * shader float.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TerrainShaderManager : Singleton<TerrainShaderManager>
{
	private Terrain _terrain;
	private Light _directionalLight;

	public int SerializeMe = 1;
	
	void Update() {
		if (Singleton<GameManager>.HasInstance() && Singleton<GameManager>.Instance.HeadlessBuild) {
			return;
		}
		if(!_terrain) {
			_terrain = GetComponent<Terrain>();
			// Until a Terrain is found, 100 is published and the frame ends.
			Shader.SetGlobalFloat( "_ShigiTerrainBillboardDistance", 100f);
			return;
		}
		Shader.SetGlobalFloat( "_ShigiTerrainBillboardDistance", _terrain.treeBillboardDistance);
	}
}
