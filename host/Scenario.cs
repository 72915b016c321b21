using System;
using Colyseus;
using UnityEngine;

namespace Host
{
    /// <summary>Hands the scenario file (if any) to the game-server stand-in, whose rooms and failed joins then run on the frame loop.</summary>
    public static class Scenario
    {
        public static void Use(string file)
        {
            if (file != null) ScenarioServer.Use(file);
            // Hooked again on each use: resetting the engine (as tests do) drops the frame loop's subscribers.
            EngineLoop.Tick -= Pump;
            EngineLoop.Tick += Pump;
        }

        static void Pump()
        {
            try { ScenarioServer.Advance(Time.deltaTime); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
