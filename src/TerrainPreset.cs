/*
 * Picks a surface material from four splat weights: the strongest channel gives an index, and
 * Preset decides which material that index means.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TerrainPreset : MonoBehaviour {
	public TerrainPresetType Preset;
	
	public EMaterialType GetMaterialType( Vector4 ret ) {
		
		float strongest = float.MinValue;
		int index = 0;
		for(int i = 0; i < 4; ++i) {
			// Strict > keeps the lowest index on ties, e.g. (0.4, 0.4, 0.2, 0) picks 0.
			if( ret[i] > strongest ) {
				index = i;
				strongest = ret[i];
			}
		}
		
		switch(Preset) {
		case TerrainPresetType.Desert:
			switch(index) {
			case 0: return EMaterialType.Dirt;
			case 1: return EMaterialType.Sand;
			case 2: return EMaterialType.Dirt;
			case 3: return EMaterialType.Stone;
			}
			break;
		case TerrainPresetType.Forest:
			switch(index) {
			case 0: return EMaterialType.Stone;
			case 1: return EMaterialType.Dirt;
			case 2: return EMaterialType.Dirt;
			case 3: return EMaterialType.Snow;
			}
			break;
		case TerrainPresetType.Mountain:
			switch(index) {
			case 0: return EMaterialType.Stone;
			case 1: return EMaterialType.Dirt;
			case 2: return EMaterialType.Dirt;
			case 3: return EMaterialType.Snow;
			}
			break;
		}
		// Presets without a case here fall back to Dirt.
		return EMaterialType.Dirt;
	}
	
}
