/*
 * Watches the bound session each frame and abandons it once, either when the real-time gap between
 * two frames exceeds freezeGapThresholdSec or when the session's last user action is older than
 * afkThresholdSec. Bind installs the session and clears both the frame baseline and the fired
 * flag, so each newly bound session can be ended once.
 */
using Blackjack.Adapters;
using UnityEngine;

namespace Blackjack.Views
{
    /// <summary>
    /// フレーム停止 (freeze) と無操作 (AFK) を検知してセッションを終了する。終了は 1 回のみ。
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

        public void Bind(IGameSession session)
        {
            this.session = session;
            hasLastFrame = false;
            fired = false;
        }

        private void Update()
        {
            if (session == null || fired) return;

            float now = Time.realtimeSinceStartup;
            // The first frame after Bind only records a baseline, so time spent before binding
            // never counts as a freeze.
            if (!hasLastFrame)
            {
                lastFrameRealtime = now;
                hasLastFrame = true;
                return;
            }

            // Example: frames at 10.0s and 19.5s give a gap of 9.5s, above the default 8s, so the
            // session ends.
            float gap = now - lastFrameRealtime;
            lastFrameRealtime = now;
            if (gap > freezeGapThresholdSec)
            {
                BlackjackLog.Log(string.Format("[SessionGuard] freeze detected (frame gap {0:F1}s > {1}s) → end session", gap, freezeGapThresholdSec));
                EndSession();
                // Returning here keeps the AFK branch from calling EndSession a second time in the
                // same frame.
                return;
            }

            if (afkThresholdSec > 0f)
            {
                // Example: a last action at 100s and now at 281s give an idle time of 181s, above
                // the default 180s, so the session ends.
                float idle = now - session.LastUserActionRealtime;
                if (idle > afkThresholdSec)
                {
                    BlackjackLog.Log(string.Format("[SessionGuard] AFK detected (no action for {0:F0}s > {1}s) → end session", idle, afkThresholdSec));
                    EndSession();
                }
            }
        }

        private void EndSession()
        {
            fired = true;
            session.AbandonSession();
        }
    }
}
