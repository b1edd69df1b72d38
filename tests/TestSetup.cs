using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts with an empty scene, a fresh clock and its own PlayerPrefs file; it waits on the clock and reads the screen.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest()
        {
            EngineLoop.Reset();
            // A new file per test, so one test's saved state never reaches another test.
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            // The file may never have been written.
            if (File.Exists(PlayerPrefs.FilePath)) File.Delete(PlayerPrefs.FilePath);
        }

        /// <summary>Steps frames until the condition holds.</summary>
        protected static void Until(Func<bool> condition, float seconds = 30f)
        {
            // The check runs before each step, so a condition that already holds costs no frame.
            for (float end = Time.time + seconds; !condition(); EngineLoop.Step())
                Assert.True(Time.time < end, "timed out");
        }

        /// <summary>Whether a screen line starts with the text ("path: text" or "[button] path").</summary>
        protected static bool Shows(string line)
        {
            return Player.Screen().Any(l => l.StartsWith(line));
        }

        /// <summary>Asserts that the screen shows a line starting with the text; the screen is the message when not.</summary>
        protected static void See(string line)
        {
            Assert.True(Shows(line), line + " is not on the screen:\n" + string.Join("\n", Player.Screen()));
        }
    }
}
