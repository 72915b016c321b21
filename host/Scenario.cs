using System;
using Colyseus;
using UnityEngine;

namespace Host
{
    /// <summary>Hands the scenario file to the game-server stand-in, whose room then runs on the frame loop.</summary>
    public static class Scenario
    {
        static bool pumping;

        public static void Use(string file)
        {
            ScenarioServer.Use(file);
            if (pumping) return;
            pumping = true;
            EngineLoop.Tick += () =>
            {
                try { ScenarioServer.Advance(Time.deltaTime); }
                catch (Exception e) { Debug.LogException(e); }
            };
        }
    }
}
