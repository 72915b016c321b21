/*
 * Runs the boot step. Awake sets the game identity, marks boot done, turns feedback, BGM and SE on
 * or off from the asset profile, clears pending session and result data, and captures the launcher
 * profile. Start then runs a coroutine that can wait a splash time and prepares localization.
 * Finally it loads either the game scene, handing over the launcher session, or the title scene.
 */
using System.Collections;
using Minigame.Shell;
using Minigame.Shell.Audio;
using Minigame.Shell.Boundary;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace Blackjack.Views
{
    public sealed class BootController : MonoBehaviour
    {
        [SerializeField] private string titleSceneName = "Title";
        [SerializeField] private string gameSceneName = "Game";
        [Tooltip("起動からシーン遷移までの最低待機時間 (秒)。\n0 で即遷移。アセットプリロード等で意図的に遅延させたい場合のみ > 0 にする。")]
        [SerializeField] private float minSplashSeconds = 0f;

        [Tooltip("このゲームの GameIdentity.asset を直接参照 (統合 Resources 同名衝突回避)。\n統合 ProjectFenmeLia では 6 ゲームの GameIdentity が同名 Resources パスに同居するため、Boot で自分の identity を明示設定して曖昧な Resources.Load を上書きする。")]
        [SerializeField] private GameIdentity gameIdentity;

        private void Awake()
        {
            // 統合ビルドでの GameIdentity 衝突回避 + identity 確実セット。
            if (gameIdentity != null)
            {
                // With no identity assigned, the active identity is left as it was.
                GameIdentity.SetActive(gameIdentity);
            }

            // BootGate.MarkBooted は AssetProfile load より前に呼ぶ。
            BootGate.MarkBooted();

            // profile から MMF / BGM / SE の有効フラグを読み、各 gate に provider を設定する。
            var profile = BlackjackAssetProfile.LoadActive();
            // A missing profile turns every feature on. The flags are locals never reassigned, so
            // the providers keep returning the values read here.
            bool mmfOn = profile == null || profile.enableMMFeedbacks;
            bool bgmOn = profile == null || profile.enableBGM;
            bool seOn = profile == null || profile.enableSE;
            AudioGate.SetProviders(() => bgmOn, () => seOn);
            FenmeLia.Shared.Views.FeedbackGate.SetProvider(() => mmfOn);

            // 前プレイの値を引きずらないように、PendingSession / PendingResult を起動時点で初期化する。
            PendingSession.Set(null);
            PendingResult.Clear();

            LauncherProfile.Capture();
        }

        private void Start() => StartCoroutine(BootRoutine());

        private IEnumerator BootRoutine()
        {
            // 演出したい場合は minSplashSeconds を Inspector で > 0 にする。
            if (minSplashSeconds > 0f) yield return new WaitForSeconds(minSplashSeconds);

            // Localization is settled before any scene load, so the next scene starts with the
            // chosen locale and its tables already loaded.
            yield return ForceWebLiteLocaleIfNeeded();

            // URL に mode が付いていて RoomCode がある場合は直接 GameScene に PendingSession を渡す。
            // それ以外は TitleScene へ。
            var s = LauncherBridge.ReadSession();
            string url = Application.absoluteURL ?? "";
            // Both conditions must hold: a mode query parameter in first or later position, and a
            // non-empty room code. A URL with mode but no room code still goes to the title scene.
            // The ?? guards a null URL.
            if ((url.Contains("?mode=") || url.Contains("&mode=")) && !string.IsNullOrEmpty(s.RoomCode))
            {
                PendingSession.Set(s);
                SceneRouter.Load(gameSceneName);
                // Stops here so the title load below does not also run.
                yield break;
            }
            SceneRouter.Load(titleSceneName);
        }

        // 言語切替が無効な profile では、保存済み言語設定に関わらず English に強制する。
        // その後、使用する StringTable を preload しておく。
        private IEnumerator ForceWebLiteLocaleIfNeeded()
        {
            // Waits for initialization before the code touches AvailableLocales or SelectedLocale.
            var initOp = LocalizationSettings.InitializationOperation;
            while (!initOp.IsDone) yield return null;

            var profile = BlackjackAssetProfile.LoadActive();
            if (profile != null && !profile.enableLanguageSwitcher)
            {
                UnityEngine.Localization.Locale en = null;
                var locales = LocalizationSettings.AvailableLocales?.Locales;
                if (locales != null)
                {
                    foreach (var loc in locales)
                    {
                        if (loc == null) continue;
                        // Only the exact code "en" matches, so a locale coded "en-US" is not
                        // picked. If none matches, the selected locale is left unchanged.
                        if (loc.Identifier.Code == "en") { en = loc; break; }
                    }
                }
                if (en != null)
                {
                    LocalizationSettings.SelectedLocale = en;
                }
            }

            // The two tables load one after the other, polling once per frame. The results are not
            // kept; the loads only make the tables ready before the scene switch.
            var tableOp = LocalizationSettings.StringDatabase.GetTableAsync("BlackjackStrings");
            while (!tableOp.IsDone) yield return null;
            var qcOp = LocalizationSettings.StringDatabase.GetTableAsync("QuickChatStrings");
            while (!qcOp.IsDone) yield return null;
        }
    }
}
