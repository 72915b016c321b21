/*
 * Turns a card-game session's events into timed visuals: each dealt card, hole reveal, split, hand
 * change and round result starts a coroutine that waits, animates through HandsView, and publishes
 * begin/end events on the session's EventBus. The coroutines coordinate through three shared
 * counters (pending player card animations, pending post-card work, pending dealer card
 * animations). Later stages poll these counters until they reach zero, with a time cap so a lost
 * callback cannot stall the round. Bind must run before any event arrives: it drops the previous
 * session, snapshots timings, builds the phase-to-feedback map, subscribes handlers and binds
 * panels and state components. OnRoundStarted resets all per-round state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Feedbacks;
using Blackjack.Adapters;
using Blackjack.Logic;
using Blackjack.Views.Panels;
using Blackjack.Views.StateComponents;
using Minigame.Shell;
using Minigame.Shell.Boundary;

namespace Blackjack.Views
{
    /// <summary>
    /// Bridges Logic session events to MMF演出 and Panel updates.
    /// </summary>
    public sealed class RoundOrchestrator : MonoBehaviour
    {
        /// <summary>
        /// Makes sure InitialDealBegin is published only once per round, by whichever initial-batch
        /// card (player or dealer) finishes its stagger first; it is cleared in OnRoundStarted.
        /// </summary>
        bool initialDealBeginPublished;

        /// <summary>
        /// When a profile is assigned, LoadTimingValues takes every cached timing from it and
        /// ignores all the legacy fields below. The bet-sink duration in ShowResultsThenTick is
        /// read from the profile directly, with a fixed 0.6 s fallback.
        /// </summary>
        [Header("★ Timing Profile (推奨)")]
        [Tooltip("BlackjackTimingProfile ScriptableObject。アサインすると下記 legacy SerializeField を上書き。\n未アサインなら legacy 値が fallback として使われる (既存シーン互換)。")]
        [SerializeField] BlackjackTimingProfile timingProfile;

        [Header("Timing — Object Appear (legacy)")]
        [Tooltip("シーン入場後、オブジェクト出現演出を再生するまでの待機")]
        [SerializeField] float onEnterAppearDelay;

        [Header("Timing — Bet Phase")]
        [Tooltip("ベット確定 → 最初のカード配布までの「スタート演出」時間。\nRound Start バッジ (= roundStartBadgePrefab) はこの時間だけ画面中央に表示され、\n経過と同時に Destroy されて初期配布アニメが始まる。両者の寿命は同値で連動。")]
        [SerializeField] float betLockToDealDelay = 2f;

        [Header("Timing — Card Dealing")]
        [Tooltip("(legacy) 旧: 初期 4 枚を 1 枚ずつ配る間隔。新しい stagger には _initialDealStaggerInterval を使う。")]
        [SerializeField] float initialCardDealInterval = 0.1f;
        [Tooltip("初期 4 枚配布の per-card stagger (秒)。\nベット確定演出後、N 枚目のカードは _betLockToDealDelay + N * _initialDealStaggerInterval 後にアニメ開始。\n0.1s = 「２枚いっぺんではなく 0.1 秒ずらして」仕様準拠。\nPVP の同 snapshot race にも対応 (sync-order で stagger 強制)。")]
        [SerializeField] float initialDealStaggerInterval = 0.1f;
        [Tooltip("初期配布完了 → ボタン出現演出までの待機")]
        [SerializeField] float hitStandAppearDelay = 0.4f;
        [Tooltip("Hit/Stand ボタン出現 MMF アニメが終わるまでの待機 (秒)。\nこの時間が経過してから session.Tick → カウントダウンバー表示が始まる。")]
        [SerializeField] float buttonAppearAnimDuration = 0.5f;
        [Tooltip("Hit ボタン押下 → 追加カードが見えるまでの待機")]
        [SerializeField] float hitCardRevealDelay = 0.3f;
        [Tooltip("カードアニメ完了 → 合計値テキスト更新が反映 → バーストバッジ表示までの短い猶予 (秒)。\nsettled 直後にバッジを出すと「合計値が古いまま BUST 表示」になる瞬間があるため、\n1 フレーム以上待って HandsView.Update が SetTotal を反映してから表示する。")]
        [SerializeField] float bustBadgeAppearDelay = 0.3f;
        [Tooltip("バーストバッジ MMF 演出が「出終わる」までの推定時間 (秒)。\nStage 1 待機。MMF_Badge_Bust prefab の演出 timeline 長さに合わせて Inspector で調整。\nデフォルト 0.6s は典型的な fade-in + scale punch の所要時間想定。")]
        [SerializeField] float bustBadgeAnimationDuration = 0.6f;
        [Tooltip("バーストバッジ演出 (Stage 1) が出終わった後、camera 遷移までの最終 hold 時間 (秒)。\nStage 2 待機 = ユーザーがバースト結果を読む時間。「バーストが出終わってから 1 秒 → camera 遷移」を意図。")]
        [SerializeField] float splitBustHoldDuration = 1f;
        [Tooltip("スプリット中に Double した時、カード設置 + 合計値更新が見えてから次のハンドへ camera 遷移するまでのホールド時間 (秒)。\nDouble = 1 枚配布 → 合計確定 → 強制 stand → 次ハンド という流れだが、ユーザーが結果を読む間が必要。")]
        [SerializeField] float splitDoubleHoldDuration = 1.0f;
        [Tooltip("CPU プレイヤーの「考え中」演出時間 (秒)。CpuThinking 状態の見せ場。")]
        [SerializeField] float cpuThinkingDuration = 0.7f;
        [Tooltip("ハンド/プレイヤー切替時のカメラ移動アニメ時間 (秒)。AdvancingHand 状態の見せ場。")]
        [SerializeField] float advancingHandDuration = 0.4f;

        [Header("Timing — Dealer Turn")]
        [Tooltip("Stand → ホールカードめくりまでの待機")]
        [SerializeField] float standToHoleRevealDelay = 1.0f;
        [Tooltip("ホールカードめくり後、ディーラー追加カードまでの保持時間")]
        [SerializeField] float holeRevealHoldDuration = 0.5f;
        [Tooltip("ディーラー追加カード間隔")]
        [SerializeField] float dealerDrawInterval = 0.7f;
        [Tooltip("ディーラー最終カード描画 → WIN/LOSE 表示までの待機。\n役 (Bust/BJ/Nice21) badge を視認できる猶予を確保するために 2 秒に延長 (旧 1 秒)。")]
        [SerializeField] float dealerEndToResultDelay = 2f;

        [Header("Timing — Result")]
        [Tooltip("BUST/BLACKJACK 即時オーバーレイの自動非表示時間")]
        [SerializeField] float instantOverlayHoldDuration = 1.2f;
        [Tooltip("SHOWDOWN! 自動非表示時間")]
        [SerializeField] float showdownHoldDuration = 1.0f;
        [Tooltip("CPU 戦の結果表示後、次ラウンドへ進むまでの待機")]
        [SerializeField] float cpuIntermissionAutoAdvance = 3f;
        [Tooltip("WIN/LOSE/PUSH 文字演出が出てから bet チップ移動アニメ開始までの待機 (秒)")]
        [SerializeField] float betAnimationStartDelay = 0.5f;
        [Tooltip("chip 移動アニメ完了 → カード右はけ sweep 開始までの待機 (秒)。2026-06-13 追加。")]
        [SerializeField] float cardSweepStartDelay = 0.4f;

        // Cached at Bind from timingProfile, falling back to the legacy SerializeField values.
        float _betLockToDealDelay, _initialCardDealInterval, _initialDealStaggerInterval;
        float _hitStandAppearDelay, _buttonAppearAnimDuration, _hitCardRevealDelay;
        float _bustBadgeAppearDelay, _bustBadgeAnimationDuration, _splitBustHoldDuration, _splitDoubleHoldDuration;
        float _advancingHandDuration;
        float _standToHoleRevealDelay, _holeRevealHoldDuration, _dealerDrawInterval;
        float _dealerEndToResultDelay, _instantOverlayHoldDuration, _showdownHoldDuration;
        float _betAnimationStartDelay, _cardSweepStartDelay, _onEnterAppearDelay;

        [Header("Panels")]
        [SerializeField] HandsView handsView;
        [SerializeField] ActionsPanel actionsPanel;
        [SerializeField] Panels.ResultPanel resultPanel;
        [SerializeField] BettingPanel bettingPanel;
        [SerializeField] Panels.GameStatusPanel gameStatusPanel;
        [SerializeField] WaitingPanel waitingPanel;
        [SerializeField] GlobalControlsPanel globalControlsPanel;

        [Header("Feedbacks — Round Flow (legacy)")]
        [SerializeField] MMF_Player onEnterFeedbacks;          // シーン入場時
        [SerializeField] MMF_Player roundStartFeedbacks;       // OnRoundStarted (WaitingForBet 相当)
        [SerializeField] MMF_Player betLockedStartFeedbacks;   // ベット確定直後
        [SerializeField] MMF_Player playerCardDealFeedbacks;   // プレイヤーのカード配布時
        [SerializeField] MMF_Player dealerCardDealFeedbacks;   // ディーラーの初期ディール
        [SerializeField] MMF_Player dealerHoleRevealFeedbacks; // ホールカードめくり
        [SerializeField] MMF_Player hitStandAppearFeedbacks;   // Hit/Stand 出現

        // Phase-driven feedback map (built at Bind time)
        Dictionary<RoundPhase, PhaseFeedbackBinding> phaseFeedbackMap;

        /// <summary>Inspector で宣言的に RoundPhase ごとの MMF をバインド。
        /// ENTER 時に onEnter、EXIT 時に onExit を Play する。</summary>
        [Serializable]
        public class PhaseFeedbackBinding
        {
            /// <summary>
            /// Key in phaseFeedbackMap. If two entries share a phase, the later one in the list
            /// replaces the earlier.
            /// </summary>
            public RoundPhase phase;
            [Tooltip("そのフェーズに ENTER した瞬間に再生する MMF (任意)")]
            public MMF_Player onEnter;
            [Tooltip("そのフェーズから EXIT した瞬間に再生する MMF (任意)")]
            public MMF_Player onExit;
        }

        [Header("Feedbacks — Phase-driven (recommended)")]
        [Tooltip("RoundPhase ごとに ENTER/EXIT で再生する MMF を Inspector で宣言的にバインド。\n16 ステップ canonical flow に対応。新規 SE / カメラ / 演出はこちらで配線推奨。")]
        [SerializeField] List<PhaseFeedbackBinding> phaseFeedbacks = new List<PhaseFeedbackBinding>();

        /// <summary>
        /// Null while unbound. Coroutines that query hands test it before reading.
        /// </summary>
        IGameSession session;
        bool sessionFinished;
        /// <summary>
        /// Cached from session.EventBus in Bind and cleared in UnbindCurrent, so Pub does nothing
        /// while unbound.
        /// </summary>
        BlackjackEventBus bus;

        /// <summary>フェーズの演出完了通知。</summary>
        public event Action<RoundPhase> OnPhaseVisuallyComplete;
        /// <summary>
        /// Raised for RoundStart, InitialDeal, SplitDeal, DealerStandAndRevealHole, ResolveDisplay
        /// and ChipAnimation once their visuals have run.
        /// </summary>
        void EmitVisualComplete(RoundPhase phase)
        {
            OnPhaseVisuallyComplete?.Invoke(phase);
        }

        /// <summary>Publish a typed command on the bound session's EventBus. No-op when bus is null
        /// (session unbound, e.g. during scene teardown or before Bind).</summary>
        void Pub<T>(T ev) where T : struct => bus?.Publish(ev);

        bool entryAnimationDone;
        /// <summary>
        /// Once set, newly dealt cards get batch index -1 and use hit/dealer-draw timing instead of
        /// the stagger. It is reset in OnRoundStarted.
        /// </summary>
        bool initialDealCompleteFired;
        /// <summary>
        /// Counts both player and dealer cards rendered this round. The initial deal is closed by
        /// whichever reveal coroutine brings it exactly to totalInitialCards.
        /// </summary>
        int initialDealCardsRendered;
        /// <summary>
        /// Set to 4 in OnRoundStarted and compared with initialDealCardsRendered; anything dealt at
        /// index 4 or later counts as a dealer-turn draw.
        /// </summary>
        int totalInitialCards;

        Coroutine autoAdvanceCoroutine;

        /// <summary>★ カードアニメ進行中ならば、次アクションを抑止するためのゲート。
        /// ActionsPanel 等が参照。
        ///   - pendingPlayerCardAnimations > 0: 配布中のカードアニメ再生中
        ///   - pendingPostCardCoroutines > 0: 配布アニメ後の RevealPlayerCardThenTick coroutine の継続中
        /// </summary>
        public bool IsPlayerCardOrPostPending => pendingPlayerCardAnimations > 0 || pendingPostCardCoroutines > 0;

        /// <summary>★ ボタン出現 MMF アニメの所要時間 (秒)。</summary>
        public float ButtonAppearAnimDuration => _buttonAppearAnimDuration;

        /// <summary>
        /// Runs on every enable, so re-enabling the object replays the entry feedback.
        /// </summary>
        void OnEnable()
        {
            StartCoroutine(EnterAnimationCoroutine());
        }

        /// <summary>
        /// Reads the cached _onEnterAppearDelay, which LoadTimingValues fills during Bind.
        /// </summary>
        System.Collections.IEnumerator EnterAnimationCoroutine()
        {
            if (_onEnterAppearDelay > 0f) yield return new WaitForSeconds(_onEnterAppearDelay);
            Play(onEnterFeedbacks);
            entryAnimationDone = true;
        }

        /// <summary>
        /// Requires a non-null session, because session.EventBus is read right away. Unbinding
        /// first means re-binding the same session does not subscribe the handlers twice, and
        /// timings are cached before any handler can fire.
        /// </summary>
        public void Bind(IGameSession session)
        {
            UnbindCurrent();
            this.session = session;
            sessionFinished = false;
            bus = session.EventBus;
            // Refresh cached timing values from Inspector so designers can re-tune without a scene reload.
            LoadTimingValues();

            // Build phase-driven feedback map from the Inspector-configured list
            phaseFeedbackMap = new Dictionary<RoundPhase, PhaseFeedbackBinding>();
            // A null list just leaves the map empty, so phase events play nothing.
            if (phaseFeedbacks != null)
            {
                foreach (var b in phaseFeedbacks)
                {
                    if (b == null) continue;
                    // Assigning through the indexer, rather than Add, lets a duplicate phase
                    // overwrite the earlier entry instead of throwing.
                    phaseFeedbackMap[b.phase] = b;
                }
            }

            // Each subscription here has a matching removal in UnbindCurrent; keep the two lists
            // in step when adding an event.
            session.PlayerCardDealt += OnPlayerCardDealt;
            session.DealerCardDealt += OnDealerCardDealt;
            session.OnDealerHoleRevealed += OnDealerHoleRevealedRaw;
            session.OnRoundStarted += OnRoundStarted;
            session.OnRoundResolved += OnRoundResolved;
            session.OnSessionFinished += OnSessionFinished;
            session.OnError += OnError;
            session.OnHandSplit += OnHandSplitRaw;
            session.OnActiveHandChanged += OnActiveHandChangedRaw;
            session.OnPhaseEnter += OnPhaseEnter;
            session.OnPhaseExit  += OnPhaseExit;

            handsView?.Bind(session);
            actionsPanel?.Bind(session);
            bettingPanel?.Bind(session);
            // ResultPanel is display-only; no bind needed.
            gameStatusPanel?.Bind(session);
            waitingPanel?.Bind(session);
            globalControlsPanel?.Bind(session);

            // ★ 状態遷移コンポーネント (SC) への bind。子 SC を再帰的に列挙して IGameSession を渡す。
            BindStateComponents();
        }

        /// <summary>★ 子 SC を bind し、PlayerBadgeStateComponent を取得する。</summary>
        void BindStateComponents()
        {
            // includeInactive is true, so state components on inactive children are bound as well;
            // the second argument is passed as null.
            foreach (var sc in GetComponentsInChildren<StateComponentBase>(true))
                sc.Bind(session, null);

            // ★ playerBadgeSC が必須。未配線なら player 役 badge 演出が
            //   沈黙するため、Bind 段階で警告を出して inspector で気付けるようにする。
            playerBadgeSC = GetComponentInChildren<PlayerBadgeStateComponent>(true);
            if (playerBadgeSC == null)
            {
                Debug.LogWarning("[Orch] PlayerBadgeStateComponent 未配線 — player 役 badge (Bust/Nice21/NaturalBJ) 演出が出ません。");
            }
        }

        void UnbindStateComponents()
        {
            foreach (var sc in GetComponentsInChildren<StateComponentBase>(true))
                sc.Unbind();
        }

        public void Unbind()
        {
            UnbindCurrent();
        }

        /// <summary>
        /// Returns at once when no session is bound, so OnDestroy, Unbind and Bind can all call it
        /// repeatedly.
        /// </summary>
        void UnbindCurrent()
        {
            if (session == null) return;
            session.PlayerCardDealt -= OnPlayerCardDealt;
            session.DealerCardDealt -= OnDealerCardDealt;
            session.OnDealerHoleRevealed -= OnDealerHoleRevealedRaw;
            session.OnRoundStarted -= OnRoundStarted;
            session.OnRoundResolved -= OnRoundResolved;
            session.OnSessionFinished -= OnSessionFinished;
            session.OnError -= OnError;
            session.OnHandSplit -= OnHandSplitRaw;
            session.OnActiveHandChanged -= OnActiveHandChangedRaw;
            session.OnPhaseEnter -= OnPhaseEnter;
            session.OnPhaseExit  -= OnPhaseExit;

            handsView?.Unbind();
            actionsPanel?.Unbind();
            bettingPanel?.Unbind();
            gameStatusPanel?.Unbind();
            waitingPanel?.Unbind();
            globalControlsPanel?.Unbind();
            UnbindStateComponents();

            // StopAllCoroutines also ends any running reveal, hole, advance and result coroutines.
            // The pending counters keep their values until the next OnRoundStarted zeroes them.
            if (autoAdvanceCoroutine != null) StopCoroutine(autoAdvanceCoroutine);
            autoAdvanceCoroutine = null;
            StopAllCoroutines();
            session = null;
            bus = null;
        }

        void OnDestroy() { UnbindCurrent(); }

        void OnPhaseEnter(RoundPhase phase)
        {
            // Plays nothing when the phase has no binding or its onEnter slot is empty.
            if (phaseFeedbackMap != null && phaseFeedbackMap.TryGetValue(phase, out var binding))
            {
                if (binding.onEnter != null) Play(binding.onEnter);
            }
        }

        void OnPhaseExit(RoundPhase phase)
        {
            if (phaseFeedbackMap != null && phaseFeedbackMap.TryGetValue(phase, out var binding))
            {
                if (binding.onExit != null) Play(binding.onExit);
            }
            // ★ SplitDeal 終了 = camera が次ハンドに sync される時点。
            // まだ予約されていなければここで camera sync を挟む。
            if (phase == RoundPhase.SplitDeal && !splitCameraSyncScheduled)
            {
                splitCameraSyncScheduled = true;
                StartCoroutine(SyncCameraAfterSplitVisualSettle());
            }
        }

        /// <summary>
        /// Stores the session result for the Result scene and loads it. The bound session's
        /// handlers stay attached until OnDestroy unbinds them.
        /// </summary>
        void OnSessionFinished(SessionResult result)
        {
            sessionFinished = true;
            // 結果は Boundary.PendingResult に格納し、Result シーンへ遷移する。
            PendingResult.Set(GetCurrentLauncherSession(), result);
            SceneRouter.Load("Result");
        }

        /// <summary>
        /// Uses the session already stored in PendingResult and only asks LauncherBridge when that
        /// is null.
        /// </summary>
        LauncherSession GetCurrentLauncherSession()
        {
            // PendingResult.Session が未設定なら LauncherBridge に再問い合わせ。
            return PendingResult.Session ?? LauncherBridge.ReadSession();
        }

        void OnError(string message)
        {
            Debug.LogError($"[Blackjack] {message}");
        }

        /// <summary>
        /// Every feedback, legacy or phase-driven, is routed through FeedbackGate.Play rather than
        /// played directly.
        /// </summary>
        void Play(MMF_Player p) => FeedbackGate.Play(p);

        // ---- Raw session event handlers: orchestrate analysis + animation + tick ----

        void OnRoundResolved(RoundResult result, int delta)
        {
            StartCoroutine(ShowResultsThenTick());
        }

        /// <summary>
        /// 残りのカード演出を待ってから結果表示 → chip 移動 → カード sweep の順に publish する。
        /// </summary>
        System.Collections.IEnumerator ShowResultsThenTick()
        {
            // Each gate gives up after 8 s of frame time, so a counter that never reaches zero
            // delays the result rather than blocking it.
            float gateGuard = 0f;
            while (pendingPostCardCoroutines > 0 && gateGuard < 8f)
            {
                gateGuard += Time.deltaTime;
                yield return null;
            }
            float dealerGate = 0f;
            while (pendingDealerCardAnimations > 0 && dealerGate < 8f)
            {
                dealerGate += Time.deltaTime;
                yield return null;
            }
            // With default timings and no profile, CardSweepBegin follows the cleared gates by 2 +
            // 0.5 + 0.6 + 0.4 = 3.5 s.
            if (_dealerEndToResultDelay > 0f) yield return new WaitForSeconds(_dealerEndToResultDelay);

            // ResolveDisplayBegin and ResolveDisplayEnd are published in the same frame; how long
            // the result stays visible is up to their subscribers.
            Pub(new ResolveDisplayBegin());
            EmitVisualComplete(RoundPhase.ResolveDisplay);
            Pub(new ResolveDisplayEnd());

            yield return new WaitForSeconds(_betAnimationStartDelay);
            Pub(new ChipAnimationBegin());
            // This value comes straight from the profile and is not part of the LoadTimingValues
            // snapshot, so with no profile it is always 0.6 s.
            float betSinkDuration = timingProfile != null ? timingProfile.betSinkDuration : 0.6f;
            yield return new WaitForSeconds(betSinkDuration);
            EmitVisualComplete(RoundPhase.ChipAnimation);
            Pub(new ChipAnimationEnd());

            if (_cardSweepStartDelay > 0f) yield return new WaitForSeconds(_cardSweepStartDelay);
            Pub(new CardSweepBegin());
        }

        /// <summary>
        /// Decremented when a player card's settle callback fires or its 5 s guard expires. It is
        /// clamped at zero because OnRoundStarted may zero it while coroutines from the previous
        /// round are still running.
        /// </summary>
        int pendingPlayerCardAnimations;
        /// <summary>
        /// Raised for each player card and for each deferred Nice21 badge, and lowered only after
        /// badges and the initial-deal close step. Dealer draws, the hole reveal, the split camera
        /// sync, hand advance and the result sequence all wait on it.
        /// </summary>
        int pendingPostCardCoroutines;
        /// <summary>
        /// Lowered exactly once per dealer card, either by the settle callback or by the fallback
        /// after the 5 s guard.
        /// </summary>
        int pendingDealerCardAnimations;
        /// <summary>
        /// Limits the dealer Bust/Nice21 badge to one per round, even though every face-up
        /// dealer-turn card checks for it.
        /// </summary>
        bool dealerResultBadgeFired;
        int splitDealCardsAwaiting;
        bool splitCameraSyncScheduled;
        // ★ 初期配布内での発火順 index。
        // 同フレームに複数のカードが配布されても、orderInBatch を明示して
        // Wait(betLockToDeal + index*stagger) で強制 stagger する。
        int initialDealSyncOrder;
        /// <summary>
        /// Found in BindStateComponents. When null, all player badge stages are skipped, but the
        /// rest of each coroutine still runs.
        /// </summary>
        PlayerBadgeStateComponent playerBadgeSC;

        /// <summary>
        /// One player card dealt. Starts the reveal coroutine with its order in the initial batch.
        /// </summary>
        void OnPlayerCardDealt(Card card, int playerIdx, int handIdx)
        {
            pendingPlayerCardAnimations++;
            // ★ 配布後演出 (バッジ待機など) が終わるまでの間も IsPlayerCardOrPostPending で
            // 次アクションを抑止する。
            pendingPostCardCoroutines++;
            // initialDealComplete 前のみ序盤 batch として index を採番。
            int orderInBatch = initialDealCompleteFired ? -1 : initialDealSyncOrder++;
            StartCoroutine(RevealPlayerCardThenTick(card, playerIdx, handIdx, orderInBatch));
        }

        /// <summary>
        /// Initial-batch cards wait for their stagger slot, while later cards wait
        /// hitCardRevealDelay. The coroutine then reveals the card, waits for every other player
        /// card to settle, shows a badge for player 0's hand if one applies, and closes the initial
        /// deal if this is the last initial card.
        /// </summary>
        System.Collections.IEnumerator RevealPlayerCardThenTick(Card card, int playerIdx, int handIdx, int orderInBatch)
        {
            if (orderInBatch >= 0)
            {
                // ★ 初回バッチのカードはベット確定演出の後、順番に stagger して配布する。
                if (orderInBatch == 0)
                {
                    Pub(new RoundStartIntroBegin(_betLockToDealDelay));
                    StartCoroutine(EmitRoundStartVisualComplete());
                }
                // With defaults, index 0 waits 2.0 s and index 3 waits 2.3 s.
                float stagger = _betLockToDealDelay + orderInBatch * _initialDealStaggerInterval;
                if (stagger > 0f) yield return new WaitForSeconds(stagger);
                PublishInitialDealBeginOnce();
            }
            else if (_hitCardRevealDelay > 0f)
            {
                // Hit/Double 経路 (initialDealComplete 後) は hitCardRevealDelay のみ待つ。
                yield return new WaitForSeconds(_hitCardRevealDelay);
            }

            // settled is captured by the callback; the loop below polls it each frame for at most
            // 5 s.
            bool settled = false;
            Pub(new CardRevealBegin(playerIdx, handIdx));
            handsView?.RevealPlayerCard(card, playerIdx, handIdx, onSettled: () =>
            {
                settled = true;
            });
            // ★ settled コールバックが来ない場合に coroutine が永久に止まるのを防ぐ安全弁。
            float guard = 0f;
            while (!settled && guard < 5f) { guard += Time.deltaTime; yield return null; }

            // This runs even when the guard expired without a callback, so a stuck animation still
            // counts toward closing the initial deal.
            initialDealCardsRendered++;
            Pub(new CardRevealEnd(playerIdx, handIdx));
            pendingPlayerCardAnimations = Math.Max(0, pendingPlayerCardAnimations - 1);

            // ★ 他のプレイヤーカードアニメが残っている間は待つ。
            {
                float gateGuard = 0f;
                while (pendingPlayerCardAnimations > 0 && gateGuard < 5f)
                {
                    gateGuard += Time.deltaTime;
                    yield return null;
                }
            }

            // ★ アニメ完了後に session のハンド状態を検査して役 badge を出す。
            if (session != null && playerIdx == 0)
            {
                var initialHand = session.GetHand(handIdx);
                bool handlesBust = initialHand != null && initialHand.IsBust;
                bool isSplit = session.HandCount > 1;
                // A natural blackjack is only used to keep the hand out of Nice21 here; its badge
                // is played in RevealHoleThenTick.
                bool handlesNatural = initialHand != null && initialHand.IsBlackjack && !isSplit;
                // Nice21 means a total of 21 that is neither bust nor natural, reached with three
                // or more cards, or with exactly two cards in a split hand. For example, a split
                // hand of ace and ten makes 21 with two cards, so it gets Nice21 rather than a
                // natural.
                bool handlesNice21 = initialHand != null &&
                                     !handlesBust && !handlesNatural &&
                                     initialHand.Total == 21 &&
                                     (initialHand.Cards.Count >= 3 ||
                                      (isSplit && initialHand.Cards.Count == 2));
                // True for a split hand that drew a third or later card and got no badge; only
                // this case gets the split hold below.
                bool holdsSplitCard = isSplit && !handlesBust && !handlesNice21 &&
                                      initialHand != null && initialHand.Cards.Count >= 3;
                if (handlesBust)
                {
                    // ★ Phase-driven 演出: State Component (PlayerBadgeStateComponent) に委譲。
                    if (playerBadgeSC != null)
                        yield return playerBadgeSC.PlayStaged(playerIdx, handIdx, PlayerBadgeKind.Bust,
                            _bustBadgeAppearDelay, _bustBadgeAnimationDuration, _splitBustHoldDuration);
                }
                else if (handlesNice21)
                {
                    // ★ スプリット中でハンドがまだ standing していなければ pending にして、
                    // 次ハンドへの移行 (AdvanceHandThenTick) で発火させる。
                    bool isHandStanding = session != null && session.IsHandStanding(handIdx);
                    // A split hand still in play defers its badge until AdvanceHandThenTick moves
                    // to that hand. The pending and fired arrays hold two hands.
                    if (isSplit && !isHandStanding)
                    {
                        splitNice21Pending[handIdx] = true;
                    }
                    else
                    {
                        yield return PlaySplitNice21Stage(playerIdx, handIdx);
                    }
                }
                else if (holdsSplitCard && _splitDoubleHoldDuration > 0f)
                {
                    // ★ Split 中に 3 枚目以降を受け取ったハンドは「カード配布 → 合計値更新」を見せる間を入れる。
                    yield return new WaitForSeconds(_splitDoubleHoldDuration);
                }
            }

            // ★ 初期バッチの N 枚目がアニメ完了したら hit-stand 出現演出を発火させる。
            if (initialDealCardsRendered == totalInitialCards && !initialDealCompleteFired)
            {
                if (_hitStandAppearDelay > 0f) yield return new WaitForSeconds(_hitStandAppearDelay);
                initialDealCompleteFired = true;
                // ★ 配布後に Double/Split の初期 enabled 決定を再評価する。
                actionsPanel?.MarkInitialDealComplete();
                EmitVisualComplete(RoundPhase.InitialDeal);
                Pub(new InitialDealEnd());
            }

            // Lowered only after the badge and the initial-deal close step, so anything gated on
            // this counter waits through both.
            pendingPostCardCoroutines = Math.Max(0, pendingPostCardCoroutines - 1);

            // ★ Hit/Stand ボタン出現演出が終わるまで待つ。
            if (_buttonAppearAnimDuration > 0f) yield return new WaitForSeconds(_buttonAppearAnimDuration);
        }

        /// <summary>
        /// One dealer card dealt. Triggers the dealer-slot add animation.
        /// </summary>
        void OnDealerCardDealt(Card card, bool faceUp)
        {
            // Unlike player cards, dealer cards do not raise pendingPostCardCoroutines, so nothing
            // gated on that counter waits for them.
            pendingDealerCardAnimations++;
            // InitialDeal 中は initialDealSyncOrder でバッチ内 stagger を強制、それ以降は -1。
            int orderInBatch = initialDealCompleteFired ? -1 : initialDealSyncOrder++;
            StartCoroutine(RevealDealerCardThenTick(card, faceUp, orderInBatch));
        }

        System.Collections.IEnumerator RevealDealerCardThenTick(Card card, bool faceUp, int orderInBatch)
        {
            // ★ ディーラーターンの配布は、プレイヤーカードの配布後演出が終わるまで待つ。
            bool isDealerTurnDraw = orderInBatch < 0 || orderInBatch >= totalInitialCards;
            // Dealer-turn draws wait up to 8 s for player post-card work, so the dealer does not
            // draw while a player badge is still showing.
            if (isDealerTurnDraw)
            {
                float gateGuard = 0f;
                while (pendingPostCardCoroutines > 0 && gateGuard < 8f)
                {
                    gateGuard += Time.deltaTime;
                    yield return null;
                }
            }

            if (orderInBatch >= 0)
            {
                float stagger = _betLockToDealDelay + orderInBatch * _initialDealStaggerInterval;
                if (stagger > 0f) yield return new WaitForSeconds(stagger);
                if (!isDealerTurnDraw)
                {
                    PublishInitialDealBeginOnce();
                }
            }
            else if (_dealerDrawInterval > 0f)
            {
                yield return new WaitForSeconds(_dealerDrawInterval);
            }

            bool settled = false;
            // The second argument is true only for initial-batch dealer cards.
            Pub(new DealerDrawBegin(faceUp, !isDealerTurnDraw));
            handsView?.RevealDealerCard(card, faceUp, onSettled: () =>
            {
                settled = true;
                pendingDealerCardAnimations = Math.Max(0, pendingDealerCardAnimations - 1);
            });
            // ★ settled コールバックが来ない場合の安全弁。
            float guard = 0f;
            while (!settled && guard < 5f) { guard += Time.deltaTime; yield return null; }
            // If the callback never came, the counter is lowered here instead, so each card lowers
            // it exactly once.
            if (!settled) { settled = true; pendingDealerCardAnimations = Math.Max(0, pendingDealerCardAnimations - 1); }

            // Shares the counter with player cards, which is what lets a dealer card close the
            // initial deal.
            initialDealCardsRendered++;
            Pub(new DealerDrawEnd(faceUp, !isDealerTurnDraw));
            bool closedInitialDeal = false;

            // ★ ディーラーターンの FaceUp 配布後、ディーラーの BUST / Nice21 badge を出す。
            if (faceUp & isDealerTurnDraw && session != null && !dealerResultBadgeFired)
            {
                float settleGuard = 0f;
                while (pendingDealerCardAnimations > 0 && settleGuard < 3f) { settleGuard += Time.deltaTime; yield return null; }
                if (!dealerResultBadgeFired)
                {
                    var dealerHand = session.Dealer;
                    if (dealerHand.IsBust)
                    {
                        dealerResultBadgeFired = true;
                        if (_bustBadgeAppearDelay > 0f) yield return new WaitForSeconds(_bustBadgeAppearDelay);
                        Pub(new DealerBadgeBegin("Bust"));
                        Pub(new DealerBadgeEnd("Bust"));
                    }
                    else if (!dealerHand.IsBlackjack && dealerHand.Total == 21 && dealerHand.Cards.Count >= 3)
                    {
                        dealerResultBadgeFired = true;
                        if (_bustBadgeAppearDelay > 0f) yield return new WaitForSeconds(_bustBadgeAppearDelay);
                        Pub(new DealerBadgeBegin("Nice21"));
                        Pub(new DealerBadgeEnd("Nice21"));
                    }
                }
            }

            if (initialDealCardsRendered == totalInitialCards && !initialDealCompleteFired)
            {
                if (_hitStandAppearDelay > 0f) yield return new WaitForSeconds(_hitStandAppearDelay);
                initialDealCompleteFired = true;
                // ★ 配布後に Double/Split の初期 enabled 決定を再評価する。
                actionsPanel?.MarkInitialDealComplete();
                closedInitialDeal = true;
                EmitVisualComplete(RoundPhase.InitialDeal);
                Pub(new InitialDealEnd());
            }

            // Only the coroutine that closed the initial deal waits out the button appearance.
            if (closedInitialDeal && _buttonAppearAnimDuration > 0f) yield return new WaitForSeconds(_buttonAppearAnimDuration);
        }

        /// <summary>
        /// Dealer hole revealed. Animates flip, shows the blackjack badges, then holds.
        /// </summary>
        void OnDealerHoleRevealedRaw()
        {
            StartCoroutine(RevealHoleThenTick());
        }

        /// <summary>
        /// Waits up to 8 s for player post-card work, then plays a single-hand natural blackjack
        /// badge and returns the camera to default. It then waits, flips the hole card with a 5 s
        /// guard, shows a dealer blackjack badge, and holds before reporting the phase complete.
        /// </summary>
        System.Collections.IEnumerator RevealHoleThenTick()
        {
            // ★ プレイヤーカードの配布後演出が終わるまで待つ。
            float gateGuard = 0f;
            while (pendingPostCardCoroutines > 0 && gateGuard < 8f)
            {
                gateGuard += Time.deltaTime;
                yield return null;
            }

            // ★ Player Natural BJ (1 手) の badge 演出。
            if (session != null)
            {
                var sel = session.GetHand(0);
                // Checks only hand 0 and only when there is one hand, which matches the non-split
                // natural check in RevealPlayerCardThenTick.
                if (sel != null && sel.IsBlackjack && session.HandCount == 1 && playerBadgeSC != null)
                {
                    yield return playerBadgeSC.PlayStaged(0, 0, PlayerBadgeKind.NaturalBJ,
                        _bustBadgeAppearDelay, _bustBadgeAnimationDuration, _splitBustHoldDuration);
                }
            }
            handsView?.RestoreCameraDefault();
            if (_standToHoleRevealDelay > 0f) yield return new WaitForSeconds(_standToHoleRevealDelay);

            bool flipDone = false;
            Pub(new HoleRevealBegin());
            // The lambda sets flipDone; if HandsView is missing or never calls back, the 5 s guard
            // ends the wait.
            handsView?.RevealDealerHole(() => flipDone = true);
            float flipGuard = 0f;
            while (!flipDone && flipGuard < 5f) { flipGuard += Time.deltaTime; yield return null; }

            Pub(new HoleRevealEnd());

            // ★ Dealer BJ バッジ演出。
            if (session != null && session.Dealer.IsBlackjack)
            {
                Pub(new DealerBadgeBegin("Blackjack"));
                Pub(new DealerBadgeEnd("Blackjack"));
            }

            // With defaults and no natural badge, the hole flip starts 1.0 s after the camera
            // reset, and the phase completes 0.5 s after the flip.
            if (_holeRevealHoldDuration > 0f) yield return new WaitForSeconds(_holeRevealHoldDuration);
            EmitVisualComplete(RoundPhase.DealerStandAndRevealHole);
        }

        /// <summary>
        /// スプリット配布のカード演出が終わるまで待ってから camera をアクティブハンドに sync する。
        /// </summary>
        System.Collections.IEnumerator SyncCameraAfterSplitVisualSettle()
        {
            // Skipping one frame means cards dealt later in the same frame have already raised
            // pendingPostCardCoroutines before the gate reads it.
            yield return null;
            float guard = 0f;
            while (pendingPostCardCoroutines > 0 && guard < 8f) { guard += Time.deltaTime; yield return null; }
            handsView?.SyncCameraToActiveHand();
            EmitVisualComplete(RoundPhase.SplitDeal);
            // ★ SplitDealEnd publish は camera sync 完了後。
            Pub(new SplitDealEnd());
        }

        /// <summary>
        /// Zeroes every per-round counter and flag, whether or not coroutines from the last round
        /// are still finishing. Calls that lower the counters clamp at zero, so late finishers
        /// cannot push them negative.
        /// </summary>
        void OnRoundStarted(int roundIndex)
        {
            handsView?.ClearAll();
            handsView?.HideAllStatus();
            resultPanel?.Hide();
            initialDealCompleteFired = false;
            initialDealCardsRendered = 0;
            pendingPlayerCardAnimations = 0;
            pendingPostCardCoroutines = 0;
            pendingDealerCardAnimations = 0;
            initialDealSyncOrder = 0;
            splitDealCardsAwaiting = 0;
            splitCameraSyncScheduled = false;
            // Both slots of the split Nice21 arrays are cleared; the arrays are never resized.
            splitNice21Pending[0] = splitNice21Pending[1] = false;
            splitNice21Fired[0]   = splitNice21Fired[1]   = false;
            dealerResultBadgeFired = false;
            initialDealBeginPublished = false;
            totalInitialCards = 4;
            actionsPanel?.ResetForNewRound();
            // ★ RoundBegin — canonical entry event。
            Pub(new RoundBegin(roundIndex));
        }

        /// <summary>ベット確定 → 配布までの演出時間が経過したら RoundStart の演出完了を通知する。</summary>
        System.Collections.IEnumerator EmitRoundStartVisualComplete()
        {
            // Started with the round-start intro of the first batch card and as long, so
            // RoundStartIntroEnd follows its Begin and lines up with the start of the deal.
            if (_betLockToDealDelay > 0f) yield return new WaitForSeconds(_betLockToDealDelay);
            // Fires only after the full bet-lock delay, so RoundStart completion lines up with
            // batch card 0 starting to animate.
            EmitVisualComplete(RoundPhase.RoundStart);
            Pub(new RoundStartIntroEnd());
        }

        void PublishInitialDealBeginOnce()
        {
            if (initialDealBeginPublished) return;
            initialDealBeginPublished = true;
            Pub(new InitialDealBegin());
        }

        /// <summary>
        /// Session split a hand: HandsView builds the split layout, then the camera sync is scheduled.
        /// </summary>
        void OnHandSplitRaw(int playerIdx)
        {
            handsView?.HandleHandSplit(playerIdx);
            Pub(new SplitDealBegin(playerIdx));
            if (!splitCameraSyncScheduled)
            {
                splitCameraSyncScheduled = true;
                StartCoroutine(SyncCameraAfterSplitVisualSettle());
            }
        }

        /// <summary>
        /// Raw ActiveHandChanged. Waits for card animations, then syncs the camera to the new hand.
        /// </summary>
        void OnActiveHandChangedRaw(int newHandIdx)
        {
            // HandAdvanceBegin goes out right away; HandAdvanceEnd follows from
            // AdvanceHandThenTick once the camera and any deferred badge are done.
            Pub(new HandAdvanceBegin(newHandIdx));
            StartCoroutine(AdvanceHandThenTick(newHandIdx));
        }

        System.Collections.IEnumerator AdvanceHandThenTick(int newHandIdx)
        {
            // ★ カードアニメ実行中は待つ。
            float guard = 0f;
            // Waits on both player counters, capped at 8 s, so the camera does not leave a hand
            // while its card or badge is still animating.
            while ((pendingPlayerCardAnimations > 0 || pendingPostCardCoroutines > 0) && guard < 8f)
            {
                guard += Time.deltaTime;
                yield return null;
            }
            handsView?.SyncCameraToActiveHand();
            // ★ pending の Nice21 badge があればここで発火。
            if (newHandIdx >= 0 && newHandIdx < splitNice21Pending.Length && splitNice21Pending[newHandIdx] && !splitNice21Fired[newHandIdx])
            {
                splitNice21Pending[newHandIdx] = false;
                // Raising the post-card counter while the badge plays makes
                // IsPlayerCardOrPostPending, dealer draws and the hole reveal wait for it.
                pendingPostCardCoroutines++;
                yield return PlaySplitNice21Stage(0, newHandIdx);
                pendingPostCardCoroutines = Math.Max(0, pendingPostCardCoroutines - 1);
            }
            // With defaults, HandAdvanceEnd comes 0.4 + 0.5 = 0.9 s after the camera sync, plus
            // any badge time.
            if (_advancingHandDuration > 0f) yield return new WaitForSeconds(_advancingHandDuration);

            if (_buttonAppearAnimDuration > 0f) yield return new WaitForSeconds(_buttonAppearAnimDuration);

            Pub(new HandAdvanceEnd(newHandIdx));
        }

        // ==== PlayerBadgeSC ====
        // badge 演出は SC に委譲。Orch は SC への参照のみ保持する。

        System.Collections.IEnumerator PlaySplitNice21Stage(int playerIdx, int handIdx)
        {
            if (handIdx >= 0 && handIdx < splitNice21Fired.Length)
                splitNice21Fired[handIdx] = true;
            if (playerBadgeSC != null)
                yield return playerBadgeSC.PlayStaged(playerIdx, handIdx, PlayerBadgeKind.Nice21,
                    _bustBadgeAppearDelay, _bustBadgeAnimationDuration, _splitBustHoldDuration);
        }

        /// <summary>
        /// One slot per split hand index 0 and 1; both arrays are cleared in OnRoundStarted.
        /// </summary>
        bool[] splitNice21Pending = new bool[2];
        bool[] splitNice21Fired = new bool[2];

        /// <summary>TimingProfile があればその値を、なければ Inspector 値をスナップショットする。</summary>
        void LoadTimingValues()
        {
            // Fallback to legacy SerializeField values when profile is absent.
            var tp = timingProfile;
            _betLockToDealDelay = tp != null ? tp.betLockToDealDelay : betLockToDealDelay;
            _initialCardDealInterval = tp != null ? tp.initialCardDealInterval : initialCardDealInterval;
            _initialDealStaggerInterval = tp != null ? tp.initialDealStaggerInterval : initialDealStaggerInterval;
            _hitStandAppearDelay = tp != null ? tp.hitStandAppearDelay : hitStandAppearDelay;
            _buttonAppearAnimDuration = tp != null ? tp.buttonAppearAnimDuration : buttonAppearAnimDuration;
            _hitCardRevealDelay = tp != null ? tp.hitCardRevealDelay : hitCardRevealDelay;
            _bustBadgeAppearDelay = tp != null ? tp.bustBadgeAppearDelay : bustBadgeAppearDelay;
            _bustBadgeAnimationDuration = tp != null ? tp.bustBadgeAnimationDuration : bustBadgeAnimationDuration;
            _splitBustHoldDuration = tp != null ? tp.splitBustHoldDuration : splitBustHoldDuration;
            _splitDoubleHoldDuration = tp != null ? tp.splitDoubleHoldDuration : splitDoubleHoldDuration;
            _advancingHandDuration = tp != null ? tp.advancingHandDuration : advancingHandDuration;
            _standToHoleRevealDelay = tp != null ? tp.standToHoleRevealDelay : standToHoleRevealDelay;
            _holeRevealHoldDuration = tp != null ? tp.holeRevealHoldDuration : holeRevealHoldDuration;
            _dealerDrawInterval = tp != null ? tp.dealerDrawInterval : dealerDrawInterval;
            _dealerEndToResultDelay = tp != null ? tp.dealerEndToResultDelay : dealerEndToResultDelay;
            _instantOverlayHoldDuration = tp != null ? tp.instantOverlayHoldDuration : instantOverlayHoldDuration;
            _showdownHoldDuration = tp != null ? tp.showdownHoldDuration : showdownHoldDuration;
            _betAnimationStartDelay = tp != null ? tp.betAnimationStartDelay : betAnimationStartDelay;
            _cardSweepStartDelay = tp != null ? tp.cardSweepStartDelay : cardSweepStartDelay;
            _onEnterAppearDelay = tp != null ? tp.onEnterAppearDelay : onEnterAppearDelay;
        }
    }
}
