using UnityEngine;
using Poker.Adapters;

namespace Poker.Views
{
    /// <summary>
    /// Protects the server from stuck/idle Unity instances holding a session open.
    ///
    /// 1. Freeze watchdog: if Unity frame-to-frame real-time gap exceeds threshold
    ///    (default 8s, just above the ~6-9s ping timeout), the Unity process was
    ///    suspended (OS sleep, debugger pause, long GC, etc.) and the network loop
    ///    was also stopped. The session is abandoned directly.
    ///
    /// 2. AFK idle detection: no user game action for afkThresholdSec
    ///    (default 180s) ends the session. A value of 0 or less disables it.
    ///
    /// Focus loss is not a trigger; only a frame-gap freeze or extended AFK ends
    /// the session.
    /// </summary>
    public sealed class SessionGuard : MonoBehaviour
    {
        [Tooltip("フレーム間の実時間ギャップがこれを超えたら『Unity ループが停止していた』と判定 (秒)。\nサーバーの ping timeout (~6-9s) と同等以上にしておく。")]
        [SerializeField] private float freezeGapThresholdSec = 8f;

        [Tooltip("フォーカス中でもゲーム操作 (bet/hit/stand 等) がこの秒数無ければ AFK と判定して終了。\n0 以下なら AFK 検知を無効化。")]
        [SerializeField] private float afkThresholdSec = 180f;

        private IGameSession session;
        private float lastFrameRealtime;
        private bool hasLastFrame;
        private bool fired;

        // Bind to the active session. Rebind whenever the session is swapped.
        public void Bind(IGameSession session)
        {
            this.session = session;
            // Clearing hasLastFrame makes the next Update reseed the frame clock, so time before
            // this Bind never counts as a freeze.
            hasLastFrame = false;
            // Resetting fired lets the newly bound session be ended once on its own.
            fired = false;
        }

        void Update()
        {
            if (session == null || fired) return;

            // Real time keeps running while the process is suspended, unlike scaled game time, so
            // a suspension appears as one large gap on the first frame after resuming.
            float now = Time.realtimeSinceStartup;

            // First frame after Bind — seed lastFrameRealtime and skip detection.
            // Otherwise the gap since Awake/last bind would falsely trip a freeze.
            if (!hasLastFrame)
            {
                lastFrameRealtime = now;
                hasLastFrame = true;
                return;
            }

            float gap = now - lastFrameRealtime;
            // Stored before the checks so each gap measures only the latest frame interval.
            lastFrameRealtime = now;

            if (gap > freezeGapThresholdSec)
            {
                PokerLog.Warn($"[SessionGuard] freeze detected (frame gap {gap:F1}s > {freezeGapThresholdSec}s) → end session");
                EndSession();
                // Returning here keeps one frame from reporting both a freeze and AFK.
                return;
            }

            if (afkThresholdSec > 0f)
            {
                // Compared on the realtimeSinceStartup clock; e.g. last action at 100s and now
                // 290s gives 190s idle, past the 180s default.
                float idle = now - session.LastUserActionRealtime;
                if (idle > afkThresholdSec)
                {
                    PokerLog.Warn($"[SessionGuard] AFK detected (no action for {idle:F0}s > {afkThresholdSec}s) → end session");
                    EndSession();
                }
            }
        }

        // Direct Abandon for the watchdog's own trip (freeze or extended AFK).
        // Fires at most once per Bind.
        private void EndSession()
        {
            // Set before AbandonSession so Update stops checking even while the same session
            // remains bound.
            fired = true;
            session.AbandonSession();
        }
    }
}
