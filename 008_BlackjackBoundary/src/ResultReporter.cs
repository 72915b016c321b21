/*
 * Turns the end of a session into JSON messages and passes them to LauncherPost.Send: either a
 * result message built from the session and its SessionResult, or an exit message. Each message
 * carries a type tag and a UTC timestamp in round-trip ("o") format.
 */
using System;
using Blackjack.Adapters;
using Minigame.Shell.Boundary;
using UnityEngine;

namespace Blackjack.Boundary
{
    public static class ResultReporter
    {
        public static void Report(LauncherSession session, SessionResult result)
        {
            LauncherPost.Send(JsonUtility.ToJson(BuildPayload(session, result)));
        }

        /// <summary>
        /// Accepts a null session and sends an empty player name in that case, unlike Report.
        /// </summary>
        public static void ReportExit(LauncherSession session)
        {
            LauncherPost.Send(JsonUtility.ToJson(new ExitPayload
            {
                type       = "blackjack-exit",
                playerName = session != null ? session.PlayerName : "",
                closedAt   = DateTime.UtcNow.ToString("o"),
            }));
        }

        /// <summary>
        /// Any mode other than Pvp is reported as "cpu".
        /// </summary>
        private static ResultPayload BuildPayload(LauncherSession session, SessionResult result)
        {
            return new ResultPayload
            {
                type        = "blackjack-result",
                playerName  = session.PlayerName,
                mode        = session.Mode == LaunchMode.Pvp ? "pvp" : "cpu",
                finalChips  = result.FinalChips,
                gain        = result.Gain,
                roundsPlayed = result.RoundsPlayed,
                playedAt    = DateTime.UtcNow.ToString("o"),
            };
        }

        /// <summary>
        /// JsonUtility writes the public fields of [Serializable] classes, so these field names
        /// become the JSON keys; renaming one changes the message.
        /// </summary>
        [Serializable]
        private class ResultPayload
        {
            public string type;
            public string playerName;
            public string mode;
            public int    finalChips;
            public int    gain;
            public int    roundsPlayed;
            public string playedAt;
        }

        [Serializable]
        private class ExitPayload
        {
            public string type;
            public string playerName;
            public string closedAt;
        }
    }
}
