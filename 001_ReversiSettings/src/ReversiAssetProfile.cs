/*
 * Holds the feature toggles, audio switches and performance values for one build variant as a
 * Unity asset, and keeps one active instance in a static property. LoadActive fills that property
 * once, either from the Resources asset named AssetProfile_DesktopDeluxe or, if that asset is
 * absent, from an empty in-memory instance with default field values. Later calls return the
 * cached result. Tests can swap the active instance with SetActiveForTests, and ResetActive clears
 * it so the next LoadActive loads again.
 */
using UnityEngine;

namespace Reversi.Settings
{
    [CreateAssetMenu(fileName = "ReversiAssetProfile", menuName = "Reversi/Asset Profile", order = 50)]
    public class ReversiAssetProfile : ScriptableObject
    {
        [Header("Localization")]
        [Tooltip("使用するフォント設定 (言語ごとの TMP_FontAsset 集約 SO)。\nWeb Lite は EN のみ、Desktop Deluxe は 5 言語全部。")]
        public SceneLanguageSettings languageSettings;
        public const string EditorOverridePrefKey = "Reversi.EditorVariantOverride";
        public const string EditorOverrideAuto = "Auto";
        public const string EditorOverrideLite = "Lite";
        public const string EditorOverrideDeluxe = "Deluxe";
        public static ReversiAssetProfile Active { get; private set; }
        public static ReversiAssetProfile LoadActive()
        {
            // Returns the cached profile, so the Resources lookup runs only while Active is null.
            if (Active != null) return Active;
            // The resource name is fixed, so this method always looks for the Desktop Deluxe asset
            // whatever the build.
            string resourceName = "AssetProfile_DesktopDeluxe";
            Active = Resources.Load<ReversiAssetProfile>(resourceName);
            // Without the asset, a fresh instance keeps every field default: all five toggles
            // true, renderScale 1.0 and maxParticleCount 100. Callers therefore never receive
            // null.
            if (Active == null)
            {
                Debug.LogWarning($"[ReversiAssetProfile] Resources/{resourceName}.asset が見つかりません。Fallback の空 profile を生成します。Editor で AssetProfile を Resources/ に配置してください。");
                Active = ScriptableObject.CreateInstance<ReversiAssetProfile>();
                Active.variantName = "FallbackDefault";
            }
            else
            {
                Debug.Log($"[ReversiAssetProfile] Loaded variant: {Active.variantName}");
            }
            return Active;
        }
        public static void SetActiveForTests(ReversiAssetProfile profile)
        {
            // Replaces the cached profile directly, so a later LoadActive returns this one without
            // touching Resources.
            Active = profile;
        }
        public static void ResetActive()
        {
            Active = null;
        }
        [Header("Profile Identity")]
        [Tooltip("Variant 名 (デバッグ表示用)。例: \"WebLite\", \"DesktopDeluxe\"")]
        public string variantName = "Default";
        [Tooltip("ロケール切替ボタンを表示するか。Web Lite では false (EN 固定)、Desktop Deluxe では true。")]
        public bool enableLanguageSwitcher = true;
        [Header("MMFeedbacks (Feel)")]
        [Tooltip("MMFeedbacks (particle / shake / HDR / camera) を有効化するか。\nWeb Lite=false: 全 MMF 呼び出しは NoOp で即 return。\nDesktop Deluxe=true: 全 MMF を通常再生。")]
        public bool enableMMFeedbacks = true;
        [Header("DOTween Animations")]
        [Tooltip("DOTween ベースのアニメーション (button scale, card flip, camera tween 等) を有効化するか。\n通常は両 variant で true。CPU 軽量なので Web でも残す方針。")]
        public bool enableDOTweenAnimations = true;
        [Header("Audio")]
        [Tooltip("BGM ループを有効化するか。Web Lite で帯域節約したい場合 false にする。")]
        public bool enableBGM = true;
        [Tooltip("SE (Hit/Stand/Card Deal 等) を有効化するか。通常は両 variant で true。")]
        public bool enableSE = true;
        [Header("Performance Tier")]
        [Tooltip("初期解像度倍率。Web Lite は 1.0 (CSS スケール任せ)、Desktop は 1.5 etc。")]
        [Range(0.5f, 2.0f)]
        public float renderScale = 1.0f;
        [Tooltip("最大同時 particle 数。MMFeedbacks 無効でも一部生 ParticleSystem は動くので別途上限。")]
        public int maxParticleCount = 100;
        [Header("Asset References (Phase 5 拡張用)")]
        [Tooltip("将来: AssetReference を持って Addressables で動的ロード。現状未使用。")]
        public string cardTextureSetAddress = "";
        [Tooltip("将来: 背景 prefab の Addressables アドレス。Web Lite は単色クォッド、Desktop は動画背景。")]
        public string backgroundPrefabAddress = "";
    }
}
