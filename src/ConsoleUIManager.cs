using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The console panel: shows the last ShownLines lines of ConsoleManager's log and runs the line
/// typed into its input field.
/// </summary>
public class ConsoleUIManager : Singleton<ConsoleUIManager>
{
    // ConsoleManager's log keeps this many lines (HistoryBufferSeq).
    private const int LogCapacity = 64;

    public GameObject Panel;
    public InputField Input;
    public Text LogText;
    public int ShownLines = 30;

    private readonly Queue<string> _shown = new Queue<string>();
    private int _nextLine;

    public bool IsOpen { get; private set; }

    private void Start()
    {
        Input.onEndEdit.AddListener(Submit);
    }

    public void Open()
    {
        IsOpen = true;
        Panel.SetActive(true);
    }

    public void Close()
    {
        IsOpen = false;
        Panel.SetActive(false);
    }

    public void Submit(string command)
    {
        if (string.IsNullOrEmpty(command.Trim()))
        {
            return;
        }
        Input.text = string.Empty;
        Singleton<ConsoleManager>.Instance.ExecuteCommand(command);
    }

    /// <summary>
    /// Takes the lines logged since the last frame. When more than the log holds came at once, the
    /// lost ones are skipped and reading goes on from the oldest line still held.
    /// </summary>
    private void Update()
    {
        var lines = Singleton<ConsoleManager>.Instance.LogLines;
        if (lines.GetTime(_nextLine, false) == null)
        {
            for (int skip = LogCapacity; skip <= LogCapacity * LogCapacity; skip += LogCapacity)
            {
                if (lines.GetTime(_nextLine + skip, false) != null)
                {
                    _nextLine += skip;
                    while (lines.GetTime(_nextLine - 1, false) != null)
                    {
                        _nextLine--;
                    }
                    break;
                }
            }
        }

        bool changed = false;
        for (LogLine line = lines.GetTime(_nextLine, false); line != null; line = lines.GetTime(++_nextLine, false))
        {
            _shown.Enqueue(line.Text);
            if (_shown.Count > ShownLines)
            {
                _shown.Dequeue();
            }
            changed = true;
        }
        if (changed)
        {
            LogText.text = string.Join("\n", _shown);
        }
    }
}
