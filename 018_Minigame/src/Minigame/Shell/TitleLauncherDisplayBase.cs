/*
 * Shows the player name, point balance and rank tier in a title-screen band when a launcher is
 * available, and hides the band otherwise. Start resolves the band and its three text fields, by
 * Inspector reference or by GameObject name. If LauncherProfile is already active, it shows the
 * band at once. If not, it hides the band and waits up to ten seconds for the PointEarner to
 * connect. A shown band holds placeholder dashes until a RefreshStatus reply fills in balance and
 * rank, plus the player name when the name field is empty. With no PointEarner in the scene,
 * nothing is waited for or fetched.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using PointSDK;
using Minigame.Shell.Boundary;

namespace Minigame.Shell
{
    /// <summary>
    /// Title UI 上のプレイヤー名 / ポイント / ランク表示 GameObject を、シーン上の独立配置要素
    /// として保持し、Launcher 起動時のみ表示・取得する共通実装。
    ///
    /// 本クラスは抽象クラスで、各ゲームが subclass を作って必要に応じて拡張する。
    ///
    /// Launcher 未起動時は帯を非表示にし、その後 Launcher に接続できた場合のみ表示する。
    /// </summary>
    public abstract class TitleLauncherDisplayBase : MonoBehaviour
    {
        [Tooltip("Launcher 起動時のみ表示する親 GameObject (帯背景 + 子テキスト群)。未割当なら名前 'LauncherInfoBand' で自動解決。Launcher 未起動時は SetActive(false)。")]
        [SerializeField] private GameObject launcherInfoBand;

        [Tooltip("名前表示のフォーマット。{0} = LauncherProfile.PlayerName")]
        [SerializeField] private string nameFormat = "{0}";

        [Tooltip("ポイント表示のフォーマット。{0} = balance (long)")]
        [SerializeField] private string pointFormat = "{0} pt";

        /// <summary>
        /// The format is called with rankTier and winStreak, or with a dash and 0 before data
        /// arrives.
        /// </summary>
        [Tooltip("ランク表示のフォーマット。{0} = rankTier (例 'B'), {1} = winStreak (int)")]
        [SerializeField] private string rankFormat = "Rank {0}";

        [SerializeField] private TMP_Text launcherNameText;
        [SerializeField] private TMP_Text launcherPointText;
        [SerializeField] private TMP_Text launcherRankText;

        // Launcher 接続確立待ち上限と RefreshStatus レスポンス待ち上限。
        private const float ConnectTimeoutSeconds = 10f;
        /// <summary>
        /// Both limits count down by unscaled delta time, so they keep running while the game is
        /// paused.
        /// </summary>
        private const float FetchTimeoutSeconds = 5f;

        private PointEarner pointEarner;

        private void Awake()
        {
            // Found once in Awake and shared by Start and both coroutines. When it is missing,
            // Start skips every connection wait and fetch.
            pointEarner = FindFirstObjectByType<PointEarner>();
        }

        private void Start()
        {
            ResolveRefs();

            if (LauncherProfile.IsActive)
            {
                ShowBand(LauncherProfile.PlayerName);
                if (pointEarner != null)
                {
                    StartCoroutine(FetchAndShowPoints());
                }
            }
            else
            {
                // Stand-alone 起動: 帯を非表示。
                if (launcherInfoBand != null)
                {
                    launcherInfoBand.SetActive(false);
                }
                // 後から Launcher に接続された場合に備え、ConnectTimeoutSeconds 上限で待つ。
                if (pointEarner != null)
                {
                    StartCoroutine(ShowWhenConnected());
                }
            }
        }

        private void ShowBand(string playerName)
        {
            if (launcherInfoBand != null)
            {
                launcherInfoBand.SetActive(true);
            }
            if (launcherNameText != null)
            {
                // An empty name clears the field, which later lets FetchAndShowPoints fill it from
                // the reply.
                launcherNameText.text = string.IsNullOrEmpty(playerName) ? "" : string.Format(nameFormat, playerName);
            }
            if (launcherPointText != null)
            {
                // The dashes mark values not fetched yet. FetchAndShowPoints replaces them only
                // when a reply arrives with usable data.
                launcherPointText.text = string.Format(pointFormat, "—");
            }
            if (launcherRankText != null)
            {
                launcherRankText.text = string.Format(rankFormat, "—", 0);
            }
        }

        private void ResolveRefs()
        {
            // 優先順位:
            //   1. Inspector で launcherInfoBand が assign 済なら使用
            //   2. Scene 内 GameObject を名前 'LauncherInfoBand' で探す
            if (launcherInfoBand == null)
            {
                // GameObject.Find returns only active objects, so a band that starts inactive has
                // to be assigned in the Inspector.
                GameObject band = GameObject.Find("LauncherInfoBand");
                if (band != null)
                {
                    launcherInfoBand = band;
                }
            }

            // 未割当の子要素テキスト参照を名前で解決する。
            if (launcherInfoBand != null)
            {
                if (launcherNameText == null)
                {
                    // Texts are searched only under the band, including inactive children.
                    launcherNameText = FindText(launcherInfoBand.transform, "LauncherNameText");
                }
                if (launcherPointText == null)
                {
                    launcherPointText = FindText(launcherInfoBand.transform, "LauncherPointText");
                }
                if (launcherRankText == null)
                {
                    launcherRankText = FindText(launcherInfoBand.transform, "LauncherRankText");
                }
            }
        }

        /// <summary>
        /// Returns the first TMP_Text whose own GameObject has exactly this name, or null when none
        /// match.
        /// </summary>
        private static TMP_Text FindText(Transform root, string name)
        {
            foreach (TMP_Text t in root.GetComponentsInChildren<TMP_Text>(true))
            {
                if (t.gameObject.name == name)
                {
                    return t;
                }
            }
            return null;
        }

        private IEnumerator ShowWhenConnected()
        {
            float remaining = ConnectTimeoutSeconds;
            // Example: at 60 fps the 10 s budget lasts about 600 frames. The loop also ends early
            // if the PointEarner is destroyed.
            while (remaining > 0f && pointEarner != null && !pointEarner.IsConnected)
            {
                remaining -= Time.unscaledDeltaTime;
                yield return null;
            }
            // Timing out or losing the PointEarner leaves the band hidden for the rest of this
            // scene.
            if (pointEarner == null || !pointEarner.IsConnected) yield break;
            ShowBand(LauncherProfile.PlayerName);
            yield return FetchAndShowPoints();
        }

        private IEnumerator FetchAndShowPoints()
        {
            // Launcher 未接続なら何もしない。
            float remaining = ConnectTimeoutSeconds;
            // Repeats the wait in ShowWhenConnected, because Start calls this directly when
            // LauncherProfile is active but the PointEarner may not be connected yet.
            while (remaining > 0f && pointEarner != null && !pointEarner.IsConnected)
            {
                remaining -= Time.unscaledDeltaTime;
                yield return null;
            }
            if (pointEarner == null)
            {
                yield break;
            }
            if (!pointEarner.IsConnected)
            {
                Debug.LogWarning("[TitleLauncherDisplay] Launcher 未接続のためポイント取得スキップ。");
                yield break;
            }

            bool gotStatus = false;
            GetPointsResponse status = null;
            // The callback sets locals captured by the closure, and the loop below polls them once
            // per frame.
            pointEarner.RefreshStatus(r =>
            {
                status = r;
                gotStatus = true;
            });

            float fetchTimeout = FetchTimeoutSeconds;
            // Waits at most 5 s. A reply that comes after the timeout still sets the flags, but
            // nothing reads them anymore.
            while (!gotStatus && fetchTimeout > 0f && pointEarner != null)
            {
                fetchTimeout -= Time.unscaledDeltaTime;
                yield return null;
            }

            // A negative balance leaves the dash placeholder in place.
            if (gotStatus && status != null && status.balance >= 0 && launcherPointText != null)
            {
                launcherPointText.text = string.Format(pointFormat, status.balance);
            }

            if (gotStatus && status != null && launcherRankText != null && !string.IsNullOrEmpty(status.rankTier))
            {
                launcherRankText.text = string.Format(rankFormat, status.rankTier, status.winStreak);
            }

            // pipe の playerName を取り込み、名前欄が空なら反映する。
            if (gotStatus && status != null && !string.IsNullOrEmpty(status.playerName))
            {
                // Updates the shared profile even when the name field already shows a name.
                LauncherProfile.CaptureFromPipe(status.playerName);
                // Only an empty field is filled, so a name already shown by ShowBand is never
                // overwritten.
                if (launcherNameText != null && string.IsNullOrEmpty(launcherNameText.text))
                {
                    launcherNameText.text = string.Format(nameFormat, LauncherProfile.PlayerName);
                }
            }
        }
    }
}
