/*
 * Feeds microphone audio to the voice pipeline while the VoiceChat button is held. CheckForMic
 * polls every second and sets _hasMicrophone from whether the device is still recording;
 * TryFindMicrophone, started by StartRecording, restarts the device whenever that flag is false.
 * Update reads the looping clip in ChunkSize steps from _prevReadPosition up to the device's write
 * position. Each chunk that passes the push-to-talk timer and the volume threshold is resampled
 * and passed to bufferReady. Rewired button events, registered in Awake and removed in
 * OnNetDestroy, set _microphoneButtonDown.
 */
using System.Collections;
using System.Collections.Generic;
using DaikonForge.VoIP;
using Rewired;
using UnityEngine;

public class CustomMicrophoneInputModule : AudioInputDeviceBase
{
    /// <summary>
    /// Null until TryFindMicrophone picks a device.
    /// </summary>
    private string _device;

    /// <summary>
    /// The number of samples per chunk read from the clip, which also sizes the temporary and
    /// resample buffers.
    /// </summary>
    public int ChunkSize = 640;

    /// <summary>
    /// Sample index in the looping clip up to which audio has been consumed; it wraps back past the
    /// clip's end.
    /// </summary>
    private int _prevReadPosition;

    public FrequencyMode Mode = FrequencyMode.Wide;

    /// <summary>
    /// A value whose magnitude is below 0.001 turns the volume gate off.
    /// </summary>
    public float AmplitudeThreshold;

    private Player _currentPlayerInput;

    /// <summary>
    /// Seconds of talk remaining; refreshed while the button is down, so audio keeps flowing
    /// briefly after release.
    /// </summary>
    private float _pushToTalkTimer;

    private AudioClip _recordedAudio;

    /// <summary>
    /// Static, so a chosen device carries over to later instances; null means the first listed
    /// device is used.
    /// </summary>
    public static string DefaultMicrophone = null;
    /// <summary>
    /// The target rate for Mode, which the clip's actual rate may differ from after clamping to the
    /// device caps.
    /// </summary>
    private int _recordingFrequency;
    private BigArray<float> _resampleBuffer;

    private bool _microphoneButtonDown;

    private bool _hasMicrophone = false;

    private void Awake()
    {
        _currentPlayerInput = GameManager.Instance.CurrentPlayerInput;

        _currentPlayerInput.AddInputEventDelegate(OnMicrophoneButton, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "VoiceChat");
        _currentPlayerInput.AddInputEventDelegate(OnMicrophoneButton, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "VoiceChat");

        StartCoroutine(CheckForMic());
    }

    private void OnMicrophoneButton(InputActionEventData inputActionEventData)
    {
        // While input is locked a press is ignored, but a release still gets through and clears
        // the flag, so the button cannot stay down.
        if (UIFocusManager.Instance.InputLocked && _microphoneButtonDown == false)
        {
            return;
        }

        _microphoneButtonDown = inputActionEventData.GetButton();
    }

    public string ActiveDevice
    {
        get
        {
            return _device;
        }
    }

    public override void StartRecording()
    {
		// Without microphone authorization, no search coroutine is started.
		if (!Application.HasUserAuthorization(UserAuthorization.Microphone))
		{
			Debug.LogWarning("StartRecording(): Webplayer microphone access denied");
			return;
		}

        StartCoroutine(TryFindMicrophone());
    }

    private IEnumerator TryFindMicrophone()
    {
        WaitForSeconds waiter = new WaitForSeconds(1f);

        while (true)
        {
            // Each check waits a second first, so the earliest start comes one second after
            // StartRecording.
            yield return waiter;

            // A working microphone is left alone, and the loop keeps running to react when
            // CheckForMic clears the flag.
            if (_hasMicrophone)
            {
                continue;
            }

            // Ends any recording on the previous device before choosing again.
            StopRecording();

            if (Microphone.devices.Length == 0)
            {
                continue;
            }

            _device = DefaultMicrophone != null ? DefaultMicrophone : Microphone.devices[0];

            _prevReadPosition = 0;
            // Fetch the required recording frequency
            _recordingFrequency = AudioUtils.GetFrequency(Mode);

            int minFreq, maxFreq;
            Microphone.GetDeviceCaps(_device, out minFreq, out maxFreq);
            // A device that reports 0 as its maximum gets 48000 as the upper bound, so the clamp
            // keeps a sensible rate: a requested 16000 with caps 0 and 0 stays 16000.
            if (maxFreq == 0)
                maxFreq = 48000;
            int frequency = Mathf.Clamp(_recordingFrequency, minFreq, maxFreq);

            _resampleBuffer = new BigArray<float>(ChunkSize, 0);

            // The clip loops over 5 seconds, so it holds frequency times 5 samples, and the write
            // position wraps to 0.
            _recordedAudio = Microphone.Start(_device, true, 5, frequency);
            if (_recordedAudio == null)
            {
                Debug.LogWarning(string.Format("Failed to start microphone {0}", _device ?? "Default Microphone"));
            }
            else
            {
                Debug.Log(string.Format("Successfully started microphone {0}", _device ?? "Default Microphone"));
            }
        }
    }

    public override void StopRecording()
    {
        Microphone.End(_device);
    }

    public void ChangeMicrophoneDevice(string newDevice)
    {
        StopRecording();

        // Setting DefaultMicrophone is what makes the restarted search pick the new device.
        DefaultMicrophone = newDevice;

        //Reset the microphone back!
        StartRecording();
    }

    private IEnumerator CheckForMic()
    {
        WaitForSeconds waiter = new WaitForSeconds(1f);

        while (true)
        {
            // Any of these conditions clears the flag so TryFindMicrophone restarts the device on
            // its next tick; the button state is cleared too, so talking does not resume by
            // itself.
            if (!Microphone.IsRecording(_device) || _recordedAudio == null || Microphone.devices.Length == 0)
            {
                DebugHelper.Dump("Lost microphone, looking", (int)DebugFlag.Characters, DebugLoggingLevel.High);
                _hasMicrophone = false;
                _microphoneButtonDown = false;
            }
            else
            {
                _hasMicrophone = true;
            }

            yield return waiter;
        }
    }

    private void Update()
    {
        if (!_hasMicrophone)
        {
            return;
        }

        // Locked input also cancels a held button, so talking needs a fresh press after unlocking.
        if (UIFocusManager.Instance.InputLocked)
        {
            _microphoneButtonDown = false;
        }

        // Borrowed for this frame and released at the end of Update.
        float[] tempArray = TempArray<float>.Obtain(ChunkSize);

        if (_resampleBuffer == null)
            _resampleBuffer = new BigArray<float>(ChunkSize, 0);

        // The device's current write position within the looping clip.
        int tempReadPosition = Microphone.GetPosition(_device);
        // Normal case: read whole chunks until fewer than ChunkSize samples remain. With prev 0,
        // position 1500 and ChunkSize 640, chunks at 0 and 640 are read and prev stops at 1280.
        if (tempReadPosition >= _prevReadPosition + ChunkSize)
        {
            while (tempReadPosition >= _prevReadPosition + ChunkSize)
            {
                // The read position advances even when talking is not allowed, so old audio is
                // skipped rather than sent later.
                if (CanTalk())
                {
                    _recordedAudio.GetData(tempArray, _prevReadPosition);

                    if (ExceedsVolumeThreshold(tempArray))
                    {
                        Resample(tempArray);

                        this.bufferReady(_resampleBuffer, _recordingFrequency);
                    }
                }

                _prevReadPosition += ChunkSize;
            }
        }
        else if (_prevReadPosition > tempReadPosition)
        {
            // The write position has wrapped, so the unread samples are the position plus the clip
            // length minus prev. With 80000 samples, prev 79360 and position 100, that gives 740,
            // which is one chunk.
            int halfPositions = tempReadPosition + _recordedAudio.samples;
            int remainingPositions = halfPositions - _prevReadPosition;
            while (remainingPositions >= ChunkSize)
            {
                if (CanTalk())
                {
                    _recordedAudio.GetData(tempArray, _prevReadPosition);

                    if (ExceedsVolumeThreshold(tempArray))
                    {
                        Resample(tempArray);

                        this.bufferReady(_resampleBuffer, _recordingFrequency);
                    }
                }

                _prevReadPosition += ChunkSize;

                // Once the read position passes the clip's end it wraps and the loop stops; chunks
                // before the write position are read by the first branch on the next Update.
                if (_prevReadPosition >= _recordedAudio.samples)
                {
                    _prevReadPosition -= _recordedAudio.samples;
                    break;
                }

                halfPositions = tempReadPosition + _recordedAudio.samples;
                remainingPositions = halfPositions - _prevReadPosition;
            }
        }

        TempArray<float>.Release(tempArray);
    }

    private bool ExceedsVolumeThreshold(float[] data)
    {
        if (Mathf.Abs(AmplitudeThreshold) < 0.001f)
            return true;

        // Compares the largest sample value, not the largest magnitude.
        float maxAmp = Mathf.Max(data);

        return maxAmp >= AmplitudeThreshold;
    }

    private void Resample(float[] tempArray)
    {
        _resampleBuffer.Resize(tempArray.Length);
        // The copy length is in bytes, four per float, so 640 floats copy 2560 bytes.
        _resampleBuffer.CopyFrom(tempArray, 0, 0, tempArray.Length * sizeof(float));

        // Converts from the clip's actual rate to _recordingFrequency, the rate that is passed on
        // with the buffer.
        AudioUtils.Resample(_resampleBuffer, _recordedAudio.frequency, _recordingFrequency);
    }

    private bool CanTalk()
    {
        if (UIFocusManager.Instance.InputLocked)
        {
            return false;
        }

        // Each call while the button is down restarts 0.2 s of grace; the timer drops by deltaTime
        // on every call, which is once per chunk read.
        if (_microphoneButtonDown)
        {
            _pushToTalkTimer = 0.2f;
        }

        _pushToTalkTimer -= Time.deltaTime;

        return _pushToTalkTimer > 0f;
    }

    private void OnNetDestroy()
    {
        if (_currentPlayerInput == null)
        {
            return;
        }

        // Errors during removal are swallowed so teardown continues.
        try
        {
            _currentPlayerInput.RemoveInputEventDelegate(OnMicrophoneButton, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
            _currentPlayerInput.RemoveInputEventDelegate(OnMicrophoneButton, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased);
        }
        catch (System.Exception)
        {

        }
    }
}
