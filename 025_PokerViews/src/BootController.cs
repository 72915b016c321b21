/*
 * Runs app start-up from one scene component. Awake sets the game identity, installs feature gates
 * from the asset profile, clears pending session and result state, and captures launch info. Start
 * then runs a coroutine that waits the optional splash time, waits for localization, forces
 * English when the profile turns off language switching, and preloads two string tables. It then
 * loads either the game scene or the title scene. Because Awake finishes before the coroutine
 * starts, the gates and cleared state are in place before any scene load.
 */
using System.Collections;
using System.Collections.Generic;
using Minigame.Shell;
using Minigame.Shell.Audio;
using Minigame.Shell.Boundary;
using FenmeLia.Shared.Views;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Poker.Views
{
    /// <summary>
    /// アプリ起動エントリ。シーンに 1 つ配置して使う。
    /// GameIdentity・機能ゲートを設定し、前回の残骸をクリアしてから
    /// locale / 文字列テーブルを準備し、Title または Game シーンへ遷移する。
    /// <para>
    /// 設定 (typical):
    /// <list type="number">
    ///   <item>Build Settings の Scene 0 に配置</item>
    ///   <item><see cref="minSplashSeconds"/> でスプラッシュ表示時間を定義（0 で即遷移）。</item>
    /// </list>
    /// </para>
    /// </summary>
    public sealed class BootController : MonoBehaviour
    {
        /// <summary>
        /// Passed unchanged to SceneRouter.Load, so it must match a scene name the router can load.
        /// </summary>
        [SerializeField] private string titleSceneName = "Title";

        [SerializeField] private string gameSceneName = "Game";

        [Tooltip("起動からシーン遷移までの最低待機時間 (秒)。\n0 で即遷移。アセットプリロード等で意図的に遅延させたい場合のみ > 0 にする。")]
        [SerializeField] private float minSplashSeconds;

        [Tooltip("このゲームの GameIdentity.asset を直接参照 (統合 Resources 同名衝突回避)。")]
        [SerializeField] private GameIdentity gameIdentity;

        private void Awake()
        {
            // A null reference leaves whatever identity was active before untouched.
            if (gameIdentity != null) GameIdentity.SetActive(gameIdentity);

            // profile で許可しない機能 (MMF / BGM / SE) を抑止。
            {
                var profile = PokerAssetProfile.LoadActive();
                // A missing profile turns every feature on; a feature is off only when a profile
                // exists and its flag is false.
                bool mmfOn = profile == null || profile.enableMMFeedbacks;
                bool bgmOn = profile == null || profile.enableBGM;
                bool seOn = profile == null || profile.enableSE;
                // The lambdas capture booleans computed once here, so later changes to the profile
                // asset do not reach the gates until Awake runs again.
                AudioGate.SetProviders(() => bgmOn, () => seOn);
                FenmeLia.Shared.Views.FeedbackGate.SetProvider(() => mmfOn);
            }

            // 前ゲームの残骸を排除し起動を決定論的にする。
            global::PendingSession.Set(null);
            // Together with the line above, this clears leftover handoff state, so a session only
            // exists again if BootRoutine sets it below.
            PendingResult.Clear();
            // 起動方法(クエリ mode=)をキャプチャ
            LauncherProfile.Capture();
            global::BootGate.MarkBooted();
        }

        private void Start()
        {
            StartCoroutine(BootRoutine());
        }

        private IEnumerator BootRoutine()
        {
            // Zero or a negative value skips the wait entirely.
            if (minSplashSeconds > 0f)
            {
                yield return new WaitForSeconds(minSplashSeconds);
            }
            // Finishing locale setup first means the first scene already sees the final locale and
            // loaded tables.
            yield return ForceWebLiteLocaleIfNeeded();
            // ロビーランチャー起動はセッション注入があれば直接対局へ (Title 省略)、無ければ通常起動 Title へ
            var session = LauncherBridge.ReadSession();
            var url = Application.absoluteURL ?? string.Empty;
            // Both conditions are needed: the URL must contain a mode query key as a plain
            // substring, and the session must have a room code. A mode key without a room code
            // still goes to Title.
            if ((url.Contains("?mode=") || url.Contains("&mode=")) && !string.IsNullOrEmpty(session.RoomCode))
            {
                // Stored for the game scene to pick up; on the Title path it stays null from
                // Awake.
                global::PendingSession.Set(session);
                SceneRouter.Load(gameSceneName);
                // Stops the routine here so the title load below does not also run.
                yield break;
            }
            SceneRouter.Load(titleSceneName);
        }

        private IEnumerator ForceWebLiteLocaleIfNeeded()
        {
            // Polls once per frame; the locale list and string tables are not touched until
            // initialisation is done.
            var initOp = LocalizationSettings.InitializationOperation;
            while (!initOp.IsDone) yield return null;

            // 言語切替が無効な profile では "en" locale に固定する。
            var profile = PokerAssetProfile.LoadActive();
            // With no profile, the locale chosen by the localization settings is kept.
            if (profile != null && !profile.enableLanguageSwitcher)
            {
                Locale enLocale = null;
                var locales = LocalizationSettings.AvailableLocales?.Locales;
                if (locales != null)
                    for (int i = 0; i < locales.Count; i++)
                        if (locales[i] != null && locales[i].Identifier.Code == "en") { enLocale = locales[i]; break; }
                // If no such locale exists, the selection is left unchanged and no error is
                // raised.
                if (enLocale != null)
                    LocalizationSettings.SelectedLocale = enLocale;
            }

            // The loaded table is not read here; the wait only ensures it is in the cache, and a
            // failed load is not checked because the loop ends on IsDone either way.
            var tableOp = LocalizationSettings.StringDatabase.GetTableAsync("PokerStrings");
            while (!tableOp.IsDone) yield return null;

            // QuickChatStrings table は起動時 warmup。
            // 発話時 sync 取得の主スレッド block を防ぐ。
            var qcOp = LocalizationSettings.StringDatabase.GetTableAsync("QuickChatStrings");
            while (!qcOp.IsDone) yield return null;
        }
    }
}
