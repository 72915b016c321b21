/*
 * Turns a finished reversi session, or the game closing, into a JSON message and hands it to
 * LauncherPost.Send. Report copies a LauncherSession and a ReversiSessionResult into a
 * serializable payload, and ReportExit sends a smaller exit record. Both stamp the current UTC
 * time in round-trip "o" format.
 */
using System;
using UnityEngine;
using Minigame.Shell.Boundary;

namespace Reversi.Boundary
{
    public static class ResultReporter
    {
        /// <summary>
        /// JsonUtility serializes only public fields of [Serializable] classes, so these payloads
        /// use fields rather than properties, and each field name becomes a JSON key.
        /// </summary>
        [Serializable]
        private class ResultPayload
        {
            public string type;
            public string playerName;
            public string result;
            public string myColor;
            public int blackCount;
            public int whiteCount;
            public int gamesWon;
            public int chips;
            public int gamesPlayed;
            public string playedAt;
        }

        [Serializable]
        private class ExitPayload
        {
            public string type;
            public string playerName;
            public string closedAt;
        }

        public static void Report(LauncherSession session, ReversiSessionResult result)
        {
            LauncherPost.Send(JsonUtility.ToJson(BuildPayload(session, result)));
        }

        public static void ReportExit(LauncherSession session)
        {
            // A null session still sends the exit message, with an empty player name.
            LauncherPost.Send(JsonUtility.ToJson(new ExitPayload
            {
                type = "reversi-exit",
                playerName = session != null ? session.PlayerName : "",
                closedAt = DateTime.UtcNow.ToString("o")
            }));
        }

        /// <summary>
        /// Unlike ReportExit, this dereferences session and result without null checks, so both
        /// must be non-null when Report is called.
        /// </summary>
        private static ResultPayload BuildPayload(LauncherSession session, ReversiSessionResult result)
        {
            return new ResultPayload
            {
                type = "reversi-result",
                playerName = session.PlayerName,
                result = result.Result,
                myColor = result.MyColor,
                blackCount = result.BlackCount,
                whiteCount = result.WhiteCount,
                gamesWon = result.GamesWon,
                chips = result.Chips,
                gamesPlayed = result.GamesPlayed,
                playedAt = DateTime.UtcNow.ToString("o")
            };
        }
    }
}
