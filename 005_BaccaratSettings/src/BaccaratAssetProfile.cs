/*
 * A ScriptableObject that holds per-variant feature switches (language settings, feedback effects,
 * tween animations, audio, render scale, particle cap and asset addresses), plus a static cache
 * for the active instance. LoadActive fills the Active cache on its first call and returns the
 * cached instance after that. It loads the asset named "AssetProfile_DesktopDeluxe" from
 * Resources. If that asset is missing, it builds an unsaved in-memory instance instead.
 * SetActiveForTests and ResetActive overwrite or clear the cache, which changes what the next
 * LoadActive returns.
 */
using System;
using UnityEngine;
using Minigame.Shell.Settings;

namespace Baccarat.Settings
{
    /// <summary>
    /// Web / Desktop の差分を ScriptableObject で切り替えるプロファイル。
    ///
    /// 使い方:
    ///   - プロジェクト内に BaccaratAssetProfile を複数作成 (例: AssetProfile_WebLite, AssetProfile_DesktopDeluxe)
    ///   - 使用する profile を Resources/AssetProfile_DesktopDeluxe.asset として配置
    ///   - LoadActive() で起動時にロード + キャッシュ（Resources.Load は 1 回のみ）
    ///
    /// Resolution order:
    ///   1. Resources "AssetProfile_DesktopDeluxe" をロード
    ///   2. 無ければ empty fallback ("FallbackDefault") を生成
    /// </summary>
    [CreateAssetMenu(fileName = "BaccaratAssetProfile", menuName = "Baccarat/Asset Profile", order = 50)]
    public class BaccaratAssetProfile : ScriptableObject
    {
        // ===== Editor variant override =====
        /// <summary>Editor 用 variant override の EditorPrefs キー</summary>
        public const string EditorOverridePrefKey = "Baccarat.EditorVariantOverride";
        public const string EditorOverrideAuto = "Auto";
        public const string EditorOverrideLite = "Lite";
        public const string EditorOverrideDeluxe = "Deluxe";

        // ===== Singleton access =====
        /// <summary>起動中の active profile（一度ロードしたら cache）</summary>
        public static BaccaratAssetProfile Active { get; private set; }

        /// <summary>Resources からプロファイルをロード（一度だけ実行される）</summary>
        public static BaccaratAssetProfile LoadActive()
        {
            // Once Active is non-null, Resources is not touched again. This includes a fallback
            // instance, so the missing-asset warning appears only once until ResetActive clears
            // the cache.
            if (Active != null) return Active;

            // The resource name is fixed, so a Lite profile takes effect only if it is stored
            // under this same name, or if it is injected through SetActiveForTests.
            var name = "AssetProfile_DesktopDeluxe";
            Active = Resources.Load<BaccaratAssetProfile>(name);
            if (Active == null)
            {
                UnityEngine.Debug.LogWarning(
                    "[BaccaratAssetProfile] Resources/" + name + ".asset が見つかりません。" +
                    "Fallback の空 profile を生成します。Editor で AssetProfile を Resources/ に配置してください。");
                // CreateInstance leaves every field at its initializer value: all enable flags
                // true, renderScale 1.0, maxParticleCount 100, empty address strings, and
                // languageSettings null. Callers of the fallback must therefore tolerate a null
                // languageSettings.
                Active = ScriptableObject.CreateInstance<BaccaratAssetProfile>();
                Active.variantName = "FallbackDefault";
            }
            else
            {
                UnityEngine.Debug.Log("[BaccaratAssetProfile] Loaded variant: " + Active.variantName);
            }
            return Active;
        }

        /// <summary>テスト用: 強制的に任意の profile を active にする</summary>
        public static void SetActiveForTests(BaccaratAssetProfile profile)
        {
            // This skips loading entirely. Passing null has the same effect as ResetActive: the
            // next LoadActive call reads from Resources again.
            Active = profile;
        }

        /// <summary>テスト用: cache をクリアして再ロード可能にする</summary>
        public static void ResetActive()
        {
            // This only clears the cache and does not reload; the reload happens lazily on the
            // next LoadActive call.
            Active = null;
        }

        // ===== Profile data =====
        [Header("Profile Identity")]
        [Tooltip("Variant 名 (デバッグ表示用)。例: \"WebLite\", \"DesktopDeluxe\"")]
        public string variantName = "Default";

        [Header("Localization")]
        [Tooltip("使用するフォント設定 (言語ごとの TMP_FontAsset 集約 SO)。\n" +
                 "Web Lite は EN のみ、Desktop Deluxe は 5 言語全部。")]
        public SceneLanguageSettings languageSettings;

        [Tooltip("ロケール切替ボタンを表示するか。Web Lite では false (EN 固定)、Desktop Deluxe では true。")]
        public bool enableLanguageSwitcher = true;

        [Header("MMFeedbacks (Feel)")]
        [Tooltip("MMFeedbacks (particle / shake / HDR / camera) を有効化するか。\n" +
                 "Web Lite=false: 全 MMF 呼び出しは NoOp で即 return。\n" +
                 "Desktop Deluxe=true: 全 MMF を通常再生。")]
        public bool enableMMFeedbacks = true;

        [Header("DOTween Animations")]
        [Tooltip("DOTween ベースのアニメーション (button scale, card flip, camera tween 等) を有効化するか。\n" +
                 "通常は両 variant で true。CPU 軽量なので Web でも残す方針。")]
        public bool enableDOTweenAnimations = true;

        [Header("Audio")]
        [Tooltip("BGM ループを有効化するか。Web Lite で帯域節約したい場合 false にする。")]
        public bool enableBGM = true;

        [Tooltip("SE (Hit/Stand/Card Deal 等) を有効化するか。通常は両 variant で true。")]
        public bool enableSE = true;

        [Header("Performance Tier")]
        [Tooltip("初期解像度倍率。Web Lite は 1.0 (CSS スケール任せ)、Desktop は 1.5 etc。")]
        [Range(0.5f, 2f)]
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
