/*
 * Maps two chip animation events onto two MMF_Player slots set in the inspector, plus an optional
 * camera shake. The seat and amount in each event only feed the log line; which player runs
 * depends only on the event type. The shaker is looked up lazily and cached in cameraShake, so the
 * first shake resolves it and later shakes reuse it.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    /// <summary>
    /// Bet フェーズ中の chip 落下アニメ (ChipPlaceAnimBegin / ChipPlaceAnimEnd) 駆動コンポーネント。
    /// 各イベントで対応する MMF を再生し、設定に応じてカメラを揺らす。
    ///
    /// MMFeedback 構成例:
    ///   - (ChipPlaceAnimBegin) GameObject Active → chip prefab を spawn
    ///   - (ChipPlaceAnimBegin) chip を slot へ移動
    ///   - (ChipPlaceAnimEnd)   GameObject Inactive → chip 破棄
    /// </summary>
    [AddComponentMenu("Poker/State Components/Bet/Bet ChipAnimating State")]
    public sealed class BetChipAnimatingStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks")]
        [Tooltip("chip 落下開始時 (ChipPlaceAnimBegin 受信時) に再生する MMF_Player。\n例: 落下風切音、トレイル particle 起動など。")]
        [SerializeField] private MMF_Player mmfOnChipPlaceAnimBegin;
        [Tooltip("chip 着地完了時 (ChipPlaceAnimEnd 受信時) に再生する MMF_Player。\n例: 着地 SE、camera shake、pile bounce など。")]
        [SerializeField] private MMF_Player mmfOnChipPlaceAnimEnd;

        [Header("Camera Shake (chip 落下/着地時)")]
        [Tooltip("カメラシェイクに使う SimpleCameraShake。未設定なら Camera.main から自動探索。")]
        [SerializeField] private SimpleCameraShake cameraShake;
        [Tooltip("chip 落下開始時にカメラを揺らす (= ChipPlaceAnimBegin で Shake)。")]
        [SerializeField] private bool shakeOnChipBegin = true;
        [Tooltip("chip 着地完了時にカメラを揺らす (= ChipPlaceAnimEnd で Shake)。\nBegin と両方有効でも OK (落下開始+着地で 2 回揺れる)。")]
        [SerializeField] private bool shakeOnChipEnd = false;

        protected override void SubscribeAll()
        {
            Subscribe<ChipPlaceAnimBegin>(ev =>
            {
                Log($"ChipPlaceAnimBegin seat={ev.Seat} amount=${ev.Amount}");
                SafePlay(mmfOnChipPlaceAnimBegin);
                // The shake starts after the MMF and is gated per event by its own flag.
                if (shakeOnChipBegin) TryShake();
            });
            Subscribe<ChipPlaceAnimEnd>(ev =>
            {
                Log($"ChipPlaceAnimEnd seat={ev.Seat} amount=${ev.Amount}");
                SafePlay(mmfOnChipPlaceAnimEnd);
                if (shakeOnChipEnd) TryShake();
            });
        }

        /// <summary>
        /// Looks the shaker up only while the field is null, so a shaker set in the inspector wins.
        /// If Camera.main is missing or has no SimpleCameraShake, the call does nothing, and the
        /// lookup runs again on the next shake.
        /// </summary>
        private void TryShake()
        {
            if (cameraShake == null)
            {
                var cam = Camera.main;
                if (cam != null) cameraShake = cam.GetComponent<SimpleCameraShake>();
            }
            if (cameraShake != null) cameraShake.Shake();
        }
    }
}
