using UnityEngine;

namespace Poker
{
    /// <summary>
    /// Game 3 ルート SO — プラットフォーム別の挙動切替を集約する。
    ///
    /// Web Lite vs Desktop Deluxe の差は本 SO に集約されます:
    /// - Web Lite = 全 enable* フラグを false (MMF/DOTween/BGM/Language switcher off)
    /// - Desktop Deluxe = 全 enable* フラグを true
    ///
    /// PokerApp 起動時に Resources.Load で 1 度だけ読み込み、`PokerAssetProfile.Active` に保持。
    ///
    /// 「変更しやすさ最優先」原則に沿い、
    /// プラットフォームノウハウは本 SO に閉じ込める。
    /// </summary>
    [CreateAssetMenu(fileName = "PokerAssetProfile",
                     menuName = "Poker/Asset Profile", order = 50)]
    public class PokerAssetProfile : ScriptableObject
    {
        // ──────────────── Localization ────────────────
        [Header("Localization")]
        [Tooltip("使用するフォント設定 (言語ごとの TMP_FontAsset 集約 SO)。\n" +
                 "Web Lite は EN のみ、Desktop Deluxe は 5 言語全部。")]
        public SceneLanguageSettings languageSettings;

        // ──────────────── Profile Identity ────────────────
        [Header("Profile Identity")]
        [Tooltip("Variant 名 (デバッグ表示用)。例: \"WebLite\", \"DesktopDeluxe\"")]
        public string variantName = "Default";

        /// <summary>
        /// This only hides the switcher. Font coverage for other languages comes from
        /// languageSettings.
        /// </summary>
        [Tooltip("ロケール切替ボタンを表示するか。Web Lite では false (EN 固定)、Desktop Deluxe では true。")]
        public bool enableLanguageSwitcher = true;

        // ──────────────── MMFeedbacks (Feel) ────────────────
        [Header("MMFeedbacks (Feel)")]
        [Tooltip("MMFeedbacks (particle / shake / HDR / camera) を有効化するか。\n" +
                 "Web Lite=false: 全 MMF 呼び出しは NoOp で即 return。\n" +
                 "Desktop Deluxe=true: 全 MMF を通常再生。")]
        public bool enableMMFeedbacks = true;

        // ──────────────── DOTween ────────────────
        [Header("DOTween Animations")]
        [Tooltip("DOTween ベースのアニメーション (button scale, card flip, camera tween 等) を有効化するか。\n" +
                 "通常は両 variant で true。CPU 軽量なので Web でも残す方針。")]
        public bool enableDOTweenAnimations = true;

        // ──────────────── Audio ────────────────
        [Header("Audio")]
        [Tooltip("BGM ループを有効化するか。Web Lite で帯域節約したい場合 false にする。")]
        public bool enableBGM = true;

        [Tooltip("SE (Hit/Stand/Card Deal 等) を有効化するか。通常は両 variant で true。")]
        public bool enableSE = true;

        // ──────────────── Performance ────────────────
        [Header("Performance Tier")]
        [Tooltip("初期解像度倍率。Web Lite は 1.0 (CSS スケール任せ)、Desktop は 1.5 etc。")]
        [Range(0.5f, 2.0f)]
        public float renderScale = 1.0f;

        /// <summary>
        /// The limit is kept separate from enableMMFeedbacks because plain ParticleSystems still
        /// run when feedbacks are off.
        /// </summary>
        [Tooltip("最大同時 particle 数。MMFeedbacks 無効でも一部生 ParticleSystem は動くので別途上限。")]
        public int maxParticleCount = 100;

        // ──────────────── Asset Reference Conventions ────────────────
        [Header("Asset References (Phase 5 拡張用)")]
        [Tooltip("将来: AssetReference を持って Addressables で動的ロード。現状未使用。")]
        public string cardTextureSetAddress = "";

        [Tooltip("将来: 背景 prefab の Addressables アドレス。Web Lite は単色クォッド、Desktop は動画背景。")]
        public string backgroundPrefabAddress = "";

        // ──────────────── Active singleton ────────────────
        /// <summary>
        /// PokerApp 起動時に LoadActive() で読み込んだ AssetProfile。
        /// 静的アクセスから取得。
        /// </summary>
        public static PokerAssetProfile Active { get; private set; }

        /// <summary>
        /// 起動時のロード処理。PokerApp.Awake から呼ぶ。
        /// 読み込み済みなら既存の profile を返すため idempotent。
        /// </summary>
        public static PokerAssetProfile LoadActive()
        {
            // Once a profile is cached, later calls return it and skip the load and logging. The
            // cache is cleared only by ResetActive or replaced by SetActiveForTests.
            if (Active != null) return Active;

            // Resources/AssetProfile_<Variant>.asset を読む。今は DesktopDeluxe で固定。
            string assetName = "AssetProfile_DesktopDeluxe";
            // The asset name is fixed, so a light build still loads the desktop profile unless
            // that asset holds light values. Resources.Load returns null when no asset of this
            // type exists at this path.
            Active = Resources.Load<PokerAssetProfile>(assetName);
            if (Active == null)
            {
                Debug.LogWarning($"[PokerAssetProfile] Resources/{assetName}.asset が見つかりません。" +
                                 "Fallback の空 profile を生成します。" +
                                 "Editor で AssetProfile を Resources/ に配置してください。");
                // The fallback is a fresh instance with field defaults, so every enable flag is
                // true, renderScale is 1.0 and maxParticleCount is 100. That behaves as the full
                // build, not the light one. Its languageSettings is null, so readers of Active
                // must handle a missing font set.
                Active = ScriptableObject.CreateInstance<PokerAssetProfile>();
                // This marks the fallback so that it can be told apart from a loaded asset in
                // debug output.
                Active.variantName = "FallbackDefault";
            }
            else
            {
                Debug.Log($"[PokerAssetProfile] Loaded variant: {Active.variantName}");
            }
            return Active;
        }

        /// <summary>
        /// テスト用: 明示的に上書きする。
        /// </summary>
        public static void SetActiveForTests(PokerAssetProfile profile)
        {
            // This overwrites any cached profile, so LoadActive returns this one until
            // ResetActive. Passing null makes the next LoadActive load from Resources again.
            Active = profile;
        }

        public static void ResetActive()
        {
            // After this, the next LoadActive reads Resources again or builds a new fallback.
            Active = null;
        }

        /// <summary>
        /// EditorPrefs のキー。
        /// </summary>
        public const string EditorOverridePrefKey = "Poker.EditorVariantOverride";

        /// <summary>
        /// Editor で Variant を指定する値: "Auto" (既定) /
        /// "Lite" = Web Lite / "Deluxe" = Desktop Deluxe。
        /// </summary>
        public const string EditorOverrideAuto  = "Auto";
        public const string EditorOverrideLite  = "Lite";
        public const string EditorOverrideDeluxe = "Deluxe";
    }
}
