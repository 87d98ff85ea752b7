using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the world as the start program does (GameSetup) in a fresh data folder, runs frames and
/// console words, and keeps the log.
/// </summary>
public static class TestWorld
{
    public static readonly List<string> Log = new List<string>();

    public static string Folder { get; private set; }

    static TestWorld()
    {
        Application.logMessageReceived += (condition, stackTrace, type) => Log.Add(condition);
    }

    public static void Start(bool headless = true)
    {
        uLink.Network.Disconnect();
        EngineLoop.Reset();
        // The translations of a fresh process: none but the default English.
        I2.Loc.LocalizationManager.Sources[0] = new I2.Loc.LanguageSource();
        I2.Loc.LocalizationManager.Sources[0].Import_CSV(string.Empty, "Key,English", I2.Loc.eSpreadsheetUpdateMode.Merge, ',');
        Folder = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        Environment.CurrentDirectory = Folder;
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Folder);
        if (Environment.GetEnvironmentVariable("UNITY_HOST_MAP") == null)
        {
            // The code's web hosts go to a closed port on this machine unless a test serves them.
            Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "masterserver.example=127.0.0.1:9,updates.example=127.0.0.1:9,team.example=127.0.0.1:9");
        }
        GameSetup.Build(headless);
        EngineLoop.RunFrame();
        Log.Clear();
    }

    public static void Run(string command)
    {
        Singleton<ConsoleManager>.Instance.ExecuteCommand(command);
    }

    public static void Frames(int count)
    {
        EngineLoop.RunFrames(count);
    }

    public static bool Logged(string text)
    {
        return Log.Any(x => x.Contains(text));
    }

    /// <summary>
    /// The start program in another process (headless: with -batchmode), fed these lines on
    /// standard input; gives its output.
    /// </summary>
    public static Process StartProgram(string steamId, bool headless, params string[] lines)
    {
        string folder = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll") + (headless ? " -batchmode" : string.Empty))
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false
        };
        info.Environment["UNITY_PERSISTENT_DATA_PATH"] = folder;
        info.Environment["STEAM_USER_ID"] = steamId;
        Process process = Process.Start(info);
        foreach (string line in lines)
        {
            process.StandardInput.WriteLine(line);
        }
        return process;
    }
}
