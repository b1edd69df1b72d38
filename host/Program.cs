// The example that does the engine's part: boots the first scene, steps frames, turns typed commands into
// touches and keys, and prints what the screen shows. No game logic.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Debug.Output = Environment.GetEnvironmentVariable("HOST_LOG") == null ? TextWriter.Null : new StreamWriter(Environment.GetEnvironmentVariable("HOST_LOG")) { AutoFlush = true };
            PlayerPrefs.FilePath = args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "PlayerPrefs.json");
            Application.isEditor = true;
            StateServer.Start(10000);
            Scenes.Boot();
            EngineLoop.Run(0.5f);
            Console.WriteLine("Commands: wait SECONDS | click PATH | drag PATH TO_PATH | key NAME | network on|off | screen | quit");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                var argument = parts.Length > 1 ? parts[1] : "";
                switch (parts[0])
                {
                    case "wait":
                        EngineLoop.Run(float.Parse(argument, CultureInfo.InvariantCulture));
                        break;
                    case "click":
                        Console.WriteLine(Player.Click(argument) ? "clicked " + argument : "nothing to click at " + argument);
                        EngineLoop.Step();
                        break;
                    case "drag":
                        var ends = argument.Split(' ');
                        Console.WriteLine(ends.Length == 2 && Player.Drag(ends[0], ends[1]) ? "dragged " + argument : "nothing to drag at " + argument);
                        EngineLoop.Step();
                        break;
                    case "key":
                        if (!Player.Key(argument)) Console.WriteLine("no such key: " + argument);
                        EngineLoop.Step();
                        break;
                    case "network":
                        // The machine's network: off, neither the backend nor the match server answers.
                        GameSparks.Server.Backend.Reachable = GameSparks.Server.MatchServer.Reachable = argument != "off";
                        break;
                    case "screen":
                        foreach (var shown in Player.Screen()) Console.WriteLine(shown);
                        break;
                    case "quit":
                        return;
                    default:
                        Console.WriteLine("unknown command: " + parts[0]);
                        break;
                }
            }
        }
    }
}
