/*
 * Kinds of pooled objects: creature and player ragdolls, anchor point visualisations, a pipe
 * effect object and an audio source; implicit values mean an inserted member renumbers those after
 * it.
 */
namespace Assets.Scripts.Core
{
	public enum EPooledObjectType
	{
		PlayerRagdoll,
		ShigiRagdoll,
		AnchorpointVisualisation,
		PooledAudioSource,
		AnchorpointVisualisationPipe,
		ExposedPipeEffectObject,
		BorRagdoll,
		TokarRagdoll,
		ShigiForrestRagdoll,
		YetiRagdoll,
		TokarBlueRagdoll,
		TokarParrotRagdoll,
		YetiForestRagdoll,
		ShigiWolfRagdoll,
		ShigiArcticRagdoll,
		BorRadRagdoll,
		TokarAlbinoRagdoll
	}
}
