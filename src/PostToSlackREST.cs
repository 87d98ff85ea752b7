using System.Text;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class PostToSlackREST
{
    public class SlackRequestObject
    {
        public string channel;
        public string username;
        public string text;
        public string icon_emoji;
    }


    /// <summary>
    /// Only text is filled in; channel, username and icon are left at their defaults for the
    /// webhook to handle.
    /// </summary>
    public static void PostMessage(string message)
    {
        SlackRequestObject requestObject = new SlackRequestObject();
        requestObject.text = message;

        StringBuilder stringBuilder = new StringBuilder();
        JsonWriter writer = new JsonWriter(stringBuilder);
        writer.Write(requestObject);

        // The WWW handle is discarded, so nothing waits for the reply or checks its error.
        PostToSlackREST.POST("https://team.example/services/hooks/incoming-webhook?token=YOUR_SLACK_WEBHOOK_TOKEN", System.Text.Encoding.UTF8.GetBytes(stringBuilder.ToString()));
    }

    /// <summary>
    /// Serializes whatever fields the caller has set, which allows a custom channel, username or
    /// icon.
    /// </summary>
    public static void PostMessage(SlackRequestObject requestObject)
    {
        StringBuilder stringBuilder = new StringBuilder();
        JsonWriter writer = new JsonWriter(stringBuilder);
        writer.Write(requestObject);

        PostToSlackREST.POST("https://team.example/services/hooks/incoming-webhook?token=YOUR_SLACK_WEBHOOK_TOKEN", System.Text.Encoding.UTF8.GetBytes(stringBuilder.ToString()));
    }

    /// <summary>
    /// A byte body makes this a POST; the URL-only overload below sends a GET.
    /// </summary>
    public static WWW POST(string url, byte[] data)
    {
        WWW www = new WWW(url, data);
        return www;
    }

    public static WWW POST(string url)
    {
        WWW www = new WWW(url);
        return www;
    }

    public static WWW POST(string url, string key, string value)
    {
        WWWForm form = new WWWForm();
        form.AddField(key, value);
        WWW www = new WWW(url, form);
        return www;
    }
}
