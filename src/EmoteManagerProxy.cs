/*
 * Starts or ends emotes with no input or RPC checks by restarting the shared BeginEmote or
 * ExitEmote coroutine.
 */
using UnityEngine;

public class EmoteManagerProxy : EmoteManagerCommon
{

    public void StartEmoteProxy(EEmoteType type)
    {
        SetData(type);
        StopCoroutine("BeginEmote");
        StartCoroutine("BeginEmote", type);
    }

    public void EndEmoteProxy()
    {
        StopCoroutine("ExitEmote");
        StartCoroutine("ExitEmote");
    }
}
