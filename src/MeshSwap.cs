/*
 * On entering the animator state, shows one of exactly two child skinned meshes according to
 * EntryTransition and hides the other; any other count does nothing.
 */
using UnityEngine;

public class MeshSwap : StateMachineBehaviour {
	public bool EntryTransition = false;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		SkinnedMeshRenderer[] renderers = animator.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		if (renderers.Length != 2)
		{
			return;
		}
		renderers[0].gameObject.SetActive(this.EntryTransition);
		renderers[1].gameObject.SetActive(!this.EntryTransition);
	}
}
