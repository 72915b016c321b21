/*
 * Holds one player name for the process. The first of Capture or CaptureFromPipe to supply a
 * usable name sets it, and later calls are ignored until Clear empties it.
 */
using UnityEngine;

namespace Minigame.Shell.Boundary
{
    // プレイヤー名のキャプチャ — 先着優先の静的スロット。
    public static class LauncherProfile
    {
        public static string PlayerName { get; private set; } = "";

        public static bool IsActive => !string.IsNullOrEmpty(PlayerName);

        /// <summary>起動パラメータからプレイヤー名を設定する。</summary>
        public static void Capture()
        {
            if (!string.IsNullOrEmpty(PlayerName)) return;
            // Each call re-reads the launch parameters, so a solo launch without a room also
            // generates a room code that is discarded here.
            var s = LauncherBridge.ReadSession();
            if (string.IsNullOrEmpty(s.PlayerName)) return;
            if (s.PlayerName == "Player") return;     // ReadSession 既定値はキャプチャしない
            if (s.PlayerName == "EditorPlayer") return; // Editor フォールバックはキャプチャしない
            PlayerName = s.PlayerName;
        }

        public static void CaptureFromPipe(string name)
        {
            if (!string.IsNullOrEmpty(PlayerName)) return;
            if (string.IsNullOrEmpty(name)) return;
            PlayerName = name;
        }

        public static void Clear()
        {
            PlayerName = "";
        }
    }
}
