/*
 * Serializes end-of-match and exit events to JSON with Unity's JsonUtility and passes each string
 * to LauncherPost.Send. Report builds a result payload from the session and outcome, and
 * ReportExit builds a smaller exit payload. Both read GameIdentity.Active for the message type and
 * fall back to fixed billiards type strings when no identity is active. Both stamp the current UTC
 * time in round-trip ("o") format.
 */
using Minigame.Shell;
using Minigame.Shell.Boundary;
using Billiards.Shell;
using System;
using UnityEngine;

namespace Billiards.Boundary
{
    public static class ResultReporter
    {
        /// <summary>
        /// JsonUtility only writes public fields of a [Serializable] class, and the field names
        /// become the JSON keys, so renaming a field changes the message format.
        /// </summary>
        [Serializable]
        private class ResultPayload
        {
            public string type;
            public string playerName;
            public string mode;
            public string result;
            public int gain;
            public string playedAt;
        }

        [Serializable]
        private class ExitPayload
        {
            public string type;
            public string playerName;
            public string closedAt;
        }

        public static void Report(LauncherSession session, SessionResult result)
        {
            string json = JsonUtility.ToJson(BuildPayload(session, result));
            LauncherPost.Send(json);
        }

        public static void ReportExit(LauncherSession session)
        {
            var identity = GameIdentity.Active;
            string json = JsonUtility.ToJson(new ExitPayload
            {
                type = identity != null ? identity.exitMessageType : "billiards-exit",
                playerName = session != null ? session.PlayerName : "",
                closedAt = DateTime.UtcNow.ToString("o")
            });
            LauncherPost.Send(json);
        }

        /// <summary>
        /// Mode is "pvp" only when the session is non-null and set to LaunchMode.Pvp. A null
        /// session reports "solo" with an empty player name.
        /// </summary>
        private static ResultPayload BuildPayload(LauncherSession session, SessionResult result)
        {
            var identity = GameIdentity.Active;
            return new ResultPayload
            {
                type = identity != null ? identity.resultMessageType : "billiards-result",
                playerName = session != null ? session.PlayerName : "",
                mode = session != null && session.Mode == LaunchMode.Pvp ? "pvp" : "solo",
                result = result.LocalWon ? "win" : "lose",
                gain = result.Gain,
                playedAt = DateTime.UtcNow.ToString("o")
            };
        }
    }
}
