using UnityEngine;
using UnityEngine.UI;

public class SimpleSpriteAnimation : MonoBehaviour {
	public Sprite[] Frames;
	public int _value;
	public int Value
	{
		get { return _value; }
		set
		{
			// Out-of-range values are ignored and the previous frame is kept.
			if (value >= 0 && value < Frames.Length)
				_value = value;
		}
	}
	private Image _image;
	// Use this for initialization
	void Start () 
	{
		_image = GetComponent<Image>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		_image.sprite = Frames[Value];
		// The image is resized each frame so frames of different pixel sizes are not stretched.
		_image.SetNativeSize();
	}
}
