using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

// The start program: does the Unity player's part for the first scene. It builds the scene's
// managers, runs frames in real time and feeds each line typed on standard input to the console.
public static class Program
{
    public static void Main(string[] args)
    {
        GameSetup.Build(Array.IndexOf(args, "-batchmode") >= 0);
        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        var clock = Stopwatch.StartNew();
        double nextFrame = 0;
        int framesAfterInput = -1;
        while (!Application.IsQuitRequested && framesAfterInput != 0)
        {
            // One typed line a frame, as a console takes them.
            string command;
            if (lines.TryTake(out command))
            {
                Singleton<ConsoleManager>.Instance.ExecuteCommand(command);
            }
            else if (lines.IsCompleted && framesAfterInput < 0)
            {
                // End of input: run one more second of frames so that pending work finishes.
                framesAfterInput = (int)(1f / EngineLoop.FrameTime);
            }
            EngineLoop.RunFrame();
            if (framesAfterInput > 0)
            {
                framesAfterInput--;
            }
            nextFrame += EngineLoop.FrameTime * 1000.0;
            int wait = (int)(nextFrame - clock.Elapsed.TotalMilliseconds);
            if (wait > 0)
            {
                Thread.Sleep(wait);
            }
        }
        uLink.Network.Disconnect();
    }
}
