/*
 * Builds URLs incrementally. SetBaseURL clears the buffer and starts a new URL, each AddQueryParam
 * appends key=value with "?" before the first pair and "&" before the rest, and ToString returns
 * the result. Calls are chained through the returned instance, and one instance can be reused only
 * if each URL is read before the next SetBaseURL.
 */
using System.Linq;
using System.Text;
using UnityEngine;

public class UrlBuilder
{
    private readonly StringBuilder _stringBuilder;

    private bool _hasQuery;

    public UrlBuilder()
    {
        _stringBuilder = new StringBuilder();
    }

    public UrlBuilder SetBaseURL(string baseUrl)
    {
        // Setting Length to 0 empties the buffer while keeping its capacity. Clearing the query
        // flag makes the next parameter start with "?".
        _stringBuilder.Length = 0;
        _hasQuery = false;

        _stringBuilder.Append(baseUrl);

        return this;
    }

    public UrlBuilder AddQueryParam(string key, string value)
    {
        EnsureQuery();

        _stringBuilder.Append(WWW.EscapeURL(key));
        _stringBuilder.Append('=');
        _stringBuilder.Append(WWW.EscapeURL(value));

        return this;
    }

    /// <summary>
    /// Unlike the string overload, the value is appended unescaped as its ToString text, and a null
    /// value appends nothing. For example, key "port" and value 7777 append "port=7777".
    /// </summary>
    public UrlBuilder AddQueryParam(string key, object value)
    {
        EnsureQuery();

        _stringBuilder.Append(WWW.EscapeURL(key));
        _stringBuilder.Append('=');
        _stringBuilder.Append(value);

        return this;
    }

    /// <summary>
    /// The first call writes "?" and every later call writes "&amp;", e.g. "?a=1&amp;b=2".
    /// </summary>
    private void EnsureQuery()
    {
        if (!_hasQuery)
        {
            _stringBuilder.Append('?');
            _hasQuery = true;
        }
        else
        {
            _stringBuilder.Append('&');
        }
    }

    public override string ToString()
    {
        return _stringBuilder.ToString();
    }
}
