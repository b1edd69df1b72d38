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
            // With HOST_LOG set, the engine's log goes to that file and is flushed after every
            // write, so nothing is lost when the process stops; without it the log is discarded.
            Debug.Output = Environment.GetEnvironmentVariable("HOST_LOG") == null ? TextWriter.Null : new StreamWriter(Environment.GetEnvironmentVariable("HOST_LOG")) { AutoFlush = true };
            // The first command-line argument, if given, is the saved-preferences file; otherwise
            // PlayerPrefs.json in the working directory is used.
            PlayerPrefs.FilePath = args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "PlayerPrefs.json");
            Application.isEditor = true;
            StateServer.Start(10000);
            Scenes.Boot();
            // Half a second of frames runs before the first prompt, the same as typing "wait 0.5",
            // so the first scene has started before any input arrives.
            EngineLoop.Run(0.5f);
            Console.WriteLine("Commands: wait SECONDS | click PATH | drag PATH TO_PATH | touch PATH [DX DY] | lift PATH | key NAME | hold KEY | release KEY | axis NAME VALUE | network on|off | screen | quit");
            string line;
            // Input ends the session either by "quit" or by the end of standard input, when
            // ReadLine returns null.
            while ((line = Console.ReadLine()) != null)
            {
                // The split keeps at most two pieces, the command word and everything after it, so
                // arguments keep their inner spaces; for example "drag A B" gives "drag" and "A
                // B".
                var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                var argument = parts.Length > 1 ? parts[1] : "";
                switch (parts[0])
                {
                    case "wait":
                        // Parsing uses the invariant culture, so "0.5" means half a second under
                        // any locale, and AllowThousands also accepts "1,000"; an unparsable value
                        // prints a message and runs no frames.
                        if (float.TryParse(argument, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var seconds)) EngineLoop.Run(seconds);
                        else Console.WriteLine("not a number of seconds: " + argument);
                        break;
                    case "click":
                        // Each input command is followed by exactly one frame step, so the game
                        // sees the input before the next prompt; the printed text only reports
                        // whether Player found something at the path.
                        Console.WriteLine(Player.Click(argument) ? "clicked " + argument : "nothing to click at " + argument);
                        EngineLoop.Step();
                        break;
                    case "drag":
                        var ends = argument.Split(' ');
                        // The argument must be exactly two paths; otherwise Player.Drag is never
                        // called, because the && short-circuits, and the failure message is
                        // printed.
                        Console.WriteLine(ends.Length == 2 && Player.Drag(ends[0], ends[1]) ? "dragged " + argument : "nothing to drag at " + argument);
                        EngineLoop.Step();
                        break;
                    case "key":
                        if (!Player.Key(argument)) Console.WriteLine("no such key: " + argument);
                        EngineLoop.Step();
                        break;
                    case "touch":
                        var touch = argument.Split(' ');
                        float dx = 0, dy = 0;
                        // The offset is optional: "touch P" gives a null offset, and "touch P 5
                        // -3" gives Vector2(5, -3); with three words where either number fails to
                        // parse, only the message is printed and no frame is stepped. Two words,
                        // or more than three, fall through with a null offset and the path
                        // touch[0].
                        if (touch.Length == 3 && !(float.TryParse(touch[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dx) && float.TryParse(touch[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dy))) { Console.WriteLine("not an offset: " + argument); break; }
                        var offset = touch.Length == 3 ? new Vector2(dx, dy) : (Vector2?)null;
                        Console.WriteLine(Player.Touch(touch[0], offset) ? "touched " + argument : "nothing to touch at " + touch[0]);
                        EngineLoop.Step();
                        break;
                    case "lift":
                        Console.WriteLine(Player.Lift(argument) ? "lifted " + argument : "nothing to lift at " + argument);
                        EngineLoop.Step();
                        break;
                    case "hold":
                    case "release":
                        // "hold" and "release" share Player.Hold, which is told which one was
                        // typed by the flag (true for hold).
                        if (!Player.Hold(argument, parts[0] == "hold")) Console.WriteLine("no such key: " + argument);
                        EngineLoop.Step();
                        break;
                    case "axis":
                        var axis = argument.Split(' ');
                        // A wrong word count, a bad number and an axis Player rejects all print
                        // the same message; a frame is stepped in every case.
                        if (axis.Length != 2 || !float.TryParse(axis[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value) || !Player.Axis(axis[0], value)) Console.WriteLine("no such axis: " + argument);
                        EngineLoop.Step();
                        break;
                    case "network":
                        // The machine's network: off, neither the backend nor the match server answers.
                        GameSparks.Server.Backend.Reachable = GameSparks.Server.MatchServer.Reachable = argument != "off";
                        break;
                    case "screen":
                        // Like "network", "screen" only reports and does not advance the game.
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
