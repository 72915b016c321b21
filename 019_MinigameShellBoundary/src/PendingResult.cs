/*
 * Static slots that keep a session and its result across scene loads. HasResult looks only at
 * Result, and Clear drops both.
 */
using UnityEngine;

namespace Minigame.Shell.Boundary
{
    /// <summary>
    /// ゲーム結果とセッションをシーン間で受け渡す静的ホルダ。
    /// </summary>
    public static class PendingResult
    {
        public static SessionResultBase Result { get; private set; }
        public static LauncherSession Session { get; private set; }
        public static bool HasResult => Result != null;

        public static void Set(LauncherSession session, SessionResultBase result)
        {
            Session = session;
            Result = result;
        }

        /// <summary>
        /// A result stored by an earlier Set stays paired with this new session until Set or Clear
        /// replaces it.
        /// </summary>
        public static void SetSessionOnly(LauncherSession session)
        {
            Session = session;
            // Result は触らない
        }

        public static void Clear()
        {
            Session = null;
            Result = null;
        }
    }
}
