/*
 * Keeps timestamped text rows per network view sub-ID in memory and prints one view's rows to the
 * Unity log. Only the int overload of AddLogRow and the NetworkViewID overload that forwards to it
 * store anything, and Conditional drops calls to the forwarding one outside editor builds. The
 * other overloads only check Enabled and return.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using uLink;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Time = UnityEngine.Time;

public class ViewLogData
{
    public List<ViewLogRow> Rows;

    public ViewLogData()
    {
        Rows = new List<ViewLogRow>();
    }
}

public class ViewLogger
{
    public Dictionary<int, ViewLogData> ViewLogs;

    #region collection

    public bool Enabled = true;

    public ViewLogger()
    {
        ViewLogs = new Dictionary<int, ViewLogData>();
    }

    [Conditional("UNITY_EDITOR")]
    public void AddLogRow(NetworkViewID viewId, string value)
    {
        if (!Enabled)
        {
            return;
        }

        // Rows are keyed by subID alone, so views sharing a subID share one log.
        var id = viewId.subID;
        AddLogRow(id, value);
    }

    public void AddLogRow(int id, string value)
    {
        if (!Enabled)
        {
            return;
        }

        ViewLogData data;

        if (!ViewLogs.TryGetValue(id, out data))
        {
            data = new ViewLogData();
            ViewLogs[id] = data;
        }

        // CreateTime is Time.time, seconds since the game started.
        data.Rows.Add(new ViewLogRow { CreateTime = Time.time, Description = value });
    }

    public void LogDeferredSpawn(NetworkViewID viewId, NetworkPlayer player)
    {
        if (!Enabled)
        {
            return;
        }
    }

    internal void AddLogRow(NetworkViewID viewId, string p, NetworkPlayer player)
    {
        if (!Enabled)
        {
            return;
        }
    }

    internal void AddLogRow(NetworkViewID viewId, string p, string append)
    {
        if (!Enabled)
        {
            return;
        }
    }

    internal void AddLogRow(NetworkViewID viewId, string p, int append)
    {
        if (!Enabled)
        {
            return;
        }
    }

    internal void AddLogRow(NetworkViewID viewId, string p, GameObject append)
    {
        if (!Enabled)
        {
            return;
        }
    }

    #endregion

    public void DumpView(int viewId)
    {
        // Throws KeyNotFoundException for a view that never had a row logged.
        var viewlog = ViewLogs[viewId];
        var builder = new System.Text.StringBuilder("VIEWID: " + viewId + "\n");

        foreach (var row in viewlog.Rows)
        {
            // Time uses the culture's default fixed-point format, left-aligned in six characters,
            // e.g. "12.50  | text".
            builder.AppendLine(
                string.Format("{0,-6} | {1}", row.CreateTime.ToString("F"), row.Description));
        }

        Debug.Log(builder.ToString());
    }
}
