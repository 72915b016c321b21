/*
 * Draws six seat panels on a screen-space canvas and repaints them every frame from the bound
 * IGameSession. It also animates ante, bet and pot-payout chips, either as UI images parented to
 * seat panels or as 3D sprites dropped onto each seat's chip pile. Start binds or builds the panel
 * hierarchy, hides every panel and then looks for a session, and Update keeps retrying that lookup
 * until one exists. Event-bus handlers registered in TryBindSession drive the rest: a
 * turn-highlight state machine built on highlightedActorSeat, pendingHighlightSeat and two intro
 * gates; a showdown chips snapshot that freezes the displayed stacks until WinLoseRevealEnd; and
 * the per-seat persistentBetChips piles. Those piles grow on ante and bet events, fly to the
 * winners on ChipsToWinnerBegin, and are destroyed on ChipsToWinnerEnd.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Poker.Adapters;
using Poker.Logic;

namespace Poker.Views
{
    /// <summary>
    /// 6 人テーブルの seat panel を 2D UI で描画。seat0 = 自分 (下中央)、1-5 = 反時計回り。
    /// IGameSession の Property を毎フレーム読んで反映する。
    /// </summary>
    public sealed class PokerTableView : MonoBehaviour
    {
        /// <summary>
        /// Sprite names are parsed by ParseChipDenominationValue to get each chip's value, and
        /// GetDenoms sorts the result, so the Inspector order does not matter. The parsed list is
        /// cached on first use, so replacing this array at runtime after the first decomposition
        /// changes nothing.
        /// </summary>
        [Header("Chip Fall Animation (chip 増加時の降下演出)")]
        [Tooltip("チップ降下演出に使う Sprite。Inspector で chip1/5/10/25/50 を割り当てる (順不同)。\n空または不足ならフォールバックで色付き丸を使う。")]
        [SerializeField] private Sprite[] chipFallSprites;
        /// <summary>
        /// Used as the RectTransform width and height of every 2D chip, both falling and
        /// persistent.
        /// </summary>
        [Tooltip("チップ 1 つあたりのサイズ (px)")]
        [SerializeField] private float chipFallSize = 32f;
        /// <summary>
        /// Start height for 2D chips, measured from the seat panel centre; each chip adds a random
        /// offset of -20 to +40 px.
        /// </summary>
        [Tooltip("seat panel の中心からどれだけ上で spawn するか (px)。座席より十分上から落とす。")]
        [SerializeField] private float chipFallStartY = 240f;
        /// <summary>
        /// The 2D persistent chips use this value as is, while SpawnOneFallingChip scales it
        /// randomly by 0.85 to 1.15.
        /// </summary>
        [Tooltip("着地までの所要時間 (秒)")]
        [SerializeField] private float chipFallDuration = 0.65f;
        /// <summary>
        /// Only the fading 2D falling chips use this pause; persistent bet chips stay where they
        /// land.
        /// </summary>
        [Tooltip("着地後、フェードアウトまでの保持時間 (秒)")]
        [SerializeField] private float chipFallHold = 0.2f;
        [Tooltip("着地後のフェードアウト所要時間 (秒)")]
        [SerializeField] private float chipFallFadeOut = 0.3f;
        /// <summary>
        /// This cap applies only to SpawnChipFall, and the largest denominations are kept when it
        /// trims. Bet piles are limited by chipBetMaxStackSize instead.
        /// </summary>
        [Tooltip("1 度のバーストで spawn するチップの最大数")]
        [SerializeField] private int chipFallMaxCount = 8;
        [Tooltip("着地点の X 方向ジッタ範囲 (±px)。seat panel の幅に合わせて広めに。")]
        [SerializeField] private float chipFallXJitter = 60f;
        /// <summary>
        /// Both the 2D and 3D spawners multiply this value by the spawn index. With 8 chips at 0.05
        /// s, the last chip starts 0.35 s after the first.
        /// </summary>
        [Tooltip("チップごとの spawn 間隔 (秒)。0 なら同時 spawn、軽い遅延を入れると雨っぽくなる。")]
        [SerializeField] private float chipFallStagger = 0.05f;

        [Header("Bet Chip Pile (賭けチップは終了まで残置)")]
        [Tooltip("ante (server auto-deduct) 1 人あたりの chip 数。Server の ANTE_AMOUNT (=5) と一致させる。")]
        [SerializeField] private int anteAmount = GameConstants.AnteAmount;
        [Tooltip("賭けチップ pile の中心 Y (seat 中心からのオフセット)。chipsText (y=0) より下、betText (y=-18) 付近。")]
        [SerializeField] private float chipBetStackY = -22f;
        [Tooltip("賭けチップ pile の横方向ジッタ (±px)。tight にすると山積み、広げると散らばる。")]
        [SerializeField] private float chipBetStackXJitter = 40f;
        [Tooltip("賭けチップの 1 seat あたり最大枚数 (視覚的散乱を防ぐ)。額面マージ後の枚数で換算される。")]
        [SerializeField] private int chipBetMaxStackSize = 24;
        [Tooltip("Slider preview chip の透明度 (0.0-1.0)。\"仮置き\" を視覚的に区別。")]
        [SerializeField, Range(0f, 1f)] private float chipPreviewAlpha = 0.55f;

        [Header("Chip 3D Rendering (カードの上にバウンド着地)")]
        [Tooltip("3D で chip を描画する場合 true。false なら旧 2D UI ベース。\n3D 経路は SpriteRenderer + chipFallSprites (上の Sprite 配列) をそのまま利用する。\nMaterial 別途設定不要 = sprite を置くだけで動く。")]
        [SerializeField] private bool useChip3D = true;
        [Tooltip("3D chip サイズ (world unit、scale)。NashirenCraft card サイズ 0.12 に対して 0.05 程度が目安。")]
        [SerializeField] private float chip3DSize = 0.05f;
        [Tooltip("3D chip 落下開始の高さ (card 着地点から world +Y でこの分上)")]
        [SerializeField] private float chip3DStartHeight = 0.6f;
        [Tooltip("3D chip 落下時間 (秒、Ease.OutBounce 適用 → 自然なバウンド)")]
        [SerializeField] private float chip3DFallDuration = 0.6f;
        [Tooltip("3D chip 着地点の X 方向ジッタ (world unit、5 枚カードの横並び範囲 ~0.32 に合わせる)")]
        [SerializeField] private float chip3DPileXJitter = 0.1f;
        [Tooltip("3D chip 着地点の Z 方向ジッタ (world unit、card 奥行範囲に合わせる)")]
        [SerializeField] private float chip3DPileZJitter = 0.04f;
        [Tooltip("3D chip 着地 Y オフセット (card 厚み分、~0.01)")]
        [SerializeField] private float chip3DCardYOffset = 0.012f;
        [Tooltip("won chip (フェードアウト系) の着地後保持時間 (秒)")]
        [SerializeField] private float chip3DFadeHold = 0.3f;
        [Tooltip("won chip のフェードアウト所要時間 (秒)。Material をランタイムで Transparent モード化。")]
        [SerializeField] private float chip3DFadeOut = 0.3f;
        [Tooltip("preview chip (slider) の scale 倍率。1.0 だと bet と同じ、0.7 だと小さく \"preview\" 感。")]
        [SerializeField, Range(0.3f, 1f)] private float chip3DPreviewScale = 0.75f;

        private readonly int[] lastChipsPerSeat = new int[6];
        private readonly bool[] seatChipsTracked = new bool[6];

        // Showdown 中は配当前の chips 表示を保持する (WinLoseRevealEnd で解除)。
        private bool chipsHeldThisShowdown;
        /// <summary>
        /// Guards a single snapshot per showdown and is reset only by a Dealing or Waiting
        /// PhaseEnter.
        /// </summary>
        private bool snapshotTakenThisShowdown;
        /// <summary>
        /// A value of -1 means no snapshot for that seat, and ResolveDisplayedChipsForSeat then
        /// shows the live value.
        /// </summary>
        private readonly int[] chipsSnapshotPerSeat = new int[6] { -1, -1, -1, -1, -1, -1 };
        /// <summary>
        /// Holds the two subscriptions made by SubscribeChipsHoldEventsTable, so a rebind can
        /// dispose them as a group before subscribing again.
        /// </summary>
        private readonly List<System.IDisposable> chipsHoldSubsTable = new List<System.IDisposable>(3);

        // seat ごとの累積賭けチップ。Dealing 開始 / ChipsToWinnerEnd で全消去する。
        private readonly System.Collections.Generic.List<UnityEngine.GameObject>[] persistentBetChips
            = new System.Collections.Generic.List<UnityEngine.GameObject>[6];

        [Header("ChipsToWinner Animation (pot 配当 chip 飛行演出)")]
        [Tooltip("chip を winner の ChipPile に飛ばす所要時間 (秒)。")]
        [SerializeField] private float chipsToWinnerDuration = 0.8f;
        [Tooltip("チップ間の発射タイミングずれ (秒)。0 で全 chip 同時発射。")]
        [SerializeField] private float chipsToWinnerStagger = 0.02f;
        [Tooltip("飛行中のアーク高さ (world unit、midpoint で +Y にこの分持ち上げる)。0 で直線。")]
        [SerializeField] private float chipsToWinnerArcHeight = 0.15f;
        /// <summary>
        /// Set by OnChipsToWinnerBegin and cleared only by OnChipsToWinnerEnd. While it is set,
        /// Dealing and ante events leave the piles alone, because those chips are mid-flight, and
        /// they raise anteDeferredForWinnerEnd instead.
        /// </summary>
        private bool chipsToWinnerInFlight;
        // 飛行中に来た ante 要求は ChipsToWinnerEnd の後で spawn する。
        private bool anteDeferredForWinnerEnd;

        // 手番 seat の highlight。
        //   - 点灯: DrawTurnBegin / BetTurnBegin。前 actor が点灯中なら pendingHighlightSeat に保留。
        //   - 消灯: anim chain 完了 (DrawReplaceEnd / DrawDiscardEnd / ChipPlaceAnimEnd / CHECK・FOLD の BetTurnEnd)。
        private int highlightedActorSeat = -1;
        /// <summary>
        /// A single slot: if a second turn is deferred before the first is applied, the later seat
        /// overwrites the earlier one.
        /// </summary>
        private int pendingHighlightSeat = -1;

        [Tooltip("draw phase で「前 player の anim 完走 → 次 player の yellow ON」までの delay (秒)。\nこの間に TurnEnd badge が見える時間を確保する。0 なら即遷移。")]
        [SerializeField] private float nextActorTransitionDelaySec = 1.0f;
        /// <summary>
        /// UpdateUI counts any seat in this set as a current actor, alongside highlightedActorSeat.
        /// The set is cleared on Draw PhaseEnter and PhaseExit, and a seat leaves it on
        /// DrawSelectEnd or when its animation chain completes.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<int> drawHighlightedSeats = new System.Collections.Generic.HashSet<int>();
        // ChipPlaceAnimBegin が来た seat。ChipPlaceAnimEnd で remove。
        private readonly System.Collections.Generic.HashSet<int> chipPlaceAnimExpected = new System.Collections.Generic.HashSet<int>();

        // ante を spawn 済の RoundIndex (二重 spawn 防止)。
        private int anteSpawnedForRound = -1;

        /// <summary>
        /// Each subscription below is disposed and replaced whenever TryBindSession binds a
        /// different session instance.
        /// </summary>
        private System.IDisposable previewSubscription;
        private System.IDisposable chipsToWinnerBeginSubscription;
        private System.IDisposable betPlaceBeginSubscription;
        private System.IDisposable anteCollectBeginSubscription;
        private System.IDisposable phaseEnterSubscription;
        private System.IDisposable chipsToWinnerEndSubscription;
        private System.IDisposable drawTurnBeginSub;
        private System.IDisposable drawTurnEndSub;
        private System.IDisposable betTurnBeginSub;
        private System.IDisposable betTurnEndSub;
        /// <summary>
        /// Set on Draw PhaseEnter and cleared on CardSelectIntroEnd. While it is true,
        /// DrawTurnBegin only records pendingHighlightSeat.
        /// </summary>
        private bool waitingForCardSelectIntroEnd;
        private System.IDisposable cardSelectIntroEndSub;
        /// <summary>
        /// The bet-phase counterpart: set on Bet PhaseEnter, cleared on BetTimeIntroEnd, and blocks
        /// BetTurnBegin from lighting a seat in between.
        /// </summary>
        private bool waitingForBetTimeIntroEnd;
        private System.IDisposable betTimeIntroEndSub;
        private System.IDisposable betPhaseEnterSub;
        private System.IDisposable drawPhaseEnterSub;
        private System.IDisposable drawPhaseExitSub;
        private System.IDisposable drawSelectBeginSub;
        private System.IDisposable drawSelectEndSub;
        private System.IDisposable drawReplaceEndSubForHighlight;
        private System.IDisposable drawDiscardEndSubForHighlight;
        private System.IDisposable chipPlaceAnimEndSubForHighlight;
        private System.IDisposable chipPlaceAnimBeginSubForHighlight;

        /// <summary>
        /// Resolved lazily, and needed only for the 3D paths: it maps a physical seat to its
        /// PokerHandView for chip-pile positions.
        /// </summary>
        private PokerRoundDirector director;

        // ポーカー用 6 人分のスロット位置 (index 0 = 自分 = 下中央、反時計回り)。
        private static readonly Vector2[] SeatPositions = new Vector2[]
        {
            new Vector2(  +0, -180),   // seat0 自分 (下中央)
            new Vector2(+470, -100),   // seat1 (右下)
            new Vector2(+520, +100),   // seat2 (右)
            new Vector2(  +0, +220),   // seat3 (上中央)
            new Vector2(-520, +100),   // seat4 (左)
            new Vector2(-470, -100),   // seat5 (左下)
        };

        /// <summary>
        /// Size for display seats 1 to 5; display seat 0 uses SelfSeatSize in BuildSeatPanel.
        /// </summary>
        private static readonly Vector2 SeatSize = new Vector2(180, 70);
        private static readonly Vector2 SelfSeatSize = new Vector2(220, 80);

        /// <summary>
        /// ResetSeat and PaintSeat write to nameText, chipsText, betText, bgFrame and foldOverlay
        /// without checks. A panel bound from the scene therefore needs all of these children.
        /// </summary>
        private class SeatUI
        {
            public GameObject root;
            public Image bgFrame;        // border / highlight 用 (暗色開始)
            public TMP_Text nameText;
            public TMP_Text chipsText;
            public TMP_Text betText;
            public Image foldOverlay;
            // Seat_<n>/BadgeLabel/BadgeText を scene hierarchy から bind する。
            public GameObject badgeRoot;
            public Image badgeBg;
            public TMP_Text badgeText;
        }

        /// <summary>
        /// Indexed by display seat, not physical seat. Callers convert with DisplayOf before
        /// indexing.
        /// </summary>
        private PokerTableView.SeatUI[] seats = new PokerTableView.SeatUI[6];

        // 接続前は全 seat 非表示にするため、起動直後だけ 6 seat 全部を inactive にする。
        private readonly bool[] seatPanelLastActiveLogged = new bool[6];
        /// <summary>
        /// UpdateSeatPanelActivation does nothing until InitializeAllSeatPanelsInactive has run and
        /// set this flag.
        /// </summary>
        private bool seatPanelLastActiveInitialized;

        /// <summary>
        /// Only display seat 0 is checked, so this is true as soon as the first panel exists.
        /// </summary>
        public bool SeatsBuilt
        {
            get { return seats != null && seats[0] != null && seats[0].root != null; }
        }

        public UnityEngine.Canvas HostCanvas
        {
            get { return hostCanvas; }
        }

        /// <summary>
        /// If left unassigned, EnsureCanvas picks the first Screen Space Overlay canvas in the
        /// scene or creates one.
        /// </summary>
        [SerializeField] private Canvas hostCanvas;
        private IGameSession session;
        /// <summary>
        /// UpdateUI subtracts this from the player's own chips. OnBetSliderPreview sets it, and the
        /// player's own BetPlaceBegin resets it to 0.
        /// </summary>
        private int selfPreviewDelta;     // phase 中の仮 chip 増減（プレビュー表示用）

        private GameObject root;
        private TMP_Text phaseText;

        /// <summary>
        /// The order matters. Pile lists are created before any spawn can append to them, the
        /// canvas exists before binding searches it, and scene binding is tried before building, so
        /// an authored hierarchy wins. Panels are hidden before the session is bound.
        /// </summary>
        void Start()
        {
            for (int i = 0; i < persistentBetChips.Length; i++)
            {
                if (persistentBetChips[i] == null) persistentBetChips[i] = new List<UnityEngine.GameObject>(8);
            }
            EnsureCanvas();
            if (!BindToSceneHierarchy())
            {
                BuildUI();
            }
            InitializeAllSeatPanelsInactive();
            TryBindSession();
        }

        /// <summary>
        /// Until a session is found, only the lookup runs, so UpdateUI never reads a null session.
        /// </summary>
        void Update()
        {
            if (session == null) { TryBindSession(); return; }
            UpdateSeatPanelActivation();
            UpdateUI();
        }

        /// <summary>
        /// DOTween.KillAll stops every active tween in the process, not only the ones this view
        /// created.
        /// </summary>
        void OnDestroy()
        {
            previewSubscription?.Dispose(); previewSubscription = null;
            chipsToWinnerBeginSubscription?.Dispose(); chipsToWinnerBeginSubscription = null;
            betPlaceBeginSubscription?.Dispose(); betPlaceBeginSubscription = null;
            anteCollectBeginSubscription?.Dispose(); anteCollectBeginSubscription = null;
            phaseEnterSubscription?.Dispose(); phaseEnterSubscription = null;
            chipsToWinnerEndSubscription?.Dispose(); chipsToWinnerEndSubscription = null;
            drawTurnBeginSub?.Dispose(); drawTurnBeginSub = null;
            drawTurnEndSub?.Dispose(); drawTurnEndSub = null;
            betTurnBeginSub?.Dispose(); betTurnBeginSub = null;
            betTurnEndSub?.Dispose(); betTurnEndSub = null;
            cardSelectIntroEndSub?.Dispose(); cardSelectIntroEndSub = null;
            chipPlaceAnimEndSubForHighlight?.Dispose(); chipPlaceAnimEndSubForHighlight = null;
            chipPlaceAnimBeginSubForHighlight?.Dispose(); chipPlaceAnimBeginSubForHighlight = null;
            betTimeIntroEndSub?.Dispose(); betTimeIntroEndSub = null;
            betPhaseEnterSub?.Dispose(); betPhaseEnterSub = null;
            DOTween.KillAll();
        }

        /// <summary>
        /// Rebinding happens only when the found session differs from the current one, so calling
        /// this every frame does not stack subscriptions. The director is looked up on each call
        /// until it is found.
        /// </summary>
        private void TryBindSession()
        {
            // Searches the scene for a PokerGame on each call; Update calls this once per frame
            // while session is null.
            IGameSession s = FindAnyObjectByType<PokerGame>()?.Session;
            if (s != null && session != s)
            {
                session = s;
                previewSubscription?.Dispose();
                previewSubscription = session.EventBus.Subscribe<BetSliderPreviewChanged>(OnBetSliderPreview);
                chipsToWinnerBeginSubscription?.Dispose();
                chipsToWinnerBeginSubscription = session.EventBus.Subscribe<ChipsToWinnerBegin>(OnChipsToWinnerBegin);
                betPlaceBeginSubscription?.Dispose();
                betPlaceBeginSubscription = session.EventBus.Subscribe<BetPlaceBegin>(OnBetPlaceBegin);
                anteCollectBeginSubscription?.Dispose();
                anteCollectBeginSubscription = session.EventBus.Subscribe<AnteCollectBegin>(OnAnteCollectBegin);
                phaseEnterSubscription?.Dispose();
                phaseEnterSubscription = session.EventBus.Subscribe<PhaseEnter>(OnPhaseEnter);
                chipsToWinnerEndSubscription?.Dispose();
                chipsToWinnerEndSubscription = session.EventBus.Subscribe<ChipsToWinnerEnd>(OnChipsToWinnerEnd);

                drawTurnBeginSub?.Dispose();
                // Three cases apply. If the intro gate is closed, the seat is parked. If another
                // seat is still lit, it is parked as well. Otherwise it lights at once. For
                // example, with seat 2 lit, DrawTurnBegin for seat 3 parks it; DrawReplaceEnd for
                // seat 2 then unlights seat 2 and lights seat 3 after nextActorTransitionDelaySec.
                drawTurnBeginSub = session.EventBus.Subscribe<DrawTurnBegin>(ev =>
                {
                    // CardSelectIntro 中は DrawTurnBegin を保留し、CardSelectIntroEnd で適用する。
                    if (waitingForCardSelectIntroEnd) {
                        pendingHighlightSeat = ev.Seat;
                        UnityEngine.Debug.Log($"[TableView] DrawTurnBegin seat={ev.Seat} → DEFERRED (waiting for CardSelectIntroEnd)");
                        return;
                    }
                    // 前 actor の anim chain が未完走なら保留し、OnDrawAnimComplete で発動する。
                    if (highlightedActorSeat >= 0 && highlightedActorSeat != ev.Seat) {
                        pendingHighlightSeat = ev.Seat;
                        UnityEngine.Debug.Log($"[TableView] DrawTurnBegin seat={ev.Seat} → DEFERRED (prev highlight={highlightedActorSeat} still active)");
                        return;
                    }
                    // Reached when nothing is lit or the same seat is already lit; in the second
                    // case the assignment changes nothing.
                    highlightedActorSeat = ev.Seat;
                    UnityEngine.Debug.Log($"[TableView] highlightedActorSeat={ev.Seat} (DrawTurnBegin immediate, no prev actor)");
                });
                drawTurnEndSub?.Dispose();
                drawTurnEndSub = session.EventBus.Subscribe<DrawTurnEnd>(_ => {
                    // 消灯契機は OnDrawAnimComplete (anim chain 終端 DrawReplaceEnd / DrawDiscardEnd)
                });
                // BetTimeIntro 中は BetTurnBegin を保留し、BetTimeIntroEnd で適用する。
                betTurnBeginSub?.Dispose();
                // Applies the same three-way rule as the draw handler, gated by
                // waitingForBetTimeIntroEnd instead.
                betTurnBeginSub = session.EventBus.Subscribe<BetTurnBegin>(ev =>
                {
                    if (waitingForBetTimeIntroEnd) {
                        pendingHighlightSeat = ev.Seat;
                        UnityEngine.Debug.Log($"[TableView] BetTurnBegin seat={ev.Seat} → DEFERRED (waiting for BetTimeIntroEnd)");
                        return;
                    }
                    // draw phase と同じ: 前 actor 完走後に pend で遅延発動
                    if (highlightedActorSeat >= 0 && highlightedActorSeat != ev.Seat) {
                        pendingHighlightSeat = ev.Seat;
                        UnityEngine.Debug.Log($"[TableView] BetTurnBegin seat={ev.Seat} → DEFERRED (prev highlight={highlightedActorSeat} still active)");
                        return;
                    }
                    highlightedActorSeat = ev.Seat;
                    UnityEngine.Debug.Log($"[TableView] highlightedActorSeat={ev.Seat} (BetTurnBegin immediate)");
                });
                betTurnEndSub?.Dispose();
                betTurnEndSub = session.EventBus.Subscribe<BetTurnEnd>(ev => {
                    // 次 frame に ChipPlaceAnimBegin が乗ったかを確認:
                    //   - BET/RAISE/ALLIN → chip drop 中、ChipPlaceAnimEnd 待ち
                    //   - CHECK/FOLD      → chip 演出なし、即 OnDrawAnimComplete で消灯
                    StartCoroutine(BetTurnEndDeferredSafetyCheck(ev.Seat));
                });
                chipPlaceAnimBeginSubForHighlight?.Dispose();
                // Records seats with a chip drop in flight so BetTurnEndDeferredSafetyCheck can
                // tell a bet from a check or fold.
                chipPlaceAnimBeginSubForHighlight = session.EventBus.Subscribe<ChipPlaceAnimBegin>(ev =>
                {
                    chipPlaceAnimExpected.Add(ev.Seat);
                });
                drawPhaseEnterSub?.Dispose();
                // This is a separate PhaseEnter subscriber from OnPhaseEnter and the chips-hold
                // handler, and each runs for every phase. This one acts only on Draw, resetting
                // the draw set and closing the intro gate.
                drawPhaseEnterSub = session.EventBus.Subscribe<PhaseEnter>(ev =>
                {
                    if (ev.Phase != RoundPhase.Draw) return;
                    drawHighlightedSeats.Clear();
                    waitingForCardSelectIntroEnd = true;
                    UnityEngine.Debug.Log("[TableView] drawHighlight init (waitingForCardSelectIntroEnd=true, will accept DrawTurnBegin after CardSelectIntroEnd)");
                });
                cardSelectIntroEndSub?.Dispose();
                cardSelectIntroEndSub = session.EventBus.Subscribe<CardSelectIntroEnd>(_ =>
                {
                    waitingForCardSelectIntroEnd = false;
                    UnityEngine.Debug.Log("[TableView] CardSelectIntroEnd observed → unlock DrawTurnBegin gate");
                    // 待機中に DrawTurnBegin が来ていたら即適用
                    if (pendingHighlightSeat >= 0 && highlightedActorSeat < 0) {
                        // A parked seat is promoted only if nothing is lit. Otherwise it stays
                        // parked until OnDrawAnimComplete promotes it after the lit seat finishes.
                        int seat = pendingHighlightSeat;
                        pendingHighlightSeat = -1;
                        highlightedActorSeat = seat;
                        UnityEngine.Debug.Log($"[TableView] highlightedActorSeat={seat} (applied deferred after CardSelectIntroEnd)");
                    }
                });
                betPhaseEnterSub?.Dispose();
                // Closes the bet intro gate on entering the Bet phase; unlike the draw handler, it
                // does not touch drawHighlightedSeats.
                betPhaseEnterSub = session.EventBus.Subscribe<PhaseEnter>(ev =>
                {
                    if (ev.Phase != RoundPhase.Bet) return;
                    waitingForBetTimeIntroEnd = true;
                    UnityEngine.Debug.Log("[TableView] betHighlight init (waitingForBetTimeIntroEnd=true, will accept BetTurnBegin after BetTimeIntroEnd)");
                });
                betTimeIntroEndSub?.Dispose();
                betTimeIntroEndSub = session.EventBus.Subscribe<BetTimeIntroEnd>(_ =>
                {
                    waitingForBetTimeIntroEnd = false;
                    UnityEngine.Debug.Log("[TableView] BetTimeIntroEnd observed → unlock BetTurnBegin gate");
                    // 待機中に BetTurnBegin が来ていたら即適用
                    if (pendingHighlightSeat >= 0 && highlightedActorSeat < 0) {
                        // Same promotion rule as after CardSelectIntroEnd: the parked seat is
                        // applied immediately only when no seat is lit.
                        int seat = pendingHighlightSeat;
                        pendingHighlightSeat = -1;
                        highlightedActorSeat = seat;
                        UnityEngine.Debug.Log($"[TableView] highlightedActorSeat={seat} (applied deferred after BetTimeIntroEnd)");
                    }
                });
                drawPhaseExitSub?.Dispose();
                // Clears the draw set on leaving Draw, so no seat stays marked as a draw actor
                // into the next phase.
                drawPhaseExitSub = session.EventBus.Subscribe<PhaseExit>(ev => {
                    if (ev.Phase != RoundPhase.Draw) return;
                    if (drawHighlightedSeats.Count > 0) {
                        UnityEngine.Debug.Log($"[TableView] drawHighlight clear (PhaseExit Draw) — was: [{string.Join(",", drawHighlightedSeats)}]");
                        drawHighlightedSeats.Clear();
                    }
                });
                drawSelectBeginSub?.Dispose();
                drawSelectBeginSub = session.EventBus.Subscribe<DrawSelectBegin>(_ => {
                });
                drawSelectEndSub?.Dispose();
                // FinalMask appears only in the log line; the removal depends on the seat alone.
                drawSelectEndSub = session.EventBus.Subscribe<DrawSelectEnd>(ev => {
                    if (drawHighlightedSeats.Remove(ev.Seat)) {
                        UnityEngine.Debug.Log($"[TableView] drawHighlight remove seat={ev.Seat} (DrawSelectEnd mask=0x{ev.FinalMask:X2})");
                    }
                });
                drawReplaceEndSubForHighlight?.Dispose();
                drawReplaceEndSubForHighlight = session.EventBus.Subscribe<DrawReplaceEnd>(ev => {
                    OnDrawAnimComplete(ev.Seat, "DrawReplaceEnd");
                });
                drawDiscardEndSubForHighlight?.Dispose();
                drawDiscardEndSubForHighlight = session.EventBus.Subscribe<DrawDiscardEnd>(ev => {
                    // discard mask が 0 (= 全枚 stay) の seat だけここで完了扱いにする
                    byte discardMask = 0;
                    // The mask is read from the session's own value for the local seat, or from
                    // OtherPlayers for the others. A seat not found there keeps mask 0 and is
                    // treated as keeping all its cards.
                    if (ev.Seat == session.MySeatIndex) {
                        discardMask = session.DiscardMask;
                    } else if (session.OtherPlayers != null) {
                        foreach (var rp in session.OtherPlayers) {
                            if (rp.SeatIndex == ev.Seat) { discardMask = rp.DiscardMask; break; }
                        }
                    }
                    if (discardMask != 0) return; // discard あり → DrawReplaceEnd 待ち
                    OnDrawAnimComplete(ev.Seat, "DrawDiscardEnd STAY");
                });
                chipPlaceAnimEndSubForHighlight?.Dispose();
                // Ends the expectation first, so a later BetTurnEnd check for the same seat no
                // longer sees a drop in flight, and then ends the turn highlight.
                chipPlaceAnimEndSubForHighlight = session.EventBus.Subscribe<ChipPlaceAnimEnd>(ev => {
                    chipPlaceAnimExpected.Remove(ev.Seat);
                    OnDrawAnimComplete(ev.Seat, "ChipPlaceAnimEnd");
                });
                // The showdown chips hold is rebound alongside the other handlers whenever the
                // session changes.
                SubscribeChipsHoldEventsTable();
            }
            if (director == null)
            {
                director = FindAnyObjectByType<PokerRoundDirector>();
            }
        }

        /// <summary>
        /// Shared end of turn for both the draw and bet phases. It removes the seat from the draw
        /// set and unlights it only if it is the lit seat, then promotes any parked seat, either
        /// after the configured delay or at once when the delay is 0. A parked seat is promoted
        /// even if the completing seat was not the lit one.
        /// </summary>
        private void OnDrawAnimComplete(int seat, string reason)
        {
            if (drawHighlightedSeats.Remove(seat)) {
                UnityEngine.Debug.Log($"[TableView] drawHighlight remove seat={seat} ({reason})");
            }
            if (highlightedActorSeat == seat) {
                highlightedActorSeat = -1;
                UnityEngine.Debug.Log($"[TableView] highlightedActorSeat=-1 ({reason} seat={seat} — anim chain complete)");
            }
            // 前 actor の anim chain 完走 → 保留中の次 player highlight を delay 後に発動
            if (pendingHighlightSeat >= 0) {
                // The slot is cleared before the coroutine starts, so a second completion arriving
                // during the delay cannot schedule the same seat twice.
                int seat_pend = pendingHighlightSeat;
                pendingHighlightSeat = -1;
                if (nextActorTransitionDelaySec > 0f) {
                    UnityEngine.Debug.Log($"[TableView] schedule highlightedActorSeat={seat_pend} after {nextActorTransitionDelaySec:F2}s (badge 視認 delay)");
                    StartCoroutine(ApplyHighlightAfterDelay(seat_pend, nextActorTransitionDelaySec));
                } else {
                    highlightedActorSeat = seat_pend;
                    UnityEngine.Debug.Log($"[TableView] highlightedActorSeat={seat_pend} (applied deferred immediately, delay=0)");
                }
            }
        }

        /// <summary>
        /// When the wait ends, the seat is assigned unconditionally, replacing whichever seat is
        /// lit at that moment.
        /// </summary>
        private System.Collections.IEnumerator ApplyHighlightAfterDelay(int seat, float delaySec)
        {
            yield return new WaitForSeconds(delaySec);
            highlightedActorSeat = seat;
            UnityEngine.Debug.Log($"[TableView] highlightedActorSeat={seat} (applied after {delaySec:F2}s transition delay)");
        }

        // BetTurnEnd の次 frame に確認:
        //   - ChipPlaceAnimBegin が乗っている → chip drop 中、ChipPlaceAnimEnd 待ち
        //   - 乗っていない (CHECK/FOLD) → chip 演出なし、即 OnDrawAnimComplete で消灯
        private System.Collections.IEnumerator BetTurnEndDeferredSafetyCheck(int seat)
        {
            // Waiting one frame gives a ChipPlaceAnimBegin published for the same action time to
            // reach chipPlaceAnimExpected. A bet that spawns no chips publishes no Begin, so it is
            // handled like a check or fold here.
            yield return null;
            if (chipPlaceAnimExpected.Contains(seat)) {
                UnityEngine.Debug.Log($"[TableView] BetTurnEnd seat={seat} deferred safety: chip drop in flight (BET) — skip immediate, wait for ChipPlaceAnimEnd");
            } else {
                UnityEngine.Debug.Log($"[TableView] BetTurnEnd seat={seat} deferred safety: no chip drop (CHECK/FOLD) — trigger OnDrawAnimComplete");
                OnDrawAnimComplete(seat, "BetTurnEnd deferred safety (CHECK/FOLD)");
            }
        }

        // ============================================================
        // Chips 表示 hold (Showdown 中は配当前の値を表示)
        // ============================================================
        private void SubscribeChipsHoldEventsTable()
        {
            // Disposing first means a repeated call replaces the two handlers instead of adding a
            // second pair.
            UnsubscribeChipsHoldEventsTable();
            PokerEventBus bus = session?.EventBus;
            if (bus == null) return;
            chipsHoldSubsTable.Add(bus.Subscribe<PhaseEnter>(ev =>
            {
                // The snapshot is taken before the hold flag is set, so
                // ResolveDisplayedChipsForSeat never reads the snapshot array while it is half
                // filled.
                if (ev.Phase == RoundPhase.Showdown)
                {
                    TakeChipsSnapshotForShowdown();
                    chipsHeldThisShowdown = true;
                    return;
                }
                // Leaving via Dealing or Waiting drops the hold, even if WinLoseRevealEnd never
                // arrived.
                if (ev.Phase == RoundPhase.Dealing || ev.Phase == RoundPhase.Waiting)
                {
                    chipsHeldThisShowdown = false;
                    snapshotTakenThisShowdown = false;
                }
            }));
            // Only the display hold is released here. snapshotTakenThisShowdown stays set, so
            // another Showdown PhaseEnter in the same hand re-holds the existing snapshot rather
            // than taking a new one.
            chipsHoldSubsTable.Add(bus.Subscribe<WinLoseRevealEnd>(_ =>
            {
                chipsHeldThisShowdown = false;
                UnityEngine.Debug.Log("[PokerTableView] WinLoseRevealEnd → release chips display hold (post-distribution shown)");
            }));
        }

        private void UnsubscribeChipsHoldEventsTable()
        {
            for (int i = 0; i < chipsHoldSubsTable.Count; i++)
            {
                chipsHoldSubsTable[i]?.Dispose();
            }
            chipsHoldSubsTable.Clear();
        }

        /// <summary>
        /// Every slot is reset to -1 first, so a seat that is empty at this moment falls back to
        /// live chips. The player's own slot stores raw session.Chips, without the slider preview
        /// subtracted.
        /// </summary>
        private void TakeChipsSnapshotForShowdown()
        {
            if (session == null) return;
            // Only one snapshot is taken per showdown. The flag is reset on Dealing or Waiting, so a
            // repeated Showdown PhaseEnter keeps the pre-payout values.
            if (snapshotTakenThisShowdown) return;
            snapshotTakenThisShowdown = true;
            for (int i = 0; i < chipsSnapshotPerSeat.Length; i++)
            {
                chipsSnapshotPerSeat[i] = -1;
            }
            if (session.MySeatIndex >= 0 && session.MySeatIndex < 6)
            {
                chipsSnapshotPerSeat[session.MySeatIndex] = session.Chips;
            }
            foreach (RemotePlayerView rp in session.OtherPlayers)
            {
                if (rp.SeatIndex >= 0 && rp.SeatIndex < 6)
                {
                    chipsSnapshotPerSeat[rp.SeatIndex] = rp.Chips;
                }
            }
            UnityEngine.Debug.Log($"[PokerTableView] Showdown snapshot chips: self(s{session.MySeatIndex})={session.Chips}, others=[{string.Join(",", chipsSnapshotPerSeat)}]");
        }

        /// <summary>
        /// While the hold is on, a seat with a snapshot shows its pre-payout value. For example,
        /// with a snapshot of 200 and live chips of 350, it shows 200 during the hold and 350 after
        /// WinLoseRevealEnd. Out-of-range seats and -1 slots return the value passed in.
        /// </summary>
        internal int ResolveDisplayedChipsForSeat(int physicalSeat, int rawChips)
        {
            if (!chipsHeldThisShowdown) return rawChips;
            if (physicalSeat < 0 || physicalSeat >= chipsSnapshotPerSeat.Length) return rawChips;
            int held = chipsSnapshotPerSeat[physicalSeat];
            if (held < 0) return rawChips;
            return held;
        }

        // ============================================================
        // Bet Chip Pile (seat ごと累積賭けチップ表示)
        // ============================================================

        private void OnPhaseEnter(PhaseEnter evt)
        {
            if (evt.Phase != RoundPhase.Dealing) return;
            // If the payout flight is still running, the piles are not cleared, because those
            // chips are moving to winners. The ante is deferred until OnChipsToWinnerEnd, which
            // also does the cleanup.
            if (chipsToWinnerInFlight)
            {
                UnityEngine.Debug.Log("[TableView] OnPhaseEnter(Dealing): SKIP cleanup — chipsToWinnerInFlight=true (ChipsToWinner anim still running; End handler will cleanup)");
                anteDeferredForWinnerEnd = true;
                return;
            }
            else
            {
                // Clears the previous hand's piles before the new ante is spawned, so ante chips
                // never stack on last hand's bets.
                for (int s = 0; s < 6; s++) ClearPersistentBetChips(s);
            }
            TrySpawnAnteForCurrentRound();
        }

        /// <summary>
        /// Destroys every pile chip, including the ones that just landed on the winners, because
        /// flown chips stay listed in persistentBetChips. It then releases the in-flight flag and
        /// spawns any ante deferred while the flight was running.
        /// </summary>
        private void OnChipsToWinnerEnd(ChipsToWinnerEnd evt)
        {
            for (int s = 0; s < 6; s++) ClearPersistentBetChips(s);
            chipsToWinnerInFlight = false;
            UnityEngine.Debug.Log("[TableView] OnChipsToWinnerEnd: cleanup done, chipsToWinnerInFlight=false");
            if (anteDeferredForWinnerEnd)
            {
                anteDeferredForWinnerEnd = false;
                TrySpawnAnteForCurrentRound();
            }
        }

        /// <summary>
        /// When the event is for the player's own seat, the slider preview is zeroed, so UpdateUI
        /// no longer subtracts it from the displayed chips.
        /// </summary>
        private void OnBetPlaceBegin(BetPlaceBegin evt)
        {
            if (session != null && evt.Seat == session.MySeatIndex)
            {
                selfPreviewDelta = 0;
            }
            UnityEngine.Debug.Log($"[TableView] OnBetPlaceBegin → SpawnBetChipsAt seat={evt.Seat} amount={evt.Amount} SeatsBuilt={SeatsBuilt}");
            SpawnBetChipsAt(evt.Seat, evt.Amount);
        }

        /// <summary>
        /// Both this event and a Dealing PhaseEnter can request the ante, and the RoundIndex check
        /// lets only the first of them spawn it. The clear comes before the spawn for the same
        /// reason as in OnPhaseEnter.
        /// </summary>
        private void OnAnteCollectBegin(AnteCollectBegin evt)
        {
            if (session != null && anteSpawnedForRound == session.RoundIndex) return;
            if (chipsToWinnerInFlight)
            {
                anteDeferredForWinnerEnd = true;
                return;
            }
            for (int s = 0; s < 6; s++) ClearPersistentBetChips(s);
            TrySpawnAnteForCurrentRound();
        }

        /// <summary>
        /// The round is marked as done before spawning. If the panels are not built, SpawnAnteRound
        /// returns without spawning, and that round still counts as spawned.
        /// </summary>
        private void TrySpawnAnteForCurrentRound()
        {
            if (session == null) return;
            int round = session.RoundIndex;
            if (anteSpawnedForRound == round) return;
            anteSpawnedForRound = round;
            // Occupied seats are the local seat plus every remote seat in range; other seats get
            // no ante chips.
            bool[] populated = new bool[6];
            if (session.MySeatIndex >= 0 && session.MySeatIndex < 6)
            {
                populated[session.MySeatIndex] = true;
            }
            foreach (RemotePlayerView rp in session.OtherPlayers)
            {
                if (rp.SeatIndex >= 0 && rp.SeatIndex < 6)
                {
                    populated[rp.SeatIndex] = true;
                }
            }
            SpawnAnteRound(populated);
        }

        // 着席中の全 seat に anteAmount 分の chip を spawn する。
        private void SpawnAnteRound(bool[] populated)
        {
            // Passes a null callback, so ante chips publish no ChipPlaceAnimBegin or
            // ChipPlaceAnimEnd and do not affect the turn highlight.
            if (!SeatsBuilt) return;
            for (int s = 0; s < 6; s++)
            {
                if (!populated[s]) continue;
                SpawnPersistentBetChipsCore(s, anteAmount, null);
            }
        }

        // pot の賭けチップを winner の ChipPile に飛ばし、全 chip 着地で ChipsToWinnerEnd を publish する。
        private void OnChipsToWinnerBegin(ChipsToWinnerBegin evt)
        {
            // Set before the early returns below, and each of them publishes ChipsToWinnerEnd,
            // whose handler clears the flag again.
            chipsToWinnerInFlight = true;
            int[] winners = evt.WinnerSeats;
            // With no winners, End is published at once; a null array is replaced with an empty
            // one so handlers never receive null.
            if (winners == null || winners.Length == 0)
            {
                session?.EventBus.Publish(new ChipsToWinnerEnd(winners ?? new int[0]));
                return;
            }

            // Collects the chips from every seat's pile into one list, so the stagger index runs
            // across all seats. The pile lists keep their references for the cleanup in
            // OnChipsToWinnerEnd.
            List<GameObject> flyingChips = new List<GameObject>(64);
            for (int s = 0; s < 6; s++)
            {
                List<GameObject> pile = persistentBetChips[s];
                if (pile == null) continue;
                for (int i = 0; i < pile.Count; i++)
                {
                    if (pile[i] != null) flyingChips.Add(pile[i]);
                }
            }
            // With nothing to fly, or no director to locate the winners' piles, End is published
            // immediately.
            if (flyingChips.Count == 0 || director == null)
            {
                session?.EventBus.Publish(new ChipsToWinnerEnd(winners));
                return;
            }

            // Only winners whose PokerHandView and anchor resolve get a target. If none resolve,
            // End is published immediately below.
            List<(Vector3 position, float halfExtent)> targets = new List<(Vector3 position, float halfExtent)>(winners.Length);
            for (int w = 0; w < winners.Length; w++)
            {
                PokerHandView winnerView = director.GetSeatViewByPhysical(winners[w]);
                if (winnerView != null && winnerView.AnchorTransform != null)
                {
                    targets.Add((winnerView.ChipPileWorldPosition, winnerView.ChipPileHalfExtent));
                }
            }
            if (targets.Count == 0)
            {
                session?.EventBus.Publish(new ChipsToWinnerEnd(winners));
                return;
            }

            // The closure captures these three locals, so End is published exactly once, when the
            // last chip's sequence completes. Null entries count as landed straight away.
            int landedCount = 0;
            int totalToLand = flyingChips.Count;
            bool endPublished = false;
            System.Action tryPublishEnd = () => {
                if (endPublished) return;
                if (landedCount < totalToLand) return;
                endPublished = true;
                session?.EventBus.Publish(new ChipsToWinnerEnd(winners));
            };

            for (int i = 0; i < flyingChips.Count; i++)
            {
                GameObject chip = flyingChips[i];
                if (chip == null)
                {
                    landedCount++;
                    continue;
                }
                // Kills any fall tween still running on the chip, so the bounce from a recent bet
                // does not fight the flight path.
                DOTween.Kill(chip.transform, false);
                chip.GetComponent<Chip>()?.EnterLeaving();

                (Vector3 position, float halfExtent) target = targets[i % targets.Count];
                // Chips go to the winners in round robin. With two targets, chips 0, 2 and 4 go to
                // the first and chips 1, 3 and 5 to the second; each lands at a random spot within
                // that pile's half extent.
                float extent = target.halfExtent;
                Vector3 landing = target.position
                    + new Vector3(Random.Range(-extent, extent), Random.Range(0f, 0.005f), Random.Range(-extent, extent));
                // The apex is the midpoint between the start and landing points, lifted by the arc
                // height, which gives the two halves of the flight their curve.
                Vector3 apex = (chip.transform.position + landing) * 0.5f + Vector3.up * chipsToWinnerArcHeight;
                float duration = chipsToWinnerDuration;
                float delay = i * chipsToWinnerStagger;

                // SetTarget lets ClearPersistentBetChips kill this sequence by GameObject, and
                // SetLink ties its lifetime to the chip.
                Sequence s = DOTween.Sequence();
                s.SetTarget(chip);
                s.SetLink(chip);
                s.AppendInterval(delay);
                s.Append(chip.transform.DOMove(apex, duration * 0.5f).SetEase(Ease.OutQuad).SetLink(chip));
                s.Append(chip.transform.DOMove(landing, duration * 0.5f).SetEase(Ease.InQuad).SetLink(chip));

                var capturedGo = chip;
                // Ends flat, with X at 90 degrees and a random yaw. FastBeyond360 allows spins of
                // more than a full turn on the way.
                var rotTween = capturedGo.transform.DORotate(new Vector3(90f, Random.Range(-180f, 180f), 0f), duration, RotateMode.FastBeyond360)
                    .SetEase(Ease.InOutSine)
                    .SetLink(capturedGo);
                // Stops the rotation if the chip object has been destroyed during the flight.
                rotTween.OnUpdate(() => { if (capturedGo == null) rotTween.Kill(); });
                s.Join(rotTween);
                s.OnComplete(() => {
                    landedCount++;
                    tryPublishEnd();
                });
            }
        }

        /// <summary>
        /// Only the local seat's preview is applied; negative amounts are clamped to 0, so the
        /// preview never adds chips to the display.
        /// </summary>
        private void OnBetSliderPreview(BetSliderPreviewChanged evt)
        {
            if (session != null && evt.Seat == session.MySeatIndex)
            {
                selfPreviewDelta = Mathf.Max(0, evt.Amount);
            }
        }

        // Bet/Raise/All-In 共通の賭けチップ演出。
        // spawn 前に ChipPlaceAnimBegin、全 chip 着地後に ChipPlaceAnimEnd を publish する。
        private void SpawnBetChipsAt(int seat, int amount)
        {
            // Neither early return publishes ChipPlaceAnimBegin, so BetTurnEndDeferredSafetyCheck
            // treats such a bet like a check or fold and unlights the seat itself.
            if (amount <= 0) return;
            if (!SeatsBuilt) return;

            // The bus is captured here, so ChipPlaceAnimEnd goes to the same bus as Begin even if
            // the session is rebound while chips fall.
            Minigame.Shell.Fsm.EventBus busStamp = session?.EventBus;
            busStamp?.Publish(new ChipPlaceAnimBegin(seat, amount));
            SpawnPersistentBetChipsCore(seat, amount, () => {
                busStamp?.Publish(new ChipPlaceAnimEnd(seat, amount));
            });
        }

        // 累積 pile への spawn 本体。amount を額面分解して persistentBetChips[seat] に足し重ねる。
        // onCompleteMulti は最後の chip の着地で呼ぶ (spawn しない場合は即時)。
        private void SpawnPersistentBetChipsCore(int seat, int amount, System.Action onCompleteMulti)
        {
            // Every early return below still runs the callback, which keeps ChipPlaceAnimBegin and
            // ChipPlaceAnimEnd paired for callers.
            if (seat < 0 || seat >= seats.Length) { onCompleteMulti?.Invoke(); return; }
            List<ChipDenom> chipList = DecomposeIntoChips(amount);
            int spawnCount = chipList.Count;
            if (spawnCount == 0) { onCompleteMulti?.Invoke(); return; }

            // 1 seat あたりの上限枚数 (chipBetMaxStackSize) を超える分は spawn しない。
            int remainingInStack = chipBetMaxStackSize - persistentBetChips[seat].Count;
            // Because the decomposition is sorted largest first, the chips dropped are the
            // smallest ones. For example, with 20 chips already in the pile, a limit of 24 and 6
            // new chips, only the first 4 spawn.
            if (remainingInStack < spawnCount)
            {
                spawnCount = Mathf.Max(0, remainingInStack);
            }
            if (spawnCount == 0) { onCompleteMulti?.Invoke(); return; }

            // Only the last chip in the batch carries the callback. A null return, when no
            // director or seat view is found, leaves the chip untracked, while Spawn3DChip has
            // already run the callback immediately.
            if (useChip3D) {
                for (int i = 0; i < spawnCount; i++) {
                    ChipDenom raw = chipList[i];
                    bool isLastInBatch = (i == spawnCount - 1);
                    GameObject chipGo = Spawn3DChip(
                        seat, raw.Sprite, raw.Value,
                        true,
                        1f, 1f, i,
                        isLastInBatch ? onCompleteMulti : null);
                    if (chipGo != null) persistentBetChips[seat].Add(chipGo);
                }
                return;
            }

            // The 2D path parents chips to the seat panel, so the physical seat must first be
            // converted to its display index.
            PokerTableView.SeatUI ui = seats[DisplayOf(seat)];
            if (ui == null || ui.root == null) { onCompleteMulti?.Invoke(); return; }

            // Pile placement continues from the current pile size, so a new batch stacks on top of
            // earlier chips instead of restarting the pattern.
            int totalExisting = persistentBetChips[seat].Count;

            for (int i = 0; i < spawnCount; i++) {
                ChipDenom raw = chipList[i];
                bool isLastInBatch = (i == spawnCount - 1);
                GameObject chipGo = SpawnOnePersistentChip(
                    ui.root.transform, raw.Sprite, totalExisting + i, i,
                    isLastInBatch ? onCompleteMulti : null);
                persistentBetChips[seat].Add(chipGo);
            }
        }

        // 累積 pile に fall anim 付きで 1 枚 spawn (着地後もそのまま残す)。
        // stackIdx = pile 内での通し番号 (配置用)、spawnIdx = 今回 call 内の番号 (stagger 用)。
        private GameObject SpawnOnePersistentChip(
            Transform parent, Sprite sprite, int stackIdx, int spawnIdx, System.Action onLanded)
        {
            // Creates one UI chip under the seat panel that falls into place and then stays there.
            // It is removed only by ClearPersistentBetChips.
            GameObject go = new GameObject("BetChip", typeof(RectTransform));
            go.transform.SetParent(parent, false);

            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(chipFallSize, chipFallSize);

            // Cycles each chip's X offset through five columns. For example, stackIdx 0 gives -2,
            // so -4 px, and stackIdx 7 gives 7 % 5 - 2 = 0, so no offset.
            float stackRowOffset = (stackIdx % 5) - 2f; // -2, -1, 0, +1, +2 cyclic
            float targetX = Random.Range(-chipBetStackXJitter, chipBetStackXJitter) + stackRowOffset * 2f;
            // Each chip lands 0.4 px lower than the one before, so the 20th chip sits about 8 px
            // below the first.
            float targetY = chipBetStackY + Random.Range(-3f, 3f) - stackIdx * 0.4f;

            float startX = targetX + Random.Range(-15f, 15f);
            float startY = chipFallStartY + Random.Range(-20f, 40f);
            float startRotZ = Random.Range(-180f, 180f);
            float endRotZ = startRotZ + Random.Range(-90f, 270f);

            rt.anchoredPosition = new Vector2(startX, startY);
            rt.localRotation = Quaternion.Euler(0f, 0f, startRotZ);

            Image img = go.AddComponent<Image>();
            img.raycastTarget = false;

            if (sprite != null)
            {
                img.sprite = sprite;
                img.preserveAspect = true;
                img.color = Color.white;
            }
            else
            {
                // Sprite 未設定時は orange で fallback
                img.color = new Color(1f, 0.85f, 0.25f, 1f);
            }

            float duration = chipFallDuration;
            float stackSlideDelay = spawnIdx * chipFallStagger;
            Vector2 endPos = new Vector2(targetX, targetY);

            // SetTarget(go) lets ClearPersistentBetChips stop this sequence by GameObject; the
            // callback runs at the end of the fall.
            Sequence s = DOTween.Sequence();
            s.SetTarget(go);
            s.AppendInterval(stackSlideDelay);
            s.Append(DOTween.To(
                    () => rt.anchoredPosition,
                    v => rt.anchoredPosition = v,
                    endPos,
                    duration).SetEase(Ease.OutQuad));
            s.Join(rt.DOLocalRotate(new Vector3(0f, 0f, endRotZ), duration, RotateMode.FastBeyond360).SetEase(Ease.OutQuad));

            if (onLanded != null) s.AppendCallback(() => onLanded());

            return go;
        }

        // seat の累積 pile を即時消去 (tween も kill)。
        private void ClearPersistentBetChips(int seat)
        {
            // Ignores out-of-range seats and unallocated lists, so all six seats can be cleared
            // before Start has filled the array.
            if (seat < 0 || seat >= persistentBetChips.Length) return;
            List<GameObject> list = persistentBetChips[seat];
            if (list == null) return;
            for (int i = 0; i < list.Count; i++)
            {
                GameObject go = list[i];
                if (go != null)
                {
                    // Tweens are stopped both by transform and by GameObject, because the
                    // sequences are targeted at the GameObject while the child tweens act on the
                    // transform.
                    DG.Tweening.DOTween.Kill(go.transform, false);
                    DG.Tweening.DOTween.Kill(go, false);
                    go.GetComponent<Chip>()?.NotifyDisposed();
                    Destroy(go);
                }
            }
            // Clearing the list resets the pile count, which also frees the full
            // chipBetMaxStackSize for the next bets on this seat.
            list.Clear();
        }

        // 3D chip を seat の ChipPile 上空から落としてバウンド着地させる。
        // persistent = false の場合は着地後にフェードアウトして破棄する。
        // seat view が取れない場合は onLanded を即時呼んで null を返す。
        private GameObject Spawn3DChip(int physicalSeat, Sprite sprite, int denomValue,
                                        bool persistent,
                                        float scale, float alpha, int spawnIdx,
                                        System.Action onLanded)
        {
            // Looked up again here because a chip can spawn before TryBindSession has found the
            // director.
            if (director == null) {
                director = UnityEngine.Object.FindAnyObjectByType<PokerRoundDirector>();
            }

            // On either failure the callback still runs immediately, so a caller waiting for the
            // last chip to land is not left waiting.
            if (director == null) { onLanded?.Invoke(); return null; }
            PokerHandView seatView = director.GetSeatViewByPhysical(physicalSeat);
            if (seatView == null || seatView.AnchorTransform == null) { onLanded?.Invoke(); return null; }

            Vector3 cardWorld = seatView.ChipPileWorldPosition;
            float extent = seatView.ChipPileHalfExtent;

            GameObject go = new GameObject($"Chip3D_{denomValue}");

            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            // Without a sprite, the chip is tinted by its denomination; with one, it is tinted
            // white and only the alpha changes.
            if (sprite != null) { sr.sprite = sprite; sr.color = new Color(1f, 1f, 1f, alpha); }
            else { sr.color = ColorOfDenom(denomValue, alpha); }

            // The chip component receives the bus, seat, value and persistence, and is moved to
            // spawning before any tween starts. The landing and dispose steps below report back to
            // it.
            Chip chipFsm = go.AddComponent<Chip>();
            chipFsm.Init(session?.EventBus, physicalSeat, denomValue, persistent);
            chipFsm.EnterSpawning();

            // A fixed sorting order of 100 draws chips above sprites with a lower order.
            sr.sortingOrder = 100;
            go.transform.localScale = new Vector3(chip3DSize * scale, chip3DSize * scale, 1f);

            float spawnYaw = Random.Range(0f, 360f);
            float landYaw = spawnYaw + Random.Range(-180f, 270f);
            // X = 90 degrees lays the sprite flat in the horizontal plane, and the random yaw
            // turns it around the vertical axis.
            go.transform.rotation = Quaternion.Euler(90f, spawnYaw, 0f);

            // Uses the seat's own pile size when it reports one, so the pile matches that seat's
            // layout. The Inspector jitters apply only when the extent is 0 or less.
            float jitterX = (extent > 0f) ? extent : chip3DPileXJitter;
            float jitterZ = (extent > 0f) ? extent : chip3DPileZJitter;

            // 着地点 (ChipPile 中心 + ジッタ)
            Vector3 landing = cardWorld
                + new Vector3(Random.Range(-jitterX, jitterX),
                              chip3DCardYOffset + (persistent ? Random.Range(0.0f, 0.003f) : 0f),
                              Random.Range(-jitterZ, jitterZ));

            // The start X and Z sit within a few centimetres of the landing point, so the drop is
            // nearly vertical.
            Vector3 startPos = new Vector3(
                landing.x + Random.Range(-0.03f, 0.03f),
                cardWorld.y + chip3DStartHeight + Random.Range(-0.05f, 0.1f),
                landing.z + Random.Range(-0.02f, 0.02f));
            go.transform.position = startPos;

            float stackDelay = spawnIdx * chipFallStagger;

            Sequence s = DOTween.Sequence();
            s.SetTarget(go);
            s.SetLink(go);
            s.AppendInterval(stackDelay);
            // The three axis moves run in parallel. Y bounces over the full duration, while X and
            // Z settle earlier.
            s.Append(go.transform.DOMoveY(landing.y, chip3DFallDuration).SetEase(Ease.OutBounce).SetLink(go));
            s.Join(go.transform.DOMoveX(landing.x, chip3DFallDuration * 0.7f).SetEase(Ease.OutQuad).SetLink(go));
            s.Join(go.transform.DOMoveZ(landing.z, chip3DFallDuration * 0.7f).SetEase(Ease.OutQuad).SetLink(go));

            var capturedGo = go;
            var rotTween = capturedGo.transform.DORotate(new Vector3(90f, landYaw, 0f), chip3DFallDuration, RotateMode.Fast)
                .SetEase(Ease.OutQuad)
                .SetLink(capturedGo);
            rotTween.OnUpdate(() => { if (capturedGo == null) rotTween.Kill(); });
            s.Join(rotTween);

            // The chip component is told it has landed before the caller's callback runs, so
            // listeners see the landing first.
            s.AppendCallback(() => { chipFsm?.NotifyLanded(); });
            if (onLanded != null) s.AppendCallback(() => onLanded());

            // Non-persistent chips hold, switch to leaving, fade their alpha to 0, and then
            // destroy themselves; persistent chips stay.
            if (!persistent)
            {
                s.AppendInterval(chip3DFadeHold);
                s.AppendCallback(() => { chipFsm?.EnterLeaving(); });
                s.Append(DOTween.To(
                        () => sr.color.a,
                        a => { Color c = sr.color; c.a = a; sr.color = c; },
                        0f, chip3DFadeOut).SetEase(Ease.InQuad));
                s.OnComplete(() => {
                    if (go != null)
                    {
                        chipFsm?.NotifyDisposed();
                        Destroy(go);
                    }
                });
            }

            return go;
        }

        // ----------------------------------------------------------
        // チップ額面分解ヘルパー
        // ----------------------------------------------------------
        // 額面: chipFallSprites の名前から値を解析して降順に並べる。
        // Sprite が未設定・解析失敗時は default denominations (1/5/10/25/50) で fallback。

        private struct ChipDenom
        {
            public Sprite Sprite;
            public int Value;
            public ChipDenom(Sprite s, int v) { Sprite = s; Value = v; }
        }

        /// <summary>
        /// Filled on the first GetDenoms call and never rebuilt afterwards.
        /// </summary>
        private ChipDenom[] denomCache;

        /// <summary>
        /// Builds the denomination list from the sprite names. For example, sprites named chip25,
        /// chip5 and chipX give [25, 5], and chipX is skipped because it parses to 0. Sprites with
        /// the same value are all kept, but after the descending sort the greedy decomposition uses
        /// whichever of them comes first.
        /// </summary>
        private ChipDenom[] GetDenoms()
        {
            if (denomCache != null) return denomCache;

            List<ChipDenom> list = new List<ChipDenom>(8);
            if (chipFallSprites != null)
            {
                for (int i = 0; i < chipFallSprites.Length; i++)
                {
                    Sprite s = chipFallSprites[i];
                    if (s == null) continue;
                    int v = ParseChipDenominationValue(s.name);
                    if (v <= 0) continue;
                    list.Add(new ChipDenom(s, v));
                }
            }
            // When no sprite yields a value, the default values are used with null sprites, which
            // makes Spawn3DChip fall back to ColorOfDenom.
            if (list.Count == 0)
            {
                // Sprite なしの既定額面 (描画は ColorOfDenom の色で fallback)
                int[] defaults = new int[] { 1, 5, 10, 25, 50 };
                for (int i = 0; i < defaults.Length; i++)
                {
                    list.Add(new ChipDenom(null, defaults[i]));
                }
            }
            // The greedy loop in DecomposeIntoChips depends on this largest-first order.
            list.Sort((a, b) => b.Value.CompareTo(a.Value)); // descending

            denomCache = list.ToArray();
            return denomCache;
        }

        // "chip1" / "chip_1" / "chip-1" のような名前から数字部分を抜き出す。
        private static int ParseChipDenominationValue(string spriteName)
        {
            // Accepts names starting with chip in any case, then concatenates every digit after
            // that prefix. For example, chip-25 and Chip_25 both give 25.
            if (string.IsNullOrEmpty(spriteName)) return 0;

            if (!spriteName.StartsWith("chip", System.StringComparison.OrdinalIgnoreCase)) return 0;

            string numPart = spriteName.Substring("chip".Length);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < numPart.Length; i++)
            {
                char c = numPart[i];
                if (c >= '0' && c <= '9') sb.Append(c);
            }

            if (sb.Length == 0) return 0;
            // Digit runs too long for an int fail TryParse and return 0, which GetDenoms then
            // skips.
            if (!int.TryParse(sb.ToString(), out int v)) return 0;
            return v;
        }

        // amount を額面の大きい順に greedy 分解し、chip 1 枚ごとの List を返す。
        // 最小額面で割り切れない端数は切り捨てる。
        private List<ChipDenom> DecomposeIntoChips(int amount)
        {
            // Greedy, largest first. With 50/25/10/5/1, an amount of 37 becomes 25, 10, 1, 1. With
            // only 25 and 5, it becomes 25, 5, 5 and the remaining 2 is dropped, so zero or
            // negative amounts and amounts below the smallest value give an empty list.
            List<ChipDenom> result = new List<ChipDenom>(8);
            if (amount <= 0) return result;

            ChipDenom[] denoms = GetDenoms();
            int remaining = amount;
            for (int i = 0; i < denoms.Length; i++)
            {
                ChipDenom d = denoms[i];
                if (d.Value <= 0) continue;
                while (remaining >= d.Value)
                {
                    result.Add(d);
                    remaining -= d.Value;
                }
            }
            return result;
        }

        // Sprite 未設定時の額面ごとの fallback 色。
        private static Color ColorOfDenom(int denomValue, float alpha)
        {
            // Maps the five default denominations to fixed colours; any other value gets the
            // orange used for sprite-less 2D chips.
            Color c;
            switch (denomValue)
            {
                case 1:  c = new Color(1f, 1f, 1f); break;              // 白 $1
                case 5:  c = new Color(1f, 0.3f, 0.3f); break;          // 赤 $5
                case 10: c = new Color(0.3f, 0.6f, 1f); break;          // 青 $10
                case 25: c = new Color(0.4f, 1f, 0.4f); break;          // 緑 $25
                case 50: c = new Color(0.3f, 0.3f, 0.3f); break;        // 黒 $50
                default: c = new Color(1f, 0.85f, 0.25f); break;        // 橙 custom
            }
            c.a = alpha;
            return c;
        }

        // chip 増加時の降下演出 (着地後フェードアウト)。
        private void SpawnChipFall(int seatIndex, int delta)
        {
            // Splits the gain into chips and spawns them as a short-lived shower on the seat. In
            // 3D the chips fade; in 2D they are UI images that fade out. None of them are added to
            // the persistent piles.
            if (seatIndex < 0 || seatIndex >= seats.Length) return;
            if (delta <= 0) return;

            List<ChipDenom> chipList = DecomposeIntoChips(delta);
            int spawnCount = chipList.Count;
            if (spawnCount == 0) return;
            // Trimming keeps the leading, largest chips. For example, 9 chips with a cap of 8 lose
            // the last, smallest one.
            if (spawnCount > chipFallMaxCount) spawnCount = chipFallMaxCount;

            if (useChip3D) {
                for (int i = 0; i < spawnCount; i++) {
                    ChipDenom raw = chipList[i];
                    Spawn3DChip(
                        seatIndex, raw.Sprite, raw.Value,
                        false, // not persistent = 着地後 fade-out
                        1f, 1f, i, null);
                }
                return;
            }

            PokerTableView.SeatUI ui = seats[DisplayOf(seatIndex)];
            if (ui == null || ui.root == null) return;

            for (int i = 0; i < spawnCount; i++)
            {
                ChipDenom raw = chipList[i];
                SpawnOneFallingChip(ui.root.transform, i, raw.Sprite);
            }
        }

        /// <summary>
        /// Creates one decorative UI chip that falls within the seat panel, holds, fades out and
        /// destroys itself when its sequence completes.
        /// </summary>
        private void SpawnOneFallingChip(Transform parent, int index, Sprite explicitSprite = null)
        {
            GameObject go = new GameObject("FallingChip", typeof(RectTransform));
            go.transform.SetParent(parent, false);

            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(chipFallSize, chipFallSize);

            float startX  = Random.Range(-chipFallXJitter, chipFallXJitter);
            float endX    = startX + Random.Range(-12f, 12f);
            float startY  = chipFallStartY + Random.Range(-20f, 40f);
            float endY    = Random.Range(-14f, 14f);
            float startRotZ = Random.Range(-180f, 180f);
            float endRotZ = startRotZ + Random.Range(-180f, 180f);

            rt.anchoredPosition = new Vector2(startX, startY);
            rt.localRotation = Quaternion.Euler(0f, 0f, startRotZ);

            Image img = go.AddComponent<Image>();
            img.raycastTarget = false;

            // A sprite chosen by the decomposition is used first. Only when it is missing does a
            // random one from the array apply, and then the orange tint.
            Sprite useSprite = (explicitSprite != null) ? explicitSprite : PickRandomChipSprite();
            if (useSprite != null)
            {
                img.sprite = useSprite;
                img.preserveAspect = true;
                img.color = Color.white;
            }
            else
            {
                img.color = new Color(1f, 0.85f, 0.25f, 1f); // fallback: orange (Sprite 未設定時)
            }

            // The randomised duration desynchronises chips in the same burst, so they do not land
            // together.
            float duration = chipFallDuration * Random.Range(0.85f, 1.15f);
            float stackDelay = index * chipFallStagger;

            Vector2 endPos = new Vector2(endX, endY);

            Sequence s = DOTween.Sequence();
            s.SetTarget(go);
            s.AppendInterval(stackDelay);
            s.Append(DOTween.To(
                    () => rt.anchoredPosition,
                    v => rt.anchoredPosition = v,
                    endPos,
                    duration).SetEase(Ease.OutQuad));
            s.Join(rt.DOLocalRotate(new Vector3(0f, 0f, endRotZ), duration, RotateMode.FastBeyond360).SetEase(Ease.OutQuad));
            s.AppendInterval(chipFallHold);
            s.Append(DOTween.To(
                    () => img.color.a,
                    a => { Color c = img.color; c.a = a; img.color = c; },
                    0f,
                    chipFallFadeOut).SetEase(Ease.InQuad));
            s.OnComplete(() => {
                if (go != null) Destroy(go);
            });
        }

        /// <summary>
        /// Tries four random indices and then scans from the start, so any non-null sprite in the
        /// array is eventually found; an empty or all-null array gives null.
        /// </summary>
        private Sprite PickRandomChipSprite()
        {
            if (chipFallSprites == null || chipFallSprites.Length == 0) return null;
            // null が混じっていてもよいように、ランダムに最大 4 回試す
            int len = chipFallSprites.Length;
            for (int attempt = 0; attempt < 4; attempt++)
            {
                Sprite s = chipFallSprites[Random.Range(0, len)];
                if (s != null) return s;
            }
            // 見つからなければ先頭から走査
            for (int i = 0; i < len; i++)
            {
                if (chipFallSprites[i] != null) return chipFallSprites[i];
            }
            return null;
        }

        // ============================================================
        // Seat panel UI
        // ============================================================

        private void EnsureCanvas()
        {
            // An assigned canvas is kept. Otherwise the first overlay canvas found is used, and
            // only if none exists is one created under this object.
            if (hostCanvas != null) return;
            foreach (Canvas c in FindObjectsByType<Canvas>(FindObjectsSortMode.None))
            {
                if (c.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    hostCanvas = c;
                    break;
                }
            }
            if (hostCanvas == null)
            {
                GameObject canvasGo = new GameObject("PokerTableCanvas");
                canvasGo.transform.SetParent(transform, false);
                hostCanvas = canvasGo.AddComponent<Canvas>();
                hostCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // The created canvas scales against 1280x720 with match 1, that is by height, so
                // the pixel offsets in SeatPositions scale with the screen height.
                hostCanvas.sortingOrder = 80;
                CanvasScaler scaler = canvasGo.AddComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1280f, 720f);
                scaler.matchWidthOrHeight = 1f;
                canvasGo.AddComponent<GraphicRaycaster>();
            }
        }

        /// <summary>
        /// Builds the fallback hierarchy under the canvas, using the same child names that
        /// BindToSceneHierarchy looks for.
        /// </summary>
        private void BuildUI()
        {
            root = new GameObject("PokerTableView_Root");
            root.transform.SetParent(hostCanvas.transform, false);
            RectTransform rt = root.AddComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;

            // Placed above the top seat panel, and UpdateUI rewrites it every frame with the
            // phase, round and dealer button.
            phaseText = MakeText(root.transform, "—", new Vector2(0f, 296f), 12, TextAlignmentOptions.Center, 400f, FontStyles.Normal);
            phaseText.gameObject.name = "PhaseText";

            for (int i = 0; i < 6; i++)
            {
                seats[i] = BuildSeatPanel(i, SeatPositions[i]);
            }
        }

        /// <summary>
        /// Creates a panel with its name, chips and bet texts and a hidden full-size fold overlay,
        /// but no badge.
        /// </summary>
        private PokerTableView.SeatUI BuildSeatPanel(int seatIndex, Vector2 anchoredPos)
        {
            PokerTableView.SeatUI ui = new PokerTableView.SeatUI();
            GameObject panel = new GameObject($"Seat_{seatIndex}");
            panel.transform.SetParent(root.transform, false);
            RectTransform rt = panel.AddComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            // Display seat 0, the local player at bottom centre, gets the larger panel size.
            rt.sizeDelta = seatIndex == 0 ? SelfSeatSize : SeatSize;
            rt.anchoredPosition = anchoredPos;

            Image bg = panel.AddComponent<Image>();
            bg.color = new Color(0.08f, 0.12f, 0.18f, 0.85f);
            ui.bgFrame = bg;
            ui.root = panel;

            ui.nameText = MakeText(panel.transform, "—", new Vector2(0f, 18f), 14, TextAlignmentOptions.Center, 160f, FontStyles.Bold);
            ui.nameText.gameObject.name = "NameText";

            ui.chipsText = MakeText(panel.transform, "0", new Vector2(0f, 0f), 12, TextAlignmentOptions.Center, 160f, FontStyles.Normal);
            ui.chipsText.color = new Color(1f, 0.9f, 0.55f, 1f);
            ui.chipsText.gameObject.name = "ChipsText";

            ui.betText = MakeText(panel.transform, "", new Vector2(0f, -18f), 11, TextAlignmentOptions.Center, 160f, FontStyles.Normal);
            ui.betText.color = new Color(0.6f, 1f, 0.6f, 1f);
            ui.betText.gameObject.name = "BetText";

            GameObject foldGo = new GameObject("FoldOverlay");
            foldGo.transform.SetParent(panel.transform, false);
            RectTransform foldRt = foldGo.AddComponent<RectTransform>();
            foldRt.anchorMin = Vector2.zero;
            foldRt.anchorMax = Vector2.one;
            foldRt.offsetMin = Vector2.zero;
            foldRt.offsetMax = Vector2.zero;
            Image fold = foldGo.AddComponent<Image>();
            fold.color = new Color(0f, 0f, 0f, 0.6f);
            fold.raycastTarget = false;
            ui.foldOverlay = fold;
            // Starts hidden; PaintSeat shows it only for folded seats.
            ui.foldOverlay.gameObject.SetActive(false);

            return ui;
        }

        // scene に配置済の PokerTableView_Root があればそれに bind する。無ければ false。
        private bool BindToSceneHierarchy()
        {
            // Searches under the canvas first and then scene-wide, where GameObject.Find returns
            // only active objects. It returns true even when some Seat_n children are missing, and
            // those entries stay null.
            if (hostCanvas == null) return false;

            Transform rootTf = FindDescendantByName(hostCanvas.transform, "PokerTableView_Root");
            if (rootTf == null)
            {
                GameObject found = GameObject.Find("PokerTableView_Root");
                if (found != null) rootTf = found.transform;
            }
            if (rootTf == null) return false;

            root = rootTf.gameObject;
            phaseText = rootTf.Find("PhaseText")?.GetComponent<TMP_Text>();

            for (int i = 0; i < 6; i++)
            {
                Transform seatTf = rootTf.Find($"Seat_{i}");
                if (seatTf == null)
                {
                    // A missing seat is left null; later code that indexes seats directly needs
                    // all six present.
                    seats[i] = null;
                    continue;
                }
                PokerTableView.SeatUI ui = new PokerTableView.SeatUI();
                ui.root = seatTf.gameObject;
                ui.bgFrame = seatTf.GetComponent<Image>();
                ui.nameText = seatTf.Find("NameText")?.GetComponent<TMP_Text>();
                ui.chipsText = seatTf.Find("ChipsText")?.GetComponent<TMP_Text>();
                ui.betText = seatTf.Find("BetText")?.GetComponent<TMP_Text>();
                ui.foldOverlay = seatTf.Find("FoldOverlay")?.GetComponent<Image>();

                Transform badgeTf = seatTf.Find("BadgeLabel");
                if (badgeTf != null)
                {
                    ui.badgeRoot = badgeTf.gameObject;
                    ui.badgeBg = badgeTf.GetComponent<Image>();
                    ui.badgeText = badgeTf.Find("BadgeText")?.GetComponent<TMP_Text>();
                    // Badges start hidden at bind time, whatever state the scene saved them in.
                    if (ui.badgeRoot != null) ui.badgeRoot.SetActive(false);
                }
                seats[i] = ui;
            }
            return true;
        }

        /// <summary>
        /// A depth-first search that checks the parent itself first and returns the first match.
        /// </summary>
        private static Transform FindDescendantByName(Transform parent, string name)
        {
            if (parent == null) return null;
            if (parent.name == name) return parent;
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform found = FindDescendantByName(parent.GetChild(i), name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// The object is named after its initial text, and every label gets a fixed height of 26
        /// px.
        /// </summary>
        private TMP_Text MakeText(Transform parent, string text, Vector2 anchoredPos, int fontSize, TextAlignmentOptions align, float width, FontStyles style = FontStyles.Normal)
        {
            GameObject go = new GameObject("Text_" + text);
            go.transform.SetParent(parent, false);
            RectTransform rt = go.AddComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(width, 26f);
            rt.anchoredPosition = anchoredPos;

            TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
            tmp.text = text;
            tmp.fontSize = fontSize;
            tmp.alignment = align;
            tmp.fontStyle = style;
            tmp.color = Color.white;
            tmp.raycastTarget = false;
            // Rich text must stay on, because ResetSeat writes colour and italic tags into
            // nameText.
            tmp.richText = true;
            return tmp;
        }

        /// <summary>
        /// Every existing panel starts hidden, and the flag set at the end lets
        /// UpdateSeatPanelActivation begin toggling them.
        /// </summary>
        private void InitializeAllSeatPanelsInactive()
        {
            for (int i = 0; i < 6; i++)
            {
                if (seats[i] == null || seats[i].root == null) continue;
                GameObject panel = seats[i].root;
                if (panel.activeSelf)
                {
                    panel.SetActive(false);
                    UnityEngine.Debug.Log("[SeatPanel] " + panel.name + " → INACTIVE (init: 接続前は全 seat 非表示)");
                }
                seatPanelLastActiveLogged[i] = false;
            }
            seatPanelLastActiveInitialized = true;
        }

        // 着席状態に合わせて seat panel の表示を切り替える。
        private void UpdateSeatPanelActivation()
        {
            // Walks physical seats and maps each to its display panel, so a panel shows exactly
            // when its physical seat is occupied.
            if (session == null) return;
            if (!seatPanelLastActiveInitialized) return;

            for (int physical = 0; physical < 6; physical++)
            {
                int display = DisplayOf(physical);
                if (display < 0 || display >= 6 || seats[display] == null || seats[display].root == null) continue;

                bool occupied = IsSeatOccupiedPhysical(physical);
                GameObject panel = seats[display].root;
                // The panel is changed and logged only when its active state differs, so steady
                // frames cause no work.
                if (panel.activeSelf != occupied)
                {
                    panel.SetActive(occupied);
                    string reason = occupied
                        ? (session.MySeatIndex == physical ? "Self joined" : "NPC/Other joined")
                        : "player left";
                    UnityEngine.Debug.Log("[SeatPanel] " + panel.name + " → " + (occupied ? "ACTIVE" : "INACTIVE") + "  (" + reason + ")");
                    seatPanelLastActiveLogged[physical] = occupied;
                }
            }
        }

        /// <summary>
        /// With no session or a negative seat, the index is returned unchanged. Otherwise the
        /// mapping comes from TableLayout.DisplaySeatOf relative to the local seat.
        /// </summary>
        private int DisplayOf(int physicalSeat)
        {
            if (session == null || physicalSeat < 0) return physicalSeat;
            return TableLayout.DisplaySeatOf(physicalSeat, session.MySeatIndex);
        }

        /// <summary>
        /// A seat counts as occupied if it is the local seat or appears in OtherPlayers; a null
        /// OtherPlayers list means only the local seat counts.
        /// </summary>
        private bool IsSeatOccupiedPhysical(int physical)
        {
            if (session == null) return false;
            if (session.MySeatIndex == physical) return true;
            IReadOnlyList<RemotePlayerView> others = session.OtherPlayers;
            if (others == null) return false;
            for (int i = 0; i < others.Count; i++)
            {
                if (others[i].SeatIndex == physical) return true;
            }
            return false;
        }

        /// <summary>
        /// Every frame, all six panels are reset and then the occupied seats are painted over them,
        /// so a seat that was vacated falls back to the empty look without any extra tracking.
        /// </summary>
        private void UpdateUI()
        {
            if (phaseText != null)
            {
                phaseText.text = $"{session.CurrentPhase}  R{session.RoundIndex}  Btn:{session.DealerButton}";
            }

            for (int i = 0; i < 6; i++)
            {
                ResetSeat(seats[i]);
            }

            int mySeat = session.MySeatIndex;
            if (mySeat >= 0 && mySeat < 6)
            {
                // The preview is subtracted before the hold is applied. For example, with Chips
                // 500 and a preview of 120 the panel shows 380, but during a showdown hold with a
                // snapshot of 500 it shows 500.
                int shownChips = Mathf.Max(0, session.Chips - selfPreviewDelta);
                shownChips = ResolveDisplayedChipsForSeat(mySeat, shownChips);
                bool isActor = highlightedActorSeat == mySeat || drawHighlightedSeats.Contains(mySeat);
                PaintSeat(seats[DisplayOf(mySeat)], global::L10n.T("you"), shownChips, session.TotalBet, session.Folded, isActor);
            }

            foreach (RemotePlayerView rp in session.OtherPlayers)
            {
                if (rp.SeatIndex < 0 || rp.SeatIndex >= 6) continue;
                bool isActor = highlightedActorSeat == rp.SeatIndex || drawHighlightedSeats.Contains(rp.SeatIndex);
                // Remote seats have no preview, so only the showdown hold can replace their live
                // chips.
                int shownChips = ResolveDisplayedChipsForSeat(rp.SeatIndex, rp.Chips);
                PaintSeat(seats[DisplayOf(rp.SeatIndex)], rp.Name, shownChips, rp.TotalBet, rp.Folded, isActor);
            }
        }

        /// <summary>
        /// Resets a panel to the dim empty style; the italic grey name needs richText on the label.
        /// </summary>
        private void ResetSeat(PokerTableView.SeatUI ui)
        {
            ui.nameText.text = "<color=#666666><i>empty</i></color>";
            ui.chipsText.text = "";
            ui.betText.text = "";
            ui.bgFrame.color = new Color(0.06f, 0.08f, 0.12f, 0.4f);
            ui.foldOverlay.gameObject.SetActive(false);
        }

        /// <summary>
        /// Styles are applied in a fixed order of priority: folded first, then current actor, then
        /// normal. A folded seat is never shown as the actor, even while highlighted.
        /// </summary>
        private void PaintSeat(PokerTableView.SeatUI ui, string name, int chips, int totalBet, bool folded, bool isCurrentActor)
        {
            ui.nameText.text = string.IsNullOrEmpty(name) ? "—" : name;
            ui.chipsText.text = $"{chips}";
            ui.betText.text = totalBet > 0 ? $"{totalBet}" : "";

            if (folded)
            {
                ui.bgFrame.color = new Color(0.05f, 0.05f, 0.05f, 0.7f);
                ui.foldOverlay.gameObject.SetActive(true);
                return;
            }
            if (isCurrentActor)
            {
                ui.bgFrame.color = new Color(0.95f, 0.78f, 0.18f, 0.92f);
                ui.foldOverlay.gameObject.SetActive(false);
                return;
            }
            ui.bgFrame.color = new Color(0.08f, 0.12f, 0.18f, 0.85f);
            ui.foldOverlay.gameObject.SetActive(false);
        }

        // seat panel 上辺中央から yPixelOffset 上の画面位置を world 座標に変換して返す。
        public Vector3 GetSeatBadgeWorldPos(int seatIndex, Camera cam, float yPixelOffset = 36f, float cameraDepth = 1f)
        {
            // The seat argument is physical and is converted with DisplayOf. Any failure, such as
            // a missing camera, an out-of-range seat or a missing panel, returns Vector3.zero.
            if (cam == null) cam = Camera.main;
            if (cam == null) return Vector3.zero;
            if (seatIndex < 0 || seatIndex >= seats.Length) return Vector3.zero;

            PokerTableView.SeatUI ui = seats[DisplayOf(seatIndex)];
            if (ui == null || ui.root == null) return Vector3.zero;

            RectTransform rt = ui.root.GetComponent<RectTransform>();
            if (rt == null) return Vector3.zero;

            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            // GetWorldCorners lists bottom-left, top-left, top-right and bottom-right, so the
            // average of the second and third is the top-centre. On an overlay canvas these
            // corners are screen pixels, and the Z coordinate passed to ScreenToWorldPoint is the
            // distance in front of the camera.
            Vector3 topCenter = (corners[1] + corners[2]) * 0.5f;
            Vector3 screenPos = new Vector3(topCenter.x, topCenter.y + yPixelOffset, cameraDepth);
            return cam.ScreenToWorldPoint(screenPos);
        }
    }
}
