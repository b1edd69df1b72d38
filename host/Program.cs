// The example that does the engine's part: steps the frame loop and reads commands from standard input.
using System;
using System.Globalization;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                switch (parts[0])
                {
                    case "wait":
                        EngineLoop.Run(float.Parse(parts[1], CultureInfo.InvariantCulture));
                        Console.WriteLine($"time {Time.time:F2}");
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
