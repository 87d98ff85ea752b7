using DaikonForge.VoIP;
using UnityEngine;

/// <summary>
/// Sends the local player's voice to the server as RPC SendToServer, which VoiceChatServer relays
/// to the players nearby. Each recorded chunk goes as one packet in the form VoiceChatWorker
/// reads: a packet index, the sample rate in kHz, then the samples as 16-bit little-endian PCM.
/// </summary>
public class VoiceChatSender : HurtMonoBehavior
{
    private AudioInputDeviceBase _microphone;
    private ulong _index;

    private void Start()
    {
        _microphone = GetComponent<AudioInputDeviceBase>();
        _microphone.BufferReady += OnBufferReady;
        _microphone.StartRecording();
    }

    private void OnBufferReady(BigArray<float> samples, int frequency)
    {
        byte[] pcm = new byte[samples.Length * 2];
        for (int i = 0; i < samples.Length; i++)
        {
            short sample = (short)Mathf.Clamp(samples[i] * 32768f, -32768f, 32767f);
            pcm[2 * i] = (byte)sample;
            pcm[2 * i + 1] = (byte)(sample >> 8);
        }
        var stream = new uLink.BitStream(false);
        stream.WriteUInt64(++_index);
        stream.WriteByte((byte)(frequency / 1000));
        stream.WriteBytes(pcm);
        networkView.RPC(uLink.NetworkFlags.Unreliable, "SendToServer", uLink.NetworkPlayer.server, stream);
    }
}
