using UnityEngine;

/// <summary>
/// Plays the voice of the player this proxy stands for. VoiceChatServer relays each packet as
/// ReceiveFromServer: a packet index, the sample rate in kHz, then the samples as 16-bit
/// little-endian PCM. Packets come unreliably, so one older than the last played is dropped.
/// </summary>
public class VoiceChatWorker : MonoBehaviour
{
    // Playback stops when no packet came for this long.
    private const float SilenceTimeout = 0.5f;

    private AudioSource _source;
    private AudioClip _clip;
    private int _writePosition;
    private ulong _lastIndex;
    private bool _hasPacket;
    private float _lastReceiveTime;

    public void ReceiveFromServer(uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        ulong index = stream.ReadUInt64();
        int frequency = stream.ReadByte() * 1000;
        byte[] data = stream.ReadBytes();
        if ((this._hasPacket && index <= this._lastIndex) || frequency == 0)
        {
            return;
        }
        this._hasPacket = true;
        this._lastIndex = index;
        this._lastReceiveTime = Time.time;

        float[] samples = new float[data.Length / 2];
        for (int i = 0; i < samples.Length; i++)
        {
            samples[i] = (short)(data[2 * i] | (data[2 * i + 1] << 8)) / 32768f;
        }

        if (this._source == null)
        {
            this._source = base.GetComponent<AudioSource>();
            if (this._source == null)
            {
                this._source = base.gameObject.AddComponent<AudioSource>();
            }
            this._source.spatialBlend = 1f;
        }
        // One second of looping buffer at the packet's rate; the voice is written just ahead of
        // the playhead.
        if (this._clip == null || this._clip.frequency != frequency)
        {
            this._clip = AudioClip.Create("Voice", frequency, 1, frequency, false);
            this._writePosition = 0;
        }
        this._clip.SetData(samples, this._writePosition);
        this._writePosition = (this._writePosition + samples.Length) % this._clip.samples;
        this._source.clip = this._clip;
        this._source.loop = true;
        if (!this._source.isPlaying)
        {
            this._source.Play();
        }
    }

    private void Update()
    {
        if (this._source != null && this._source.isPlaying && Time.time - this._lastReceiveTime > SilenceTimeout)
        {
            this._source.Stop();
            this._clip.SetData(new float[this._clip.samples], 0);
            this._writePosition = 0;
        }
    }
}
