using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Games.Tests
{
    /// <summary>A fresh engine for each test: no objects, time at zero, PlayerPrefs in a file of the test's own.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string Dir = Directory.CreateTempSubdirectory("games-test-").FullName;

        protected EngineTest()
        {
            EngineLoop.Reset();
            PlayerPrefs.FilePath = Path.Combine(Dir, "prefs.json");
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
