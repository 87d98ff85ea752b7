/*
 * Pairs an ambient effect with the level it should be set to.
 */
using UnityEngine;

public class SetAmbientEffectLevelData  {
	public float Level;
	public EAmbientEffect Effect;

	public SetAmbientEffectLevelData(EAmbientEffect effect, float level){
		Effect = effect;
		Level = level;
	}
}
