using MoreMountains.Feedbacks;
using UnityEngine;

namespace Reversi.Shell
{
    /// <summary>
    /// MMF Player/Prefab 再生の単一ゲート。判定ロジックは <see cref="FenmeLia.Shared.Views.FeedbackGate"/>
    /// に転送し、本クラスは Reversi アセットプロファイル
    /// (<see cref="Settings.ReversiAssetProfile.enableMMFeedbacks"/>) から描画ON/OFFを渡すだけの薄い委譲層。
    /// Gate 注入は <see cref="BootController"/> が担う。
    /// </summary>
    public static class FeedbackGate
    {
        /// <summary>
        /// Every call forwards to the shared gate, whose provider BootController sets in Awake;
        /// calls before that use whatever default the shared gate has.
        /// </summary>
        public static void Play(MMF_Player p) => FenmeLia.Shared.Views.FeedbackGate.Play(p);
        public static void Stop(MMF_Player p) => FenmeLia.Shared.Views.FeedbackGate.Stop(p);

        public static bool IsEnabled => FenmeLia.Shared.Views.FeedbackGate.IsEnabled;

        /// <summary>
        /// The prefab is still instantiated when feedbacks are off; autoPlayMMF only decides
        /// whether its players start.
        /// </summary>
        public static GameObject PlayPrefab(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null, bool autoPlayMMF = true)
            => FenmeLia.Shared.Views.FeedbackGate.PlayPrefab(prefab, position, rotation, parent, autoPlayMMF);
    }
}
