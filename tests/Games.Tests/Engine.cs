using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Games.Tests
{
    /// <summary>A fresh engine for each test: no objects, time at zero, PlayerPrefs in a file and a launcher pipe of the test's own, no rooms, no profile, an empty log.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string Dir = Directory.CreateTempSubdirectory("games-test-").FullName;

        protected EngineTest()
        {
            EngineLoop.Reset();
            PlayerPrefs.FilePath = Path.Combine(Dir, "prefs.json");
            // A pipe of the test's own, so no launcher running on this machine answers the scenes' Point SDK.
            Host.Build.PointPipe = "games-test-" + Guid.NewGuid().ToString("N");
            // A fresh process would start with no game-server rooms, no captured launcher profile and an empty log.
            Colyseus.ScenarioServer.Reset();
            Minigame.Shell.Boundary.LauncherProfile.Clear();
            lock (Debug.Lines) Debug.Lines.Clear();
        }

        /// <summary>Steps frames, letting real time pass too (pipes and sockets answer on their own threads),
        /// until the condition holds; tells whether it did within the time.</summary>
        protected static bool WaitFor(Func<bool> condition, float realSeconds = 10f)
        {
            var end = DateTime.UtcNow.AddSeconds(realSeconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                EngineLoop.Step();
                Thread.Sleep(5);
            }
            return true;
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
