/*
 * Turns a finished session into JSON with Unity's JsonUtility and passes the string to
 * LauncherPost.Send. Report sends a result payload built from the session and result, while
 * ReportExit sends an exit notice, and both stamp the current UTC time in round-trip "o" format.
 */
using UnityEngine;
using Baccarat.Adapters;
using Minigame.Shell.Boundary;

namespace Baccarat.Boundary
{
    /// <summary>
    /// 게임 결과를 런처로 전송
    /// </summary>
    public static class ResultReporter
    {
        public static void Report(LauncherSession session, SessionResult result)
        {
            LauncherPost.Send(JsonUtility.ToJson(BuildPayload(session, result)));
        }

        public static void ReportExit(LauncherSession session)
        {
            // A null session is accepted here and produces an empty player name.
            string json = JsonUtility.ToJson(new ExitPayload
            {
                type = "baccarat-exit",
                playerName = session != null ? session.PlayerName : "",
                closedAt = System.DateTime.UtcNow.ToString("o")
            });
            LauncherPost.Send(json);
        }

        private static ResultPayload BuildPayload(LauncherSession session, SessionResult result)
        {
            // Both session and result must be non-null here, and any mode other than Pvp is
            // reported as "cpu".
            return new ResultPayload
            {
                type = "baccarat-result",
                playerName = session.PlayerName,
                mode = session.Mode == LaunchMode.Pvp ? "pvp" : "cpu",
                finalChips = result.FinalChips,
                gain = result.Gain,
                roundsPlayed = result.RoundsPlayed,
                playedAt = System.DateTime.UtcNow.ToString("o")
            };
        }

        /// <summary>
        /// JsonUtility writes only public fields of serializable types, so these field names become
        /// the JSON keys.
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
    }
}
