/*
 * Holds one game variant's settings in a Unity asset: font settings, feature switches for feedback
 * effects, tweens and audio, render scale and a particle cap. A static cache, Active, holds the
 * profile for the whole game. LoadActive fills it from Resources on the first call and returns the
 * cached object after that. If the asset is missing, it creates an in-memory default instead.
 * Tests can put their own profile in the cache with SetActiveForTests, or clear it with
 * ResetActive so that the next LoadActive reads from Resources again.
 */
using UnityEngine;

namespace Blackjack
{
    /// <summary>
    /// Blackjack ゲーム専用のアセット/機能プロファイル ScriptableObject。
    /// Web Lite / Desktop Deluxe の variant ごとに 1 つの asset を用意し、
    /// 起動時に <see cref="LoadActive"/> で読み込まれる。
    /// </summary>
    [CreateAssetMenu(
        fileName = "BlackjackAssetProfile",
        menuName = "Blackjack/Asset Profile",
        order = 50)]
    public class BlackjackAssetProfile : ScriptableObject
    {
        /// <summary>
        /// The fallback instance built by LoadActive never assigns this reference, so anything
        /// reading it through that profile gets null.
        /// </summary>
        [Header("Localization")]
        [Tooltip("使用するフォント設定 (言語ごとの TMP_FontAsset 集約 SO)。\nWeb Lite は EN のみ、Desktop Deluxe は 5 言語全部。")]
        public SceneLanguageSettings languageSettings;

        // ============================================================
        // Editor 専用: variant を強制するための override
        //   PlayerPrefs key: "Blackjack.EditorVariantOverride"
        //   値: "Auto" | "Lite" | "Deluxe"
        // ============================================================
        public const string EditorOverridePrefKey = "Blackjack.EditorVariantOverride";
        public const string EditorOverrideAuto   = "Auto";
        public const string EditorOverrideLite   = "Lite";
        public const string EditorOverrideDeluxe = "Deluxe";
        /// <summary>
        /// アクティブな profile。Resources.Load で初回アクセス時にロード、以降キャッシュ。
        /// </summary>
        public static BlackjackAssetProfile Active { get; private set; }

        /// <summary>
        /// Active が未ロードなら Resources から AssetProfile_DesktopDeluxe を読み込む。
        /// 見つからない場合は空のフォールバック profile を生成する。
        /// </summary>
        public static BlackjackAssetProfile LoadActive()
        {
            // Unity's overloaded null check also treats a destroyed cached asset as null, so in
            // that case the profile is loaded again rather than returned.
            if (Active != null)
            {
                return Active;
            }

            string assetName;
            // The name is fixed, so this method always asks for the same asset whatever the
            // variant. Resources.Load takes the path under a Resources folder without the file
            // extension.
            assetName = "AssetProfile_DesktopDeluxe";

            // Resources.Load returns null when no asset has this name or the asset is not a
            // BlackjackAssetProfile; both cases fall through to the fallback below.
            Active = Resources.Load<BlackjackAssetProfile>(assetName);
            if (Active == null)
            {
                Debug.LogWarning($"[BlackjackAssetProfile] Resources/{assetName}.asset が見つかりません。Fallback の空 profile を生成します。Editor で AssetProfile を Resources/ に配置してください。");
                // The fallback keeps every field initializer: all feature switches true,
                // renderScale 1.0 and maxParticleCount 100. Only variantName is changed, so logs
                // show it is the fallback. It is cached like a loaded asset, so the warning
                // appears once until ResetActive is called.
                Active = ScriptableObject.CreateInstance<BlackjackAssetProfile>();
                Active.variantName = "FallbackDefault";
            }
            else
            {
                Debug.Log($"[BlackjackAssetProfile] Loaded variant: {Active.variantName}");
            }
            return Active;
        }

        /// <summary>
        /// Unit test or Editor preview 用にアクティブを手動セット可能。
        /// </summary>
        public static void SetActiveForTests(BlackjackAssetProfile profile)
        {
            // This replaces the cache directly and skips Resources. Passing null has the same
            // effect as ResetActive.
            Active = profile;
        }

        /// <summary>
        /// キャッシュクリア。テスト共通 cleanup 用。
        /// </summary>
        public static void ResetActive()
        {
            // The next LoadActive call loads the asset again, and logs a warning again if it is
            // still missing.
            Active = null;
        }
        [Header("Profile Identity")]
        [Tooltip("Variant 名 (デバッグ表示用)。例: \"WebLite\", \"DesktopDeluxe\"")]
        public string variantName = "Default";

        [Tooltip("ロケール切替ボタンを表示するか。Web Lite では false (EN 固定)、Desktop Deluxe では true。")]
        public bool enableLanguageSwitcher = true;

        // ============================================================
        // Feature Toggles
        // ============================================================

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

        // ============================================================
        // Performance Tiers
        // ============================================================

        [Header("Performance Tier")]
        [Tooltip("初期解像度倍率。Web Lite は 1.0 (CSS スケール任せ)、Desktop は 1.5 etc。")]
        [Range(0.5f, 2f)]
        public float renderScale = 1.0f;

        [Tooltip("最大同時 particle 数。MMFeedbacks 無効でも一部生 ParticleSystem は動くので別途上限。")]
        public int maxParticleCount = 100;

        // ============================================================
        // Asset References (各 variant で差し替え)
        // ============================================================

        [Header("Asset References (Phase 5 拡張用)")]
        [Tooltip("将来: AssetReference を持って Addressables で動的ロード。現状未使用。")]
        public string cardTextureSetAddress = "";

        [Tooltip("将来: 背景 prefab の Addressables アドレス。Web Lite は単色クォッド、Desktop は動画背景。")]
        public string backgroundPrefabAddress = "";
    }
}
