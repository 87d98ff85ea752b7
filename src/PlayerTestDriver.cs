/*
 * Test harness that feeds slowly varying noise to a high and a low LOD animator, jitters the
 * object around its start, and swaps between the two LOD setups when AnimatorSwitch flips; true
 * means the low setup is active. Start records each item's parent and parks the hidden set under
 * NaughtyCorner. On a change of AnimatorSwitch, Update starts timedControllerSwap, which restores
 * the incoming set, waits swapTimeBuffer seconds, then parks and hides the outgoing one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerTestDriver : MonoBehaviour {

	public GameObject NaughtyCorner;
	public Transform[] OriginalParents;
	public Transform[] OriginalParentsLow;
	public GameObject HighLodBase;
	public GameObject LowLodBase;

	public GameObject[] HighLodItems;
	public GameObject[] LowLodItems;

	public Animator HighAnimator;
	public Animator LowAnimator;
	private Transform _trannie;

	public bool AnimatorSwitch;
	public bool LayersOn = true;
	public bool LodToggle;
	public float LayerWeight = 1;
	private float _layerWeightStore = 1;
	private int _layerCount;

	private bool _fieldsFilled = false;

	public float XRandom;
	public float ZRandom;
	public float CrouchRandom;
	public float PositionRandom;
	public float OrientRandom;

	private int _switchChoice;

	public bool IsGroundedRandom = true;

	private int _velocityX;
	private int _velocityZ;
	private int _crouchAmount;
	private int _grounded;

	private Vector3 _pos;

	public float swapTimeBuffer = 2f;

	private GameObject[] _targetLod;
	private bool _targetSwitch;

	private List<Transform[]> _targetParents = new List<Transform[]>(2);
	private List<GameObject[]> _targetLodItems = new List<GameObject[]>(2);

	private bool _lastAnimatorSwitch = true;

	#region LifeCycleFunctions

	// Use this for initialization
	void Start () {

		_trannie = GetComponent<Transform>();



		if(HighAnimator && LowAnimator && HighLodBase && LowLodBase){
			_fieldsFilled = true;
		}else{
			Debug.LogWarning("One of the animator slots is empty...");
		}

		//great animator controller switcheroo...
		_targetLodItems.Add(LowLodItems);
		// These entries only make indexes 0 and 1 exist; timedControllerSwap overwrites both lists
		// before reading them, so replacing the parent arrays further down leaves no stale entry
		// in use.
		_targetLodItems.Add(HighLodItems);

		_targetParents.Add (OriginalParentsLow);
		_targetParents.Add (OriginalParents);

		_targetLod = new GameObject[2];
		_targetLod[0] = LowLodBase;

		_targetLod[1] = HighLodBase;

		_lastAnimatorSwitch = AnimatorSwitch;
		LowLodBase.SetActive(AnimatorSwitch);
		HighLodBase.SetActive(!AnimatorSwitch);

		// Parameter names are hashed once so Update can set them by int id.
		_velocityX=Animator.StringToHash("VelocityX");
		_velocityZ=Animator.StringToHash("VelocityZ");
		_crouchAmount=Animator.StringToHash("CrouchAmount");
		_grounded=Animator.StringToHash("Grounded");

		_pos = _trannie.position;

		// Inspector values for the parent arrays are discarded and rebuilt to match the item
		// arrays, then filled by the loops below.
		OriginalParents = new Transform[HighLodItems.Length];
		OriginalParentsLow = new Transform[LowLodItems.Length];
		LodToggle = false;

		for (int i = 0; i < HighLodItems.Length; i++) {
			HighLodItems [i].SetActive (!AnimatorSwitch);
			OriginalParents [i] = HighLodItems [i].transform.parent;
			if (AnimatorSwitch) {
				HighLodItems [i].transform.parent = NaughtyCorner.transform;
			}
		}

		for (int i = 0; i < LowLodItems.Length; i++) {
			LowLodItems [i].SetActive (AnimatorSwitch);
			OriginalParentsLow [i] = LowLodItems [i].transform.parent;
			// Hidden items are parked under NaughtyCorner only after their parent is recorded, so a
			// swap can put them back.
			if (!AnimatorSwitch) {
				LowLodItems [i].transform.parent = NaughtyCorner.transform;
			}
		}
	}

	private void animLayerWeight(Animator inAnimator){

		_layerCount = inAnimator.layerCount;
		if(LayersOn){
			_layerWeightStore = LayerWeight;
		}else{
			_layerWeightStore = 0;
		}
		Debug.Log ("Setting _layerWeightStore to " + _layerWeightStore);
		// layer 0 stays at 1, always
		for (int i = 1; i < _layerCount; i++) {
			inAnimator.SetLayerWeight(i, _layerWeightStore);
		}

	}

	private IEnumerator timedControllerSwap()
	{


		Debug.Log ("Start Swapping...");
		// Updated first so Update does not start another swap next frame; the _target fields are
		// shared, so a swap started during the wait rewrites what this one's remaining steps act
		// on.
		_lastAnimatorSwitch = AnimatorSwitch;
		Debug.Log (_targetLod.Length);

		if (AnimatorSwitch) {
			_targetLodItems[0] = LowLodItems;
			_targetLodItems[1] = HighLodItems;

			_targetParents[0] = OriginalParentsLow;
			_targetParents[1] = OriginalParents;

			_targetLod[0] = LowLodBase;
			_targetLod[1] = HighLodBase;

			// _targetSwitch ends up true in both branches, so index 0 always holds the set being
			// shown and index 1 the set being hidden.
			_targetSwitch = AnimatorSwitch;
		} else {
			_targetLodItems[0] = HighLodItems;
			_targetLodItems[1] = LowLodItems;

			_targetParents[0] = OriginalParents;
			_targetParents[1] = OriginalParentsLow;

			_targetLod[0] = HighLodBase;
			_targetLod[1] = LowLodBase;

			_targetSwitch = !AnimatorSwitch;
		}


		//set visibility of assosiate object to false
		//sinBin object
		//set vis of animator object to true

		sinBinTransforms (_targetLodItems [0], _targetParents [0], _targetSwitch);
		_targetLod [0].SetActive (_targetSwitch);

		// Both LOD bases are active during this wait; e.g. switching to true restores the low
		// items' parents and enables LowLodBase, then after 2 s parks the high items, shows low,
		// hides high and disables HighLodBase.
		yield return new WaitForSeconds (swapTimeBuffer);

		sinBinTransforms (_targetLodItems [1], _targetParents [1], !_targetSwitch);

		switchLodVis (_targetLodItems [0], _targetSwitch);
		switchLodVis (_targetLodItems [1], !_targetSwitch);


		_targetLod[1].SetActive (!_targetSwitch);

		Debug.Log ("End Swapping...");
	}

	#endregion

	/// <summary>
	/// Arrays are matched by index: true puts each item back under its recorded parent, false
	/// reparents it to NaughtyCorner.
	/// </summary>
	private void sinBinTransforms ( GameObject[] inLodArray, Transform[] inParentArray, bool inSwitch){
		for (int i = 0; i < inLodArray.Length; i++) {
			if (inSwitch) {
				inLodArray [i].transform.parent = inParentArray [i];
			}else{
				inLodArray [i].transform.parent = NaughtyCorner.transform;
			}
		}
	}

	private void switchLodVis (GameObject[] inLodArray, bool inSwitch){
		for (int i = 0; i < inLodArray.Length; i++) {
			inLodArray [i].SetActive (inSwitch);
		}
	}

	// Update is called once per frame
	void Update () {

		if(_fieldsFilled){

			// Animators receive the values computed on the previous frame, since the noise is
			// sampled after these calls.
			if(LowLodBase.activeSelf){
				LowAnimator.SetFloat(_velocityX, XRandom);
				LowAnimator.SetFloat(_velocityZ, ZRandom);
				LowAnimator.SetFloat(_crouchAmount, CrouchRandom);
				LowAnimator.SetBool(_grounded, IsGroundedRandom);
			}


			if (HighLodBase.activeSelf) {
				HighAnimator.SetFloat (_velocityX, XRandom);
				HighAnimator.SetFloat (_velocityZ, ZRandom);
				HighAnimator.SetFloat (_crouchAmount, CrouchRandom);
				HighAnimator.SetBool (_grounded, IsGroundedRandom);
			}


			// Perlin noise over time/10 changes slowly; distinct second coordinates give each
			// value its own curve, and scaling by 10 then subtracting 5 keeps velocities roughly
			// within -5 to 5.
			XRandom = Mathf.PerlinNoise (Time.time / 10.0f, 0) * 10.0f - 5.0f;
			ZRandom = Mathf.PerlinNoise (Time.time / 10.0f, 10) * 10.0f - 5.0f;
			CrouchRandom = Mathf.PerlinNoise (Time.time / 10.0f, 20);
			PositionRandom = Mathf.PerlinNoise (Time.time / 10.0f, 30);
			OrientRandom = Mathf.PerlinNoise (Time.time / 10.0f, 40) * 360.0f;

			// Each frame picks a fresh point within one unit of the start, not a cumulative drift.
			_trannie.position = _pos + Random.insideUnitSphere;

			_trannie.rotation = Random.rotation;
			// Integer Random.Range excludes the max, giving 0 to 998, so only 998 passes: about a
			// 1 in 999 chance per frame of reporting not grounded.
			_switchChoice = Random.Range (0, 999);

			if (_switchChoice >= 998) {
				IsGroundedRandom = false;
			}else{
				IsGroundedRandom = true;
			}


			if(AnimatorSwitch != _lastAnimatorSwitch){
				//transform parent swap
				StartCoroutine (timedControllerSwap ());
			}

		}
	}

}
