// Stand-in for the Unity player: the first scene from the command line, screen and keyboard from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        var commands = new ConcurrentQueue<string>();
        // Unlike the Unity player, which reads screen and device input, this one takes its
        // commands as lines from standard input, read on a background thread. The loop takes at
        // most one line per call, and none while a wait is pending.
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) commands.Enqueue(line); }) { IsBackground = true }.Start();
        UnityPlayerLoop.Boot(Assembly.Load("Assembly-CSharp"), args);
        float waitUntil = 0f;
        UnityPlayerLoop.Run(() =>
        {
            if (Time.realtimeSinceStartup < waitUntil || !commands.TryDequeue(out var line)) return false;
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return false;
            string arg = parts.Length > 1 ? parts[1] : null, path = parts.Length > 1 ? line.Trim().Substring(parts[0].Length).Trim() : null;
            switch (parts[0])
            {
                case "click": UnityPlayerLoop.Click(path); break;
                case "drag":
                    var d = (parts.Length > 2 ? parts[2] : "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (d.Length == 2) UnityPlayerLoop.Drag(arg, float.Parse(d[0], CultureInfo.InvariantCulture), float.Parse(d[1], CultureInfo.InvariantCulture));
                    else Console.WriteLine("drag PATH DX DY");
                    break;
                case "hover": UnityPlayerLoop.Hover(path); break;
                case "type": UnityPlayerLoop.TypeText(arg, parts.Length > 2 ? parts[2] : ""); break;
                case "key":
                    if (Enum.TryParse<KeyCode>(arg, true, out var key)) UnityPlayerLoop.Key(key);
                    else Console.WriteLine($"Unknown key '{arg}'.");
                    break;
                case "pause": case "resume": UnityPlayerLoop.Pause(parts[0] == "pause"); break;
                case "plane": case "tap":
                    var n = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)[1..].Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                    if (parts[0] == "tap") Input.Tap(new Vector2(n[0], n[1]));
                    else UnityEngine.XR.ARFoundation.ARDevice.AddSurface(new Vector3(n[0], n[1], n[2]), n.Length > 4 ? new Vector2(n[3], n[4]) : new Vector2(1f, 1f));
                    break;
                case "wait": waitUntil = Time.realtimeSinceStartup + float.Parse(arg ?? "0", CultureInfo.InvariantCulture); break;
                case "send":
                    if (parts.Length > 2) { var m = parts[2].Split(' ', 2); UnityPlayerLoop.Send(arg, m[0], m.Length > 1 ? m[1] : null); }
                    break;
                case "tree": Console.WriteLine(UnityPlayerLoop.Tree(path)); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine($"Unknown command '{parts[0]}'. Commands: click PATH, drag PATH DX DY, hover PATH, type PATH TEXT, key KEYCODE, send PATH METHOD [ARG], wait SECONDS, pause, resume, plane X Y Z [WIDTH DEPTH], tap X Y, tree [PATH], quit"); break;
            }
            return false;
        });
        return 0;
    }
}
