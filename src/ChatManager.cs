using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The chat log. System notices (console bans, admin messages) and death notices are posted on the
/// server, which passes each line on to every client; each side keeps the last MaxLines lines.
/// </summary>
public class ChatManager : Singleton<ChatManager>
{
    public Text ChatText;
    public int MaxLines = 50;

    private readonly Queue<string> _lines = new Queue<string>();

    public void AppendNotice(string text, Color color)
    {
        Color32 c = color;
        Post(string.Format("<color=#{0:X2}{1:X2}{2:X2}>{3}</color>", c.r, c.g, c.b, text));
    }

    public void AppendDeathNotice(string victimName, EntityEffectSourceData sourceData)
    {
        string cause = LocalizationUtilities.TryTranslation(sourceData.SourceDescriptionKey);
        AppendNotice(string.IsNullOrEmpty(cause) ? victimName + " died" : string.Format("{0} died ({1})", victimName, cause), Color.yellow);
    }

    private void Post(string line)
    {
        // Without a network view (a set-up with no session) the line stays local.
        if (uLink.Network.isServer && networkView != null)
        {
            RPC("AppendLineClient", uLink.RPCMode.Others, line);
        }
        AppendLine(line);
    }

    [uLink.RPC]
    public void AppendLineClient(string line)
    {
        AppendLine(line);
    }

    private void AppendLine(string line)
    {
        Debug.Log("Chat: " + line);
        _lines.Enqueue(line);
        while (_lines.Count > MaxLines)
        {
            _lines.Dequeue();
        }
        if (ChatText != null)
        {
            ChatText.text = string.Join("\n", _lines);
        }
    }
}
