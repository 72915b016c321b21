using UnityEngine;

namespace Minigame.Shell.Boundary
{
    // 結果送信: 結果 JSON をログに出力する。
    public static class LauncherPost
    {
        public static void Send(string json)
        {
            // Results are only written to the log with a "[Launcher]" prefix; nothing else is
            // sent.
            Debug.Log("[Launcher] " + json);
        }
    } // class LauncherPost

} // namespace Minigame.Shell.Boundary
