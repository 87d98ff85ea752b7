using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;

/// <summary>
/// On-screen overlay of debug values, fed by DebugHelper.Dump: each index is one line showing the
/// latest text given for it, in index order. Shown while switched on with the console word "debug 1".
/// </summary>
public class InstantDebug : Singleton<InstantDebug>
{
    public Text Output;

    private readonly SortedDictionary<int, string> _lines = new SortedDictionary<int, string>();

    public static bool IsDebug { get; private set; }

    public void SetEnabled(bool enabled)
    {
        IsDebug = enabled;
        this.Refresh();
    }

    /// <summary>
    /// Values keep coming while the overlay is hidden, so it shows the latest ones once switched
    /// on. A value at level None is not shown.
    /// </summary>
    public void SetData(int index, string text, DebugLoggingLevel level)
    {
        if (level == DebugLoggingLevel.None)
        {
            this._lines.Remove(index);
        }
        else
        {
            this._lines[index] = text;
        }
        this.Refresh();
    }

    private void Refresh()
    {
        if (this.Output == null)
        {
            return;
        }
        this.Output.enabled = IsDebug;
        StringBuilder builder = new StringBuilder();
        foreach (KeyValuePair<int, string> line in this._lines)
        {
            builder.AppendLine(line.Value);
        }
        this.Output.text = builder.ToString();
    }
}
