// Stand-in of the Unity player: loads the scripts' assembly, runs its [RuntimeInitializeOnLoadMethod]
// methods, then runs frames at 60 a second until the application has quit, feeding the devices from
// an optional input script. Ctrl+C or the end of the script asks the application to quit, as closing
// the window does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

static class Player
{
    [DllImport("UnityTrackpadPlugin")] static extern void SetMagnificationDelta(float value);
    [DllImport("UnityTrackpadPlugin")] static extern void SetPanDelta(float x, float y);
    [DllImport("UnityTrackpadPlugin")] static extern void SetMouseScrollDeltaY(float value);

    static volatile bool quitAsked;

    static int Main(string[] args)
    {
        Queue<string> script = args.Length > 0 ? new Queue<string>(File.ReadAllLines(args[0])) : null;
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; quitAsked = true; };
        Host.RunStartMethods(Assembly.Load("Assembly-CSharp"));
        var clock = Stopwatch.StartNew();
        int waitFrames = 0;
        for (long frame = 1; !Host.HasQuit; frame++)
        {
            bool scrolled = false;
            while (waitFrames == 0 && script != null && script.Count > 0)
            {
                string line = script.Dequeue().Trim();
                try { Host.OnFrameThread(() => waitFrames = Run(line, ref scrolled)); }
                catch (Exception e) { Console.Error.WriteLine($"Script line failed: {line}: {e.Message}"); }
            }
            if (script != null && script.Count == 0 && waitFrames == 0)
            {
                script = null;
                quitAsked = true;
            }
            if (quitAsked)
            {
                quitAsked = false;
                Host.OnFrameThread(Application.Quit);
            }
            Host.Frame();
            if (scrolled) SetMouseScrollDeltaY(0);
            if (waitFrames > 0) waitFrames--;
            // Frames are paced at a fixed 60 a second against the wall clock, sleeping off any
            // time left over; the Unity player instead runs at the rate its vsync and target frame
            // rate settings give.
            long ahead = frame * 1000 / 60 - clock.ElapsedMilliseconds;
            if (ahead > 0) Thread.Sleep((int)ahead);
        }
        return 0;
    }

    /// <summary>Carries out one script line; returns the frames to wait before the next.</summary>
    static int Run(string line, ref bool scrolled)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return 0;
        switch (w[0])
        {
            case "wait": return int.Parse(w[1]);
            case "mouse": Mouse.current.position.Set(new Vector2(float.Parse(w[1]), float.Parse(w[2]))); break;
            case "left": Mouse.current.leftButton.Set(w[1] == "down"); break;
            case "right": Mouse.current.rightButton.Set(w[1] == "down"); break;
            case "key": Keyboard.current.Key(Enum.Parse<KeyCode>(w[1], true)).Set(w[2] == "down"); break;
            case "scroll":
                Mouse.current.scroll.Set(new Vector2(0, float.Parse(w[1])));
                SetMouseScrollDeltaY(float.Parse(w[1]));
                scrolled = true;
                break;
            case "pinch": SetMagnificationDelta(float.Parse(w[1])); break;
            case "pan": SetPanDelta(float.Parse(w[1]), float.Parse(w[2])); break;
            case "click": ExecuteEvents.Click(Find(string.Join(' ', w[1..]))); break;
            case "edit":
                // Names may hold spaces: the path is the longest run of words that names an object.
                for (int end = w.Length - 1; end > 1; end--)
                {
                    if (GameObject.Find(string.Join(' ', w[1..end])) is GameObject field)
                    {
                        ExecuteEvents.EndEdit(field, string.Join(' ', w[end..]));
                        return 0;
                    }
                }
                throw new ArgumentException($"No active object in {line}");
            case "quit": quitAsked = true; break;
            default: Console.Error.WriteLine($"Unknown script line: {line}"); break;
        }
        return 0;
    }

    static GameObject Find(string path) => GameObject.Find(path) ?? throw new ArgumentException($"no active object at {path}");
}
