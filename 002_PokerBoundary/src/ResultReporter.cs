/*
 * Turns a finished poker session, or an exit notice, into JSON with Unity's JsonUtility and passes
 * the string to LauncherPost.Send. Both messages carry a type tag and the current UTC time in
 * round-trip ("o") format.
 */
using Minigame.Shell.Boundary;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Boundary
{
    public static class ResultReporter
    {
        /// <summary>
        /// BuildPayload reads both arguments without null checks, so session and result must be
        /// non-null here.
        /// </summary>
        public static void Report(LauncherSession session, SessionResult result)
        {
            var payload = JsonUtility.ToJson(BuildPayload(session, result));
            LauncherPost.Send(payload);
        }

        public static void ReportExit(LauncherSession session)
        {
            // Unlike Report, this tolerates a null session and sends an empty playerName instead.
            var payload = JsonUtility.ToJson(new ExitPayload
            {
                type = "poker-exit",
                playerName = session != null ? session.PlayerName : "",
                closedAt = System.DateTime.UtcNow.ToString("o")
            });
            LauncherPost.Send(payload);
        }

        /// <summary>
        /// JsonUtility only writes public fields of serializable classes, and the field names
        /// become the JSON keys.
        /// </summary>
        [System.Serializable]
        private class ResultPayload
        {
            public string type;
            public string playerName;
            public string mode;
            public int finalChips;
            public int gain;
            public int roundsPlayed;
            public string playedAt;
        }

        [System.Serializable]
        private class ExitPayload
        {
            public string type;
            public string playerName;
            public string closedAt;
        }

        private static ResultPayload BuildPayload(LauncherSession session, SessionResult result)
        {
            // Any LaunchMode other than Pvp is reported as "cpu".
            return new ResultPayload
            {
                type = "poker-result",
                playerName = session.PlayerName,
                mode = session.Mode == LaunchMode.Pvp ? "pvp" : "cpu",
                finalChips = result.FinalChips,
                gain = result.Gain,
                roundsPlayed = result.RoundsPlayed,
                playedAt = System.DateTime.UtcNow.ToString("o")
            };
        }
    }
}
