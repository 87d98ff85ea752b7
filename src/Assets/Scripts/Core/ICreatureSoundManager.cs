/*
 * Creature audio: footstep, attack and alert sounds, plus its AudioSource.
 */
using UnityEngine;

namespace Assets.Scripts.Core
{
	public interface ICreatureSoundManager
	{
		void PlayFootstep();
		void PlayAttack();
		void PlayAlert();
		AudioSource GetAudioSource();
	}
}
