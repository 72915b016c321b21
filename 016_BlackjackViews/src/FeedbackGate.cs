/*
 * Static pass-through that forwards MMF_Player play and stop requests, the enabled flag and prefab
 * spawning to FenmeLia.Shared.Views.FeedbackGate, and holds no state of its own. Code in this
 * namespace can call these members directly, while playback still follows the shared gate's
 * setting.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

namespace Blackjack.Views
{
    /// <summary>
    /// MMF_Player 再生の窓口。処理は共有側の FeedbackGate に委譲する。
    /// </summary>
    public static class FeedbackGate
    {
        public static void Play(MMF_Player p)
        {
            FenmeLia.Shared.Views.FeedbackGate.Play(p);
        }

        public static void Stop(MMF_Player p)
        {
            FenmeLia.Shared.Views.FeedbackGate.Stop(p);
        }

        /// <summary>Feedback 再生の ON/OFF。</summary>
        public static bool IsEnabled => FenmeLia.Shared.Views.FeedbackGate.IsEnabled;

        /// <summary>
        /// prefab を指定位置に生成して再生する。
        /// </summary>
        public static GameObject PlayPrefab(
            GameObject prefab,
            Vector3 position,
            Quaternion rotation,
            Transform parent = null,
            bool autoPlayMMF = true)
        {
            // Every argument, including the null default parent and autoPlayMMF, is passed through
            // unchanged.
            return FenmeLia.Shared.Views.FeedbackGate.PlayPrefab(prefab, position, rotation, parent, autoPlayMMF);
        }
    }
}
