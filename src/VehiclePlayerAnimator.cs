/*
 * Drives idle animation for characters seated in a vehicle. Animators register and deregister
 * themselves. OnNetInstantiate starts two coroutines: one samples the vehicle's speed four times a
 * second, and one occasionally fires a head-turn trigger on a random animator. Update eases Speed
 * toward the sampled value each frame and pushes it to every active animator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//This thing is for player character driving vehicles,
//to animate them doing it idly!
public class VehiclePlayerAnimator : HurtMonoBehavior
{
	public float Speed = 0;
	public float SpeedChaseAmount = 5;
	private float _targetSpeed;
	private Vector3 _lastPosition;

	private List<CharacterAnimationInputs> _animators;

	private Coroutine _headCoroutine;
	private Coroutine _speedCoroutine;

	private void Awake()
    {
		_animators = new List<CharacterAnimationInputs>();
		_lastPosition = transform.position;
    }

	private IEnumerator HeadTurn()
	{
		while (true)
		{
			// The wait grows with the number of passengers: three animators means 8 seconds
			// between attempts, and only about 30% of attempts fire.
			yield return new WaitForSeconds((2 + (_animators.Count * 2)));
			if(_animators.Count > 0)
            {
				CharacterAnimationInputs randAnim = _animators.Random();
				if(Random.value > 0.7f)
                {
					if(randAnim.isActiveAndEnabled)
                    {
						randAnim.SetTrigger("RandomHead");
                    }
                }
			}
		}
	}

	private IEnumerator UpdateSpeed()
    {
		WaitForSeconds waiter = new WaitForSeconds(0.25f);

		while(true)
        {
			// Distance moved in 0.25 s, times 4, gives units per second; moving 2 units sets a
			// target of 8.
			_targetSpeed = (_lastPosition - transform.position).magnitude * 4f;
			_lastPosition = transform.position;

			yield return waiter;
		}
    }

	public override void OnNetInstantiate()
    {
		// Resetting here makes the first sample measure from the current spot. Stopping the
		// running coroutines keeps a repeat call from starting second copies.
		_lastPosition = transform.position;

		if(_headCoroutine != null)
        {
			StopCoroutine(_headCoroutine);
        }
		if(_speedCoroutine != null)
        {
			StopCoroutine(_speedCoroutine);
        }

		_headCoroutine = StartCoroutine(HeadTurn());
		_speedCoroutine = StartCoroutine(UpdateSpeed());
	}

	public void RegisterAnimator(CharacterAnimationInputs animator)
    {
		// A duplicate is logged but still added, so it takes two deregistrations to remove it
		// fully.
		if(_animators.Contains(animator))
        {
			Debug.LogError("VehiclePlayerAnimator already had this animator!", animator);
        }

		_animators.Add(animator);
    }

	public void DeregisterAnimator(CharacterAnimationInputs animator)
    {
		if(!_animators.Remove(animator))
        {
			Debug.LogError("VehiclePlayerAnimator failed to remove this animator!", animator);
        }
    }

	private void Update()
    {
		// Each frame closes a fraction Time.deltaTime * SpeedChaseAmount of the gap. At 60 fps
		// with the default 5, that is about 8% per frame.
		Speed = Mathf.Lerp(Speed, _targetSpeed, Time.deltaTime * SpeedChaseAmount);
		for(int i = 0; i < _animators.Count; i++)
        {
			CharacterAnimationInputs anim = _animators[i];
            if (anim.isActiveAndEnabled)
            {
				anim.SetFloat("VehicleSpeed", Speed);
			}
        }

	}
}
