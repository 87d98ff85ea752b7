/*
 * Copies Master's Image color, alpha included, onto this object's CanvasRenderer every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiscreteSlaveColor : MonoBehaviour
{
	public Image Master;

	private CanvasRenderer _thisImage;

	void Start()
	{
	    _thisImage = GetComponent<CanvasRenderer>();
	}

	void Update()
	{
		_thisImage.SetColor(Master.color);
	}
}
