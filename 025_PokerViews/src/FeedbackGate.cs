/*
 * Forwards play, stop, the enabled flag and prefab spawning unchanged to the shared views
 * FeedbackGate of the same name. The global:: prefix is needed because this class has the same
 * simple name, so callers in this namespace get the shared behavior without the full path.
 */
using UnityEngine;

namespace Poker.Views
{
    public static class FeedbackGate
    {
        public static void Play(MoreMountains.Feedbacks.MMF_Player p) =>
            global::FenmeLia.Shared.Views.FeedbackGate.Play(p);

        public static void Stop(MoreMountains.Feedbacks.MMF_Player p) =>
            global::FenmeLia.Shared.Views.FeedbackGate.Stop(p);

        public static bool IsEnabled => global::FenmeLia.Shared.Views.FeedbackGate.IsEnabled;

        public static GameObject PlayPrefab(
            GameObject prefab,
            Vector3 position,
            Quaternion rotation,
            Transform parent = null,
            bool autoPlayMMF = true) =>
            global::FenmeLia.Shared.Views.FeedbackGate.PlayPrefab(prefab, position, rotation, parent, autoPlayMMF);
    }
}
