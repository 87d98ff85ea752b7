/*
 * Flickers a CanvasRenderer's alpha to random values in Range every Frequency seconds, either
 * jumping there at once or, when Instant is off, easing there in Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class RandomAlpha : MonoBehaviour {
	public float Frequency = 0.3f;
	public Vector2 Range;

	private CanvasRenderer _canvasRenderer;
	public bool Instant;
	public float _target;
	// Use this for initialization
	void Start ()
	{
		_canvasRenderer = GetComponent<CanvasRenderer>();
		InvokeRepeating("Flicker", 0f, Frequency);
	}

	private void Flicker()
	{
		if (Instant)
			_canvasRenderer.SetAlpha(UnityEngine.Random.Range(Range.x, Range.y));
		else _target = UnityEngine.Random.Range(Range.x, Range.y);
	}
	
	// Update is called once per frame
	void Update () {
		if (Instant)
			return;
		// Moves 10% of the remaining gap each frame.
		_canvasRenderer.SetAlpha(Mathf.Lerp(_canvasRenderer.GetAlpha(), _target, 0.1f));
	}
}
