/*
 * Builds and sends the JSON messages that report a roulette result or an exit to the launcher
 * through LauncherPost. Message type names and the chip baseline come from the active
 * GameIdentity, with fixed fallbacks when none is set.
 */
namespace Roulette.Views
{
    using Minigame.Shell;
    using Minigame.Shell.Boundary;
    using UnityEngine;

    /// <summary>
    /// ゲーム結果と終了の通知を一元化する。送信は LauncherPost 経由。
    /// </summary>
    public static class RouletteResultReporter
    {
        /// <summary>
        /// 結果 payload (JSON 文字列) を構築する。型名は <see cref="GameIdentity.resultMessageType"/> から取り、
        /// 収支は <see cref="GameIdentity.initialChips"/> を基準に算出する (負なら 0)。
        /// <see cref="GameIdentity.Active"/> が無い場合は fallback 値を使う。
        /// </summary>
        public static string BuildPayload(int finalChips, int roundsPlayed, string mode, string playerName)
        {
            var id = GameIdentity.Active;
            string type = id != null ? id.resultMessageType : "roulette-result";
            int initialChips = id != null ? id.initialChips : Roulette.Adapters.GameConstants.InitialChips;
            // Gain is clamped at zero: with a baseline of 1000, ending on 850 reports 0 and ending
            // on 1300 reports 300, while finalChips itself is sent unchanged.
            int gain = Mathf.Max(0, finalChips - initialChips);
            // Fields are written in a fixed order, and only playerName and mode pass through
            // Escape.
            return "{\"type\":\"" + type + "\",\"playerName\":\"" + Escape(playerName)
                + "\",\"mode\":\"" + Escape(mode) + "\",\"finalChips\":" + finalChips
                + ",\"gain\":" + gain + ",\"roundsPlayed\":" + roundsPlayed + "}";
        }

        /// <summary>ゲーム結果を launcher に送る。</summary>
        public static void Report(int finalChips, int roundsPlayed, string mode, string playerName)
        {
            LauncherPost.Send(BuildPayload(finalChips, roundsPlayed, mode, playerName));
        }

        /// <summary>終了通知を launcher に送る。型名は <see cref="GameIdentity.exitMessageType"/> から取る。</summary>
        public static void ReportExit()
        {
            var id = GameIdentity.Active;
            string type = id != null ? id.exitMessageType : "roulette-exit";
            LauncherPost.Send("{\"type\":\"" + type + "\"}");
        }

        /// <summary>
        /// Null or empty input becomes an empty string. Backslashes are doubled before quotes are
        /// escaped, so a"b becomes a\"b and the added backslash is not doubled again.
        /// </summary>
        private static string Escape(string s) => string.IsNullOrEmpty(s) ? "" : s.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
}
