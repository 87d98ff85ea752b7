/*
 * Client door animation driven by the StartUseClientVisual and EndUseClientVisual RPCs. The first
 * swings the door to -45 degrees and plays the opening sound. The second swings it back to 0 and
 * plays the closing sound after ClosingSoundDelay.
 */
using UnityEngine;

public class FridgeInteractionVisuals : HurtMonoBehavior
{

    public Transform Door;
    public Transform Handle;
    private AudioSource _source;
    private float _targetRotation;
    /// <summary>
    /// Measured in degrees per second; the swing covers 45 degrees, so it takes 45 / RotationSpeed
    /// seconds.
    /// </summary>
    public float RotationSpeed = .1f;
    private float _currentRotation;
    public AudioClip OpeningSound;
    public AudioClip ClosingSound;
    public float ClosingSoundDelay = .3f;

    void Awake()
    {
        _source = gameObject.GetComponent<AudioSource>();
    }

    public void Update()
    {
        if (Mathf.Approximately(_currentRotation, _targetRotation))
        {
            return;
        }
        _currentRotation = Mathf.MoveTowards(_currentRotation, _targetRotation, RotationSpeed * Time.deltaTime);
        Door.localRotation = Quaternion.AngleAxis(_currentRotation, Vector3.up);
    }

    [uLink.RPC]
    public void StartUseClientVisual()
    {
        _targetRotation = -45;
        // The audio source is switched on before the opening clip plays.
        _source.enabled = true;
        _source.clip = OpeningSound;
        _source.Play();
    }

    [uLink.RPC]
    public void EndUseClientVisual()
    {
        _targetRotation = 0;
        _source.clip = ClosingSound;
        _source.PlayDelayed(ClosingSoundDelay);       
    }
}
