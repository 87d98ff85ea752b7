/*
 * Flashes a distortion sphere that starts at scale 5 and halves each frame: 5, 2.5, 1.25, 0.625.
 * It is hidden on the fourth Update, so the effect lasts a fixed number of frames, not seconds.
 */
using UnityEngine;

public class Explosion : MonoBehaviour 
{
    public Transform DistortionSphere;
	
    private void Awake()
    {
        DistortionSphere.gameObject.SetActive(true);
        DistortionSphere.localScale = new Vector3(5, 5, 5);
    }

	// Update is called once per frame
	private void Update () 
    {
        if (DistortionSphere.localScale.x > 1.0f)
        {
            DistortionSphere.localScale = Vector3.Lerp(DistortionSphere.localScale, Vector3.zero, 0.5f);
        }
        else
        {
            DistortionSphere.gameObject.SetActive(false);
        }
        
	}
}
