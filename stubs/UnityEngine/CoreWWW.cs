// Stand-in for Unity's engine (UnityEngine): WWW and WWWForm, real HTTP through HttpClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value));

        public byte[] data =>
            Encoding.UTF8.GetBytes(string.Join("&", _fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value))));
    }

    // A coroutine that yields a WWW goes on once the request has finished.
    public sealed class WWW : CustomYieldInstruction
    {
        /// <summary>
        /// A request here gives up after 30 seconds and the failure lands in error; Unity's WWW
        /// sets no timeout of its own.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private volatile bool _isDone;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, "application/x-www-form-urlencoded")
        {
        }

        private WWW(string url, byte[] postData, string contentType)
        {
            this.url = url;
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, MapHost(url));
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
            }
            Task.Run(() => Send(request));
        }

        public string url { get; }

        public string text { get; private set; } = "";

        public string error { get; private set; }

        public override bool keepWaiting => !_isDone;

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        private async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await _client.SendAsync(request))
                {
                    text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.InnerException?.Message ?? e.Message;
            }
            finally
            {
                _isDone = true;
            }
        }

        // UNITY_HOST_MAP="host=127.0.0.1:5080,other=127.0.0.1:5081" sends those hosts to this machine (plain http).
        private static Uri MapHost(string url)
        {
            var uri = new Uri(url);
            string map = Environment.GetEnvironmentVariable("UNITY_HOST_MAP") ?? "";
            foreach (string entry in map.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = entry.Split('=');
                if (pair.Length == 2 && string.Equals(pair[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    string[] target = pair[1].Trim().Split(':');
                    var builder = new UriBuilder(uri) { Scheme = "http", Host = target[0] };
                    // A mapped entry without a port sends the request to port 80.
                    builder.Port = target.Length > 1 ? int.Parse(target[1]) : 80;
                    return builder.Uri;
                }
            }
            return uri;
        }
    }
}
