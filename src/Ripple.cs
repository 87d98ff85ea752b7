/*
 * A client-only projector ripple slides from Origin along Direction, snaps back after
 * DistanceToTravel, and takes its size and opacity from curves. One coroutine started in Start
 * does all updates, fading the ripple with distance to the focused player cached in Awake and
 * polling every 1 or 10 seconds once it is past FadeEndDistance.
 */
using UnityEngine;
using System.Collections;

public class Ripple : MonoBehaviour {
	public Vector3 Offset = new Vector3(0f,5f,0f);
	
	[HideInInspector]
	public Vector3 Origin;
	[HideInInspector]
	public Vector3 Direction;
	
	public float DistanceToTravel;
	public float Speed;
	
	public AnimationCurve OpacityCurve = new AnimationCurve(new Keyframe[] {
		new Keyframe(0f,0f),
		new Keyframe(0.5f,1f),
		new Keyframe(1f,0f),
	});
	
	public AnimationCurve SizeCurve = new AnimationCurve(new Keyframe[] {
		new Keyframe(0f,1f),
		new Keyframe(1f,0.5f),
	});
	
	private Material thisMat;
	public float TimeSpread = 2f;
	
	private Projector _projector;
	private Transform _transform;
	private Transform _player;
	
	public float FadeStartDistance = 40f;
	public float FadeEndDistance = 50f;
	
	WaitForEndOfFrame fastRefresh = new WaitForEndOfFrame();
	WaitForSeconds midRefresh = new WaitForSeconds(1f);
	WaitForSeconds slowRefresh = new WaitForSeconds(10f);
	
	void Awake() {
		if(!uLink.Network.isClient)
			return;
		if(!_projector) {
			_projector = GetComponent<Projector>();
		}
		_transform = transform;
		// Each ripple gets its own material copy, so setting its colour leaves others sharing the
		// original untouched.
		thisMat = new Material(_projector.material);
		_projector.material = thisMat;
		_player = Singleton<GameManager>.Instance.FocusedPlayer.transform;
	}
	
	public float Opacity {
		get {
			return _projector.material.GetColor("_Color").grayscale;
		}
		set {
			
			if(!_projector) {
				_projector = GetComponent<Projector>();
			}
			
			// The colour is grey with r=g=b=value, so the getter's grayscale returns the same
			// value; zero also disables the projector.
			_projector.material.SetColor("_Color", new Color(value, value, value, 1f));
			_projector.enabled = !Mathf.Approximately(value, 0f);
		}
	}
	
	// Use this for initialization
	void Start () {
		if(!uLink.Network.isClient)
			return;
		StartCoroutine(UpdateRipple());
	}
	
	IEnumerator UpdateRipple() {
		if(!uLink.Network.isClient)
			yield break;
		// A random start delay of up to TimeSpread seconds staggers ripples.
		yield return new WaitForSeconds(UnityEngine.Random.value*TimeSpread);
		transform.position = Origin;
		transform.LookAt(transform.position+Direction);
		transform.eulerAngles = new Vector3(90f,transform.eulerAngles.y,90f);
		
		while(true) {
			
			float distToPlayer = Vector3.SqrMagnitude(_transform.position-_player.transform.position);
			if(distToPlayer > FadeEndDistance*FadeEndDistance) {
				if(_projector.enabled) {
					Opacity = 0f;
				}
				// Squared distance times 2 means beyond about 1.41 × FadeEndDistance (70.7 for
				// 50), it rechecks every 10 seconds.
				if(distToPlayer > FadeEndDistance*FadeEndDistance*2f) {
					yield return slowRefresh;
				} else {
					yield return midRefresh;
				}
				continue;
			}
			
			// increment distance travelled
			float dist = Vector3.SqrMagnitude(_transform.position-new Vector3(Origin.x,transform.position.y,Origin.z));
			// dist is the squared horizontal distance from Origin, so t is squared too: halfway
			// along gives t = 0.25.
			float t = dist/(DistanceToTravel*DistanceToTravel);
			
			_transform.position += Time.deltaTime*Speed*Direction;
			_projector.orthographicSize = SizeCurve.Evaluate(t);
			
			// if we've travelled too far, reset
			if(dist > DistanceToTravel*DistanceToTravel) {
				_transform.position = Origin;
			}
			
			Opacity = OpacityCurve.Evaluate(t);
			if(distToPlayer > FadeStartDistance*FadeStartDistance) {
				// Fades linearly in squared distance: with 40 and 50, a squared distance of 2050
				// halves the opacity.
				Opacity *= 1f - (distToPlayer-FadeStartDistance*FadeStartDistance)/(FadeEndDistance*FadeEndDistance-FadeStartDistance*FadeStartDistance);
			}
			yield return fastRefresh;
		}
	}
}
