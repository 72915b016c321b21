/*
 * Game-local entry point to the shared feedback gate: Play, Stop and IsEnabled forward to it,
 * while Enabled is the flag read by the provider that BootController registers there.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

namespace ArcadePool3D.Flow.Feedback
{
    /// <summary>
    /// 演出 ON/OFF の入口。再生/停止は共有の FeedbackGate に委譲する。
    /// </summary>
    public static class FeedbackGate
    {
        /// <summary>false で本ゲームの演出を止める（BootController が共有ゲートの判定元として参照する）。</summary>
        public static bool Enabled = true;

        public static void Play(MMF_Player p) => FenmeLia.Shared.Views.FeedbackGate.Play(p);

        public static void Stop(MMF_Player p) => FenmeLia.Shared.Views.FeedbackGate.Stop(p);

        /// <summary>
        /// Reads the shared gate's state, not the Enabled field directly.
        /// </summary>
        public static bool IsEnabled => FenmeLia.Shared.Views.FeedbackGate.IsEnabled;
    }
}
