/*
 * Asset that holds one variant's settings: a name shown for debugging and on/off switches for
 * feedback effects, background music and sound effects. It is created from the Slot/Asset Profile
 * menu, and every switch is on by default.
 */
using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// 配信 Variant ごとのプロファイル。
    /// MMFeedbacks の演出と Audio (BGM / SE) の有効/無効を保持する。
    /// </summary>
    [CreateAssetMenu(fileName = "SlotAssetProfile", menuName = "Slot/Asset Profile", order = 50)]
    public class SlotAssetProfile : ScriptableObject
    {
        [Tooltip("Variant 名 (デバッグ表示用)。例: \"WebLite\", \"DesktopDeluxe\"")]
        public string variantName = "Default";

        [Header("MMFeedbacks (Feel) = 演出 (音 + パーティクル)")]
        [Tooltip("false = 全 MMF 呼び出しが FeedbackGate で no-op (音もパーティクルも出ない)。Web Lite = false。")]
        public bool enableMMFeedbacks = true;

        [Header("Audio")]
        [Tooltip("BGM ループの可否 (AudioGate.BgmEnabled)。Web Lite で帯域節約したい場合 false。")]
        public bool enableBGM = true;
        [Tooltip("SE の可否 (AudioGate.SeEnabled)。")]
        public bool enableSE = true;
    }
}
