/*
 * Applies the player's graphics options to the terrain on this object. Awake records the static
 * Instance, subscribes to option changes outside headless builds, looks up the tree shaders and
 * sets the cross-fade length. Start then fires the options event once with the current options, so
 * settings apply at launch. Each change sets heightmap error, billboard distance, detail density
 * and tree shaders, and OnDestroy unsubscribes.
 */
using UnityEngine;

public class TerrainSettingsManager : SlowUpdater 
{
	//Medium shader constants
	#region MEDIUM
	const string MediumLeavesShader = "Nature/CustomLeavesLow";
	/// <summary>
	/// Bark uses the same shader in both tiers, so only the leaves differ.
	/// </summary>
	const string MediumBarkShader = "Hidden/Nature/Tree Creator Bark Optimized";
	#endregion
	
	#region GOOD
	const string GoodBarkShader = "Hidden/Nature/Tree Creator Bark Optimized";
	const string GoodLeavesShader = "Hidden/Nature/Tree Creator Leaves Optimized";
	#endregion
	
	private Terrain _terrain;
	private Shader _mediumLeavesShader;
	private Shader _mediumBarkShader;
	private Shader _goodBarkShader;
	private Shader _goodLeavesShader;
	
	
	
	/// <summary>
	/// Set in each Awake, so the latest instance wins.
	/// </summary>
	public static TerrainSettingsManager Instance;
	
	public Terrain Terrain
	{
		get
		{
			return _terrain;
		}
		
	}
	void Awake() 
	{
		
		Instance = this;
		_terrain = GetComponent<Terrain>();
		
		if (!Singleton<GameManager>.Instance.HeadlessBuild)
		{
			Singleton<OptionsManager>.Instance.OnInvalidated.AddListener(OnOptionsInvalidated);
		}
		_mediumBarkShader = Shader.Find(MediumBarkShader);
		_mediumLeavesShader = Shader.Find(MediumLeavesShader);
		_goodBarkShader = Shader.Find(GoodBarkShader);
		_goodLeavesShader = Shader.Find(GoodLeavesShader);
		if (_mediumBarkShader == null)
		{
			Debug.LogError("_mediumBarkShader was null!");
		}
		if (_mediumLeavesShader == null)
		{
			Debug.LogError("_mediumLeavesShader was null!");
		}
		if (_goodBarkShader == null)
		{
			Debug.LogError("_goodBarkShader was null!");
		}
		if (_goodLeavesShader == null)
		{
			Debug.LogError("_goodLeavesShader was null!");
		}
		_terrain.treeCrossFadeLength = 15f;
		
	}

	public override void Start() {
		base.Start();
		
		if (!Singleton<GameManager>.Instance.HeadlessBuild)
		{
			// Every listener on the event runs, not only this one.
			Singleton<OptionsManager>.Instance.OnInvalidated.Invoke(Singleton<OptionsManager>.Instance.CurrentOptions);
		}
		
	}
	
	private void OnOptionsInvalidated(OptionsConfiguration newOptions)
	{
		switch (newOptions.Graphics.TerrainQuality)
		{
		// A lower pixel error draws the heightmap more finely; values outside 0–2 keep the current
		// error.
		case 0:
			_terrain.heightmapPixelError = 20f;
			break;
		case 1:
			_terrain.heightmapPixelError = 10f;
			break;
		case 2:
			_terrain.heightmapPixelError = 5f;
			break;
		}
		
        _terrain.treeBillboardDistance = newOptions.Graphics.TreeBillboardDistance;
        // Clamped to 0.02–1, so a density of 0 still shows 2% of details.
        _terrain.detailObjectDensity = Mathf.Clamp(newOptions.Graphics.TerrainDetailDensity, 0.02f, 1f);
		// Shader changes go to shared material assets, which the editor would save into the
		// project, so they only run in players.
		if (!Application.isEditor) {
			for (int i = 0; i < _terrain.terrainData.treePrototypes.Length; i++)
			{
				TreePrototype treePrototype = _terrain.terrainData.treePrototypes[i];
				MeshRenderer renderer = treePrototype.prefab.GetComponent<MeshRenderer>();
				// One material is treated as leaves; two as bark then leaves. Quality other than 0
				// or 1 leaves shaders unchanged.
				if (renderer.sharedMaterials.Length == 1)
				{
					if (newOptions.Graphics.TreeShaderQuality == 0)
					{
						renderer.sharedMaterials[0].shader = _goodLeavesShader;
					}
					else if (newOptions.Graphics.TreeShaderQuality == 1)
					{
						renderer.sharedMaterials[0].shader = _mediumLeavesShader;
					}
				}
				else if (renderer.sharedMaterials.Length == 2)
				{
					if (newOptions.Graphics.TreeShaderQuality == 0)
					{
						renderer.sharedMaterials[0].shader = _goodBarkShader;
						renderer.sharedMaterials[1].shader = _goodLeavesShader;
					}
					else if (newOptions.Graphics.TreeShaderQuality == 1)
					{
						renderer.sharedMaterials[0].shader = _mediumBarkShader;
						renderer.sharedMaterials[1].shader = _mediumLeavesShader;
					}
				}
			}
		}
        // Refresh so the terrain picks up the changed prototypes and settings.
        _terrain.terrainData.RefreshPrototypes();
        _terrain.Flush();
	}

	public override void OnDestroy ()
	{
		base.OnDestroy ();
		// OptionsManager may already be gone at teardown.
		if (Singleton<OptionsManager>.HasInstance() && !Singleton<GameManager>.Instance.HeadlessBuild)
		{
			Singleton<OptionsManager>.Instance.OnInvalidated.RemoveListener(OnOptionsInvalidated);
		}
	}

	public static Collider[] GetCollidersAt(Bounds b, LayerMask m)
    {
   	    // The sphere encloses the box, its radius the half-diagonal (1.73 for extents 1,1,1), so
   	    // colliders beyond the box's faces can match.
   	    return Physics.OverlapSphere(b.center, b.extents.magnitude, m);
    }
}
