/*
 * Each frame, copies GameManager's loading text, upper-cased, into this Text and its loading
 * progress into the slider.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelLoadingText : MonoBehaviour
{
	private Text _text;

    public Slider Slider;

	void Start()
	{
		_text = GetComponent<Text>();
	}

	void Update()
	{
		_text.text = Singleton<GameManager>.Instance.LoadingText.ToUpper();

	    while (Slider.value > 1)
	    {
	        Slider.value--;
	    }

	    Slider.value = Singleton<GameManager>.Instance.LoadingProgress;
	}
}
