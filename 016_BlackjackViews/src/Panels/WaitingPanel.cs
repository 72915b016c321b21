/*
 * Each frame, picks one of five display states from the bound session and shows the matching
 * waiting indicator. ResolveState reads the game phase, the bet lock flag, the connection flag and
 * the other-player count. Only a change reaches SetState, which toggles panelRoot, switches the
 * per-state roots, writes the texts, plays the entry feedback and restarts the dot cycle. While a
 * visible state holds, UpdateDynamicText refreshes the sub text and appends cycling dots. Bind
 * only stores the session, and Unbind or OnDestroy force Hidden.
 */
using Blackjack.Adapters;
using Blackjack.Logic;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;

namespace Blackjack.Views.Panels
{
    /// <summary>
    /// IGameSession の状態から「待機中か」を判定し、現段階を表示するピュアビュー。
    /// 遷移判断はゲーム側の状態 + ネット情報から行う — 演出トリガーで状態遷移しない。
    /// 状態ごとに見出し / 補足テキスト / MMF を切り替える (演出コンポーネント単体では状態区別を持たない)。
    /// </summary>
    public sealed class WaitingPanel : MonoBehaviour, IGamePanel
    {
        public enum State { Hidden, Loading, Matchmaking, Ready, BetLocked }

        /// <summary>
        /// A null root means only the shared panelRoot shows for that state. A key is used only
        /// when its lookup yields a non-empty string that differs from the key itself.
        /// </summary>
        [System.Serializable]
        public class StateConfig
        {
            [Tooltip("この状態用の root GameObject (空なら panelRoot 全体を使う)")]
            public GameObject root;
            [Tooltip("この状態に入った瞬間に再生する MMF (フェードイン等)")]
            public MMF_Player enterFeedbacks;
            [Tooltip("見出しテキスト (raw)。headlineKey が空ならこれを使用。例: NOW LOADING, MATCHMAKING...")]
            public string headline = "";
            [Tooltip("補足テキスト (raw)。subTextKey が空ならこれを使用。{0} = OtherPlayers 数, {1} = roomCode 等を埋める想定")]
            public string subText = "";
            [Tooltip("見出しテキストの Localization key (例: waiting_loading)。空なら raw headline を使う。")]
            public string headlineKey = "";
            [Tooltip("補足テキストの Localization key (例: waiting_loading_sub)。空なら raw subText を使う。")]
            public string subTextKey = "";
        }

        [Header("Roots")]
        [Tooltip("WaitingPanel 全体の root (Hidden 以外で SetActive)")]
        [SerializeField] GameObject panelRoot;

        [Header("Texts (各状態で書き換える共有テキスト)")]
        [SerializeField] TMP_Text headlineText;
        [SerializeField] TMP_Text subText;

        [Header("Loading dots animation")]
        [SerializeField] bool animateDots = true;
        [Tooltip("ドット切替間隔 (秒)")]
        [SerializeField] float dotInterval = 0.5f;
        [Tooltip("最大ドット数")]
        [SerializeField] int maxDots = 3;

        [Header("State configs")]
        [SerializeField] StateConfig loadingConfig = new StateConfig
        {
            headline = "NOW LOADING",
            subText = "",
            headlineKey = "waiting_loading",
            subTextKey = "waiting_loading_sub",
        };
        [SerializeField] StateConfig matchmakingConfig = new StateConfig
        {
            headline = "MATCHMAKING",
            subText = "Waiting for players...",
            headlineKey = "waiting_matchmaking",
            subTextKey = "waiting_matchmaking_sub",
        };
        [SerializeField] StateConfig readyConfig = new StateConfig
        {
            headline = "READY",
            subText = "Starting...",
            headlineKey = "waiting_ready",
            subTextKey = "waiting_ready_sub",
        };
        [Tooltip("自分のベットを Lock した直後、ラウンド開始までの待機表示。" +
                 "\nSolo では betting タイマー (10秒) が完走するまで、PVP では他プレイヤーの Lock 完了までこの状態。" +
                 "\nInspector で root に小さめ Indicator を割り当てれば全画面オーバーレイにせずに済む。")]
        [SerializeField] StateConfig betLockedConfig = new StateConfig
        {
            headline = "お待ちください",
            subText = "ラウンド開始まで少々お待ちください...",
            headlineKey = "waiting_bet_locked",
            subTextKey = "waiting_bet_locked_sub",
        };

        [Header("State thresholds")]
        [Tooltip("OtherPlayers がこの人数以上で Ready 状態とみなす (PVP 対戦相手が来た合図)")]
        [SerializeField] int readyOtherPlayerThreshold = 1;

        IGameSession     session;
        State            current = State.Hidden;
        /// <summary>
        /// dotTimer and dotCount drive the trailing-dot cycle and are reset on every change to a
        /// visible state.
        /// </summary>
        float            dotTimer;
        int              dotCount;

        public void Bind(IGameSession session)
        {
            this.session = session;
        }

        public void Unbind()
        {
            session = null;
            // force makes SetState turn off panelRoot and every state root even when current is
            // already Hidden, for example when the scene starts with them active.
            SetState(State.Hidden, force: true);
        }

        void OnDestroy() => Unbind();

        // session が外れている場合は Hidden に戻す。
        void Update()
        {
            // Losing the session while visible falls back to Hidden without force, so roots are
            // only touched on an actual change.
            if (session == null)
            {
                if (current != State.Hidden) SetState(State.Hidden);
                return;
            }

            var newState = ResolveState();
            if (newState != current) SetState(newState);
            // Dynamic text runs on every visible frame, not just on state changes, so the player
            // count and the dots keep updating.
            if (current != State.Hidden) UpdateDynamicText();
        }

        /// <summary>
        /// Checks run in a fixed order: Betting, then the in-round phases, then Init, then the
        /// connection, then the player count. Any other phase value falls through to the connection
        /// check.
        /// </summary>
        State ResolveState()
        {
            // ベット操作の直後、他プレイヤーの Lock 完了 or 自タイマー完走を待つ状態。
            // Solo 含む全モードで Phase=Betting かつ自分が Lock 済みのときに発火。
            if (session.Phase == GamePhase.Betting)
            {
                // During Betting the panel appears only once the local bet is locked; an unlocked
                // bet hides it.
                return session.BetLocked ? State.BetLocked : State.Hidden;
            }

            // ラウンド進行中は隠す (Betting 以降)
            if (session.Phase == GamePhase.Dealing ||
                session.Phase == GamePhase.Player ||
                session.Phase == GamePhase.Dealer ||
                session.Phase == GamePhase.Settlement)
            {
                return State.Hidden;
            }

            // Init フェーズ: セッションをまだ解決していない (最初の瞬間 / 無効化された残骸)
            if (session.Phase == GamePhase.Init) return State.Loading;

            // 通信未確立
            if (!session.IsConnected) return State.Loading;

            // 自分 + OtherPlayers の人数で Ready / Matchmaking を判定
            int otherCount = session.OtherPlayers?.Count ?? 0;
            int totalPlayers = 1 + otherCount;
            // With the default threshold of 1, no other players gives a total of 1, which is not
            // above 1, so Matchmaking. One other player gives 2, so Ready. The test equals
            // otherCount >= threshold.
            if (totalPlayers > readyOtherPlayerThreshold)
            {
                return State.Ready;
            }

            return State.Matchmaking;
        }

        void SetState(State newState, bool force = false)
        {
            // Without force, repeating the current state does nothing, so the feedback and the dot
            // cycle are not restarted every frame.
            if (!force && current == newState) return;
            current = newState;

            var isVisible = newState != State.Hidden;
            if (panelRoot != null && panelRoot.activeSelf != isVisible)
            {
                panelRoot.SetActive(isVisible);
            }

            // 状態 root の切替
            DeactivateAllStateRoots();
            if (!isVisible) return;

            var cfg = ConfigFor(newState);
            if (cfg == null) return;
            if (cfg.root != null) cfg.root.SetActive(true);

            if (headlineText != null) headlineText.text = ResolveHeadline(cfg);
            if (subText != null)      subText.text = ResolveSubText(cfg);

            // 状態突入演出
            FeedbackGate.Play(cfg.enterFeedbacks);

            // ローディングドット アニメーションをリスタート (NOW LOADING → NOW LOADING. → ...)
            dotTimer = 0f;
            // Restarting at zero means the headline shows without dots until the first interval
            // passes.
            dotCount = 0;
        }

        void DeactivateAllStateRoots()
        {
            if (loadingConfig?.root != null) loadingConfig.root.SetActive(false);
            if (matchmakingConfig?.root != null) matchmakingConfig.root.SetActive(false);
            if (readyConfig?.root != null) readyConfig.root.SetActive(false);
            if (betLockedConfig?.root != null) betLockedConfig.root.SetActive(false);
        }

        StateConfig ConfigFor(State s) => s switch
        {
            State.Loading     => loadingConfig,
            State.Matchmaking => matchmakingConfig,
            State.Ready       => readyConfig,
            State.BetLocked   => betLockedConfig,
            _ => null,
        };

        static string ResolveHeadline(StateConfig cfg)
        {
            if (cfg == null) return "";
            // The key wins only when L10n.T returns a non-empty value that differs from the key;
            // the code treats any other result as a missing entry. Otherwise it falls back to the
            // raw headline, or to an empty string when that is null.
            if (!string.IsNullOrEmpty(cfg.headlineKey))
            {
                var v = L10n.T(cfg.headlineKey);
                if (!string.IsNullOrEmpty(v) && v != cfg.headlineKey) return v;
            }
            return cfg.headline ?? "";
        }

        string ResolveSubText(StateConfig cfg)
        {
            if (cfg == null) return "";
            string raw;
            if (!string.IsNullOrEmpty(cfg.subTextKey))
            {
                var v = L10n.T(cfg.subTextKey);
                raw = string.IsNullOrEmpty(v) || v == cfg.subTextKey ? cfg.subText : v;
            }
            else raw = cfg.subText;
            if (string.IsNullOrEmpty(raw)) return "";
            // {0} becomes the total count including the local player, so two other players give 3.
            // Other placeholders such as {1} are left as written.
            var playerCount = 1 + (session?.OtherPlayers?.Count ?? 0);
            return raw.Replace("{0}", playerCount.ToString());
        }

        void UpdateDynamicText()
        {
            var cfg = ConfigFor(current);
            if (cfg == null) return;

            // Skipped when the config has neither sub text nor key, since it would resolve to an
            // empty string on every frame.
            if (subText != null && (!string.IsNullOrEmpty(cfg.subText) || !string.IsNullOrEmpty(cfg.subTextKey)))
            {
                subText.text = ResolveSubText(cfg);
            }

            if (animateDots && headlineText != null && current != State.Hidden)
            {
                dotTimer += Time.unscaledDeltaTime;
                if (dotTimer >= dotInterval)
                {
                    dotTimer = 0f;
                    // Example with maxDots 3: the count goes 1, 2, 3, 0, so the headline shows
                    // one, two, then three dots, then none. A maxDots of -1 would make the modulus
                    // zero and throw.
                    dotCount = (dotCount + 1) % (maxDots + 1);
                    // The base headline is resolved again on each tick instead of being read back
                    // from the text, so dots never pile up.
                    var baseHeadline = ResolveHeadline(ConfigFor(current));
                    headlineText.text = baseHeadline + new string('.', dotCount);
                }
            }
        }
    }
}
