/*
 * Runs once at startup to prepare shared state and then choose the first real scene. Awake fixes
 * the active game identity, gives the audio and feedback gates their on/off providers from the
 * asset profile, clears any pending session and result, and marks boot as done. Start then runs a
 * coroutine that may wait for a minimum splash time, waits for Localization, may force English,
 * and preloads two string tables. Only after that does it route to the Game scene (with the
 * launcher session attached) or to the Title scene.
 */
using System.Collections;
using Minigame.Shell;
using Minigame.Shell.Audio;
using Minigame.Shell.Boundary;
using Reversi.Settings;
using FenmeLia.Shared.Views;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace Reversi.Shell
{
    /// <summary>
    /// 起動用 Boot Scene — PendingSession / PendingResult をクリアし、
    /// URL に ?mode= があり launcher session にルームコードがあれば
    /// PendingSession を経由して Game Scene へ、なければ Title へ遷移する。
    ///
    /// BootGate.MarkBooted() は常に呼ぶ (起動経路に ?mode= が無い場合でも)。
    /// </summary>
    public sealed class BootController : MonoBehaviour
    {
        /// <summary>
        /// The wait only happens when the value is strictly above zero, so zero or a negative value
        /// skips it.
        /// </summary>
        [Tooltip("起動からシーン遷移までの最低待機時間 (秒)。\n" +
                 "0 で即遷移。アセットプリロード等で意図的に遅延させたい場合のみ > 0 にする。")]
        [SerializeField] private float minSplashSeconds;

        [Tooltip("このゲームの GameIdentity.asset を直接参照 (統合 Resources 同名衝突回避)。")]
        [SerializeField] private GameIdentity gameIdentity;

        [SerializeField] private string titleSceneName = "Title";
        [SerializeField] private string gameSceneName = "Game";

        private void Awake()
        {
            // Start より先に GameIdentity を確定させる。
            if (gameIdentity != null) GameIdentity.SetActive(gameIdentity);

            // トグル束の Gate 注入。Boot が最初に走るので、Title/Game で加算される
            // SE/BGM/MMF 再生はこの瞬間には未発生。
            // profile 欠如時は従来通り常時再生。
            var profile = ReversiAssetProfile.LoadActive();
            // Each flag is true when no profile exists; the values are read once here, so the
            // lambdas below keep returning these captured values even if the profile changes
            // later.
            bool mmfOn = profile == null || profile.enableMMFeedbacks;
            bool bgmOn = profile == null || profile.enableBGM;
            bool seOn = profile == null || profile.enableSE;
            AudioGate.SetProviders(() => bgmOn, () => seOn);
            FenmeLia.Shared.Views.FeedbackGate.SetProvider(() => mmfOn);

            // The session is cleared first so the Title route starts with none; only the launcher
            // branch in BootRoutine sets it again.
            PendingSession.Set(null);
            PendingResult.Clear();
            LauncherProfile.Capture();
            BootGate.MarkBooted();
        }

        /// <summary>
        /// Start runs after Awake, so the identity and gates are already set before any routing
        /// work begins.
        /// </summary>
        private void Start() => StartCoroutine(BootRoutine());

        private IEnumerator BootRoutine()
        {
            if (minSplashSeconds > 0f)
                yield return new WaitForSeconds(minSplashSeconds);

            // Localization の初期化を待ってから Locale を固定し、Table をプリロードする。
            yield return ForceWebLiteLocaleIfNeeded();

            // The session is read after the localization wait, just before the routing decision.
            var launcherSession = LauncherBridge.ReadSession();
            // launcher / QRスキャン経由のURLでゲームを直接開いたか。
            // 判定は window.location.href（Application.absoluteURL）のみ。
            string absUrl = Application.absoluteURL ?? "";
            // Both checks must hold. For example, a query of "?lang=ja&mode=x" matches through
            // "&mode=", but an empty RoomCode still sends the player to Title.
            bool viaLauncher = (absUrl.Contains("?mode=") || absUrl.Contains("&mode="))
                               && !string.IsNullOrEmpty(launcherSession.RoomCode);
            if (viaLauncher)
            {
                // This is the only place where PendingSession gets a non-null value during boot.
                PendingSession.Set(launcherSession);
                SceneRouter.Load(gameSceneName);
            }
            else
            {
                SceneRouter.Load(titleSceneName);
            }
        }

        /// <summary>
        /// 言語切替が無効 (ReversiAssetProfile.enableLanguageSwitcher が false) のとき既定言語を en に固定する。
        /// その後 ReversiStrings / QuickChatStrings の Table ロードを待つ。
        /// </summary>
        private IEnumerator ForceWebLiteLocaleIfNeeded()
        {
            // AvailableLocales and SelectedLocale are only used after this operation completes.
            var initOp = LocalizationSettings.InitializationOperation;
            while (!initOp.IsDone) yield return null;

            var profile = ReversiAssetProfile.LoadActive();
            // A missing profile counts as "switcher enabled", so the locale is left untouched.
            // This is the opposite of the audio flags, which default to on.
            if (profile != null && !profile.enableLanguageSwitcher)
            {
                Locale enLocale = null;
                var locales = LocalizationSettings.AvailableLocales?.Locales;
                if (locales != null)
                    for (int i = 0; i < locales.Count; i++)
                        if (locales[i] != null && locales[i].Identifier.Code == "en")
                        { enLocale = locales[i]; break; }
                // If no locale has the code "en", the current selection stays as it is, with no
                // error.
                if (enLocale != null)
                    LocalizationSettings.SelectedLocale = enLocale;
            }

            // The two tables load one after the other, and the scene load in BootRoutine waits for
            // both.
            var tableOp = LocalizationSettings.StringDatabase.GetTableAsync("ReversiStrings");
            while (!tableOp.IsDone) yield return null;

            var qcOp = LocalizationSettings.StringDatabase.GetTableAsync("QuickChatStrings");
            while (!qcOp.IsDone) yield return null;
        }
    }
}
