/*
 * Empties the sibling Text in LateUpdate, after all of that frame's Update calls have run.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClearTextEveryFrame : MonoBehaviour 
{
    private Text _text;

	void Start () 
    {
        _text = GetComponent<Text>();
	}

    void LateUpdate()
    {
        _text.text = string.Empty;
    }
}
