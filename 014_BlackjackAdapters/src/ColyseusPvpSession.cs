/*
 * Joins a Colyseus "blackjack" room, mirrors the server-owned room state into local hands,
 * properties and events, and turns player input into messages for the server. Start connects and
 * joins the room, then subscribes OnStateChange. Each state patch rebuilds the whole projection in
 * a fixed order: scalar fields, phase events, the new-round reset, other players, the local
 * player, and then the dealer. Card-dealt events are raised only for new cards, found by comparing
 * against stored previous counts. Actions go through Send, which raises OnError "Not connected"
 * until the join has finished. Dispose unhooks the room handlers before leaving, so that leave
 * does not end the session.
 */
using System;
using System.Collections.Generic;
using FenmeLia.Shared.Views;
using Colyseus;
using Colyseus.Schema;
using Blackjack.Adapters.Schema;
using Blackjack.Logic;
using UnityEngine;

namespace Blackjack.Adapters
{
    /// PVP session against the server "blackjack" room.
    /// - implements IGameSession + reuse solo BlackjackEventBus
    /// - mirror schema → Hand 本地 projection (server 拥有 authority)
    public sealed class ColyseusPvpSession : IGameSession
    {
        private readonly string endpoint;
        private readonly string playerName;
        /// <summary>
        /// An empty room code is sent as "AUTO" by Start.
        /// </summary>
        private readonly string roomCode;
        private ColyseusClient client;
        private ColyseusRoom<BlackjackStateSchema> room;
        /// <summary>
        /// Set from the room once the join succeeds. It picks the local entry out of the players
        /// map and makes CurrentTurnDisplayName return "YOU".
        /// </summary>
        private string ownSessionId;
        /// <summary>
        /// Latch checked by EmitSessionFinished, so OnSessionFinished fires at most once across the
        /// closed phase, room leave, a failed connect and AbandonSession.
        /// </summary>
        private bool finishedFired;

        // mirror schema → Hand 是 change-based, 需跟踪 previous count
        private int prevPlayerHandCount;
        private int prevDealerHandCount;
        /// <summary>
        /// Latches the hole-card reveal for the current round. It is cleared only when roundIndex
        /// changes.
        /// </summary>
        private bool dealerRevealed;
        private int lastRoundIndex;
        /// <summary>
        /// Zero means the current round has no result yet. The first non-zero schema result fires
        /// OnRoundResolved, and later patches in the same round do not fire it again.
        /// </summary>
        private int lastRoundResult;

        // finished 事件用的 chips
        private int lastChipsBeforeFinish;

        /// <summary>
        /// Only stores the settings. Nothing connects until Start is called.
        /// </summary>
        public ColyseusPvpSession(string endpoint, string playerName, string roomCode)
        {
            this.endpoint = endpoint;
            this.playerName = playerName;
            this.roomCode = roomCode;
        }

        /// <summary>
        /// Called by the room for every state patch and rebuilds the full projection each time. The
        /// new-round reset runs before any hand is projected, so every card of a new round counts
        /// as new and raises its dealt event.
        /// </summary>
        private void OnStateChange(BlackjackStateSchema state, bool isFirstState)
        {
            BlackjackLog.Log(
                $"OnStateChange first={isFirstState} phase={state.phase} round={state.roundIndex} dealerCount={state.dealer.Count} sec={state.phaseSecondsLeft} turn={state.currentTurnSessionId} myId={ownSessionId}");
            // 1) Scalar mirrors
            var newPhase = MapPhase(state.phase);
            // Compared before RoundIndex is overwritten. On the first state RoundIndex is still 0,
            // so a server round of 0 does not trigger a reset.
            bool roundIndexChanged = state.roundIndex != RoundIndex;
            RoundIndex = state.roundIndex;
            PhaseSecondsLeft = state.phaseSecondsLeft;
            // The 64-bit millisecond value arrives as two 32-bit halves. For example, high=1 and
            // low=5 give 4294967296 + 5 = 4294967301.
            TimerDeadlineMs = ((long)state.timerDeadlineMsHigh << 32) | state.timerDeadlineMsLow;
            TimerStartedAtMs = ((long)state.timerStartedAtMsHigh << 32) | state.timerStartedAtMsLow;
            Phase = newPhase;
            currentTurnSessionId = state.currentTurnSessionId ?? "";

            // 把 server phase 字符串转 RoundPhase 枚举, 触发 OnPhaseExit + OnPhaseEnter 事件给 view 层订阅。
            // 同 phase 多次 schema change 重发时不重复触发。
            EmitPvpRoundPhaseTransition(state.phase);

            // 3) New-round reset (change detection for Hand)
            if (roundIndexChanged)
            {
                // These are cleared before any projection so that hand counts, split data and
                // cached results from the previous round cannot leak into the new one.
                prevPlayerHandCount = 0;
                prevDealerHandCount = 0;
                prevSplitHandCount = 0;
                dealerRevealed = false;
                DealerHoleRevealed = false;
                insuranceDecided = false;
                splitDecided = false;
                splitHand.Clear();
                splitBet = 0;
                activeHandIndex = 0;
                selfMainIsStanding = false;
                selfSplitIsStanding = false;
                selfInsuranceBet = 0;
                DealerVisibleTotal = 0;
                Player.Clear();
                Dealer.Clear();
                lastRoundResult = 0;
                // 新局清零 cachedHand* — 防止上一局残值影响 GetHandResult/Delta 读取
                cachedHand0Result = RoundResult.Pending;
                cachedHand1Result = RoundResult.Pending;
                cachedHand0Delta = 0;
                cachedHand1Delta = 0;
                // With the previous phase blank, justEnteredDealerPhaseNow cannot be true on this
                // patch. A dealer phase seen first right after a round change reaches the silent
                // fallback in ProjectDealer instead of the reveal event.
                prevPhaseString = "";
                // Raised after the reset, so listeners see empty hands and Pending results.
                OnRoundStarted?.Invoke(RoundIndex);
            }

            // Cached for transition detection in mirror block below
            string newPhaseString = state.phase ?? "";
            // 「dealer phase」进入瞬间揭牌。条件: 当前 dealer phase 且上一次 schema 不是 dealer phase (= 刚进 dealer phase)。
            bool justEnteredDealerPhaseNow = (newPhaseString == "dealer" && prevPhaseString != "dealer" && prevPhaseString != "");
            // Stored after the comparison, so the next patch compares against this patch's phase.
            prevPhaseString = newPhaseString;

            // 5) Player projection (self only)
            PlayerSchema selfSchema = null;
            // UpdateOtherView 更新/删除
            var seenIds = new HashSet<string>();
            // The local entry is only captured here and projected further down. Every other entry
            // refreshes its remote view.
            state.players.ForEach((key, value) =>
            {
                seenIds.Add(key);
                if (key == ownSessionId)
                {
                    selfSchema = value;
                    return;
                }
                UpdateOtherView(value);
            });
            // Stale ids go into a separate list first because removing from otherViews while
            // enumerating it would throw.
            var stale = new List<string>();
            foreach (var kv in otherViews)
                if (!seenIds.Contains(kv.Key)) stale.Add(kv.Key);
            foreach (var id in stale)
                RemoveOtherView(id);

            // 更新 CurrentTurnDisplayName. currentTurnSessionId 是 server sessionId,
            // UI 显示侧用 name. 在 otherViews 里找到则用其名字, 否则 fallback "Player".
            if (string.IsNullOrEmpty(currentTurnSessionId)) currentTurnDisplayName = "";
            else if (currentTurnSessionId == ownSessionId) currentTurnDisplayName = "YOU";
            else currentTurnDisplayName = otherViews.TryGetValue(currentTurnSessionId, out var otherView) ? otherView.Name : "Player";

            // While the own session is missing from the players map, every self-side property
            // keeps its last value.
            if (selfSchema != null)
            {
                Chips = selfSchema.chips;
                CurrentBet = selfSchema.currentBet;
                BetLocked = selfSchema.betLocked;
                mirroredSelfName = selfSchema.name ?? "";

                // Double/Insurance/Split: mirror schema flags
                selfMainIsStanding = selfSchema.isStanding;
                selfSplitIsStanding = selfSchema.splitIsStanding;
                selfInsuranceBet = selfSchema.insuranceBet;
                // Refreshed on every patch, so SessionResult carries the latest mirrored chip
                // count.
                lastChipsBeforeFinish = selfSchema.chips;

                // mirror my decision from schema (server 拥有 authority)
                var prevDecisionId = MyDecisionId;
                var prevDecisionType = MyDecisionType;
                var prevDecisionStartedAt = MyDecisionStartedAtMs;
                MyDecisionType = selfSchema.decisionType ?? "";
                MyDecisionDurationMs = (int)selfSchema.decisionDurationMs;
                MyDecisionBufferMs = (int)selfSchema.decisionBufferMs;
                // Rebuilt from high and low halves in the same way as the room timers.
                MyDecisionStartedAtMs = ((long)selfSchema.decisionStartedAtMsHigh << 32) | (long)selfSchema.decisionStartedAtMsLow;
                MyDecisionId = selfSchema.decisionId ?? "";
                if (MyDecisionType != prevDecisionType || MyDecisionId != prevDecisionId || MyDecisionStartedAtMs != prevDecisionStartedAt)
                {
                    // Logs at most the first 8 characters of the id, or "(empty)".
                    var idShort = string.IsNullOrEmpty(MyDecisionId) ? "(empty)" : MyDecisionId.Substring(0, Math.Min(8, MyDecisionId.Length));
                    BlackjackLog.Log($"[DecisionTimer] type='{MyDecisionType}' id={idShort} startedAt={MyDecisionStartedAtMs} duration={MyDecisionDurationMs}ms");
                }

                // Read now but applied only after both hands are projected, so OnActiveHandChanged
                // listeners already see the new cards.
                int newActiveHand = selfSchema.activeHandIndex;

                // 当 client 第一次见到 splitHand 非空 (而本地 Player 仍含拆出的第二张), 从 Player 移除第二张
                // 作为 splitHand 第一张 (server splitHand[0] 即拆出的那张).
                if (selfSchema.splitHand.Count > 0
                    && splitHand.Cards.Count == 0
                    && Player.Cards.Count >= 2
                    && selfSchema.splitHand.Count >= 1)
                {
                    // Runs once per split: the schema split hand is non-empty, the local one is
                    // empty, and the local main hand holds at least two cards. For example, local
                    // Player [8, 8] becomes [8], and the split hand gets the card built from
                    // schema splitHand[0].
                    var cs = selfSchema.splitHand[0];
                    var preSplitCard = new Card(
                        (Suit)cs.suit,
                        (Rank)cs.rank);
                    // 把 Player 的第二张（即拆出的那张）移到 split 第一张
                    Player.RemoveAt(1);
                    splitHand.Add(preSplitCard);
                    // Setting both counts to 1 stops ProjectHand from announcing the kept card and
                    // the moved card again. Only cards dealt after the split raise
                    // PlayerCardDealt.
                    prevPlayerHandCount = 1;
                    prevSplitHandCount = 1;
                    // 通知 view 拆分发生
                    OnHandSplit?.Invoke(0);
                }

                // project both hands via ProjectHand helper
                ProjectHand(selfSchema.hand, Player, ref prevPlayerHandCount, c =>
                {
                    // PlayerCardDealt signature 保持 solo: (Card, dealIndex, handIndex).
                    // PVP 侧 dealIndex 始终 0.
                    PlayerCardDealt?.Invoke(c, 0, 0);
                });
                // The split hand is projected with handIndex 1 so that views can tell its cards
                // from main-hand cards.
                ProjectHand(selfSchema.splitHand, splitHand, ref prevSplitHandCount, c =>
                {
                    PlayerCardDealt?.Invoke(c, 0, 1);
                });
                splitBet = selfSchema.splitBet;

                // The event fires only when the server's active hand index differs from the local
                // one.
                if (newActiveHand != activeHandIndex)
                {
                    activeHandIndex = newActiveHand;
                    OnActiveHandChanged?.Invoke(newActiveHand);
                }

                // Round result → build per-hand delta
                if (lastRoundResult == 0 && selfSchema.roundResult != 0)
                {
                    // For example, roundDelta 20 and splitRoundDelta -10 pass totalDelta 10 to
                    // OnRoundResolved. GetHandDelta still returns 20 and -10 for each hand.
                    lastRoundResult = selfSchema.roundResult;
                    int totalDelta = selfSchema.roundDelta + selfSchema.splitRoundDelta;
                    // 每 hand 独立读自己的 delta — 主手=roundDelta, Split=splitRoundDelta.
                    cachedHand0Result = (RoundResult)selfSchema.roundResult;
                    cachedHand0Delta  = selfSchema.roundDelta;
                    cachedHand1Result = (RoundResult)selfSchema.splitRoundResult;
                    cachedHand1Delta  = selfSchema.splitRoundDelta;
                    BlackjackLog.Log($"OnRoundResolved fire mainResult={selfSchema.roundResult} mainDelta={selfSchema.roundDelta} splitResult={selfSchema.splitRoundResult} splitDelta={selfSchema.splitRoundDelta} totalDelta={totalDelta}");
                    OnRoundResolved?.Invoke((RoundResult)selfSchema.roundResult, totalDelta);
                }
            }

            // 6) Dealer projection
            ProjectDealer(state, isFirstState, justEnteredDealerPhaseNow);

            // 7) Session finish (room closed by server)
            if (state.phase == "closed" && !finishedFired) EmitSessionFinished();
        }

        /// <summary>
        /// Any phase string not listed maps to the default GamePhase value.
        /// </summary>
        GamePhase MapPhase(string phase) => phase switch
        {
            "waiting"      => GamePhase.Waiting,
            "betting"      => GamePhase.Betting,
            "playing"      => GamePhase.Playing,
            "dealer"       => GamePhase.Dealer,
            "intermission" => GamePhase.Intermission,
            "closed"       => GamePhase.Closed,
            _               => default,
        };

        // map server phase 字符串 → RoundPhase 枚举 (同 RoundStateMachine 命名)
        // server 端 phase 语义稍微粗 (betting 一档, 不区分 WaitingForBetLock / BettingLocked)。
        private static RoundPhase MapServerPhase(string phase) => phase switch
        {
            "waiting"      => RoundPhase.Waiting,
            "betting"      => RoundPhase.WaitingForBetLock,  // PVP schema 不区分, 映射上「开始押注」语义最贴
            "playing"      => RoundPhase.Playing,
            "dealer"       => RoundPhase.Dealer,
            "intermission" => RoundPhase.Intermission,
            "closed"       => RoundPhase.Idle,  // 房关闭
            _               => RoundPhase.Waiting,
        };

        /// PVP 侧 server schema 驱动的 phase 切换: 识别后触发 OnPhaseExit(prev) + OnPhaseEnter(new) 事件
        private void EmitPvpRoundPhaseTransition(string newPhaseStr)
        {
            // Unknown strings map to Waiting. Repeated patches with the same mapped phase return
            // here, so no events are raised twice.
            var newPhase = MapServerPhase(newPhaseStr);
            if (newPhase == CurrentPhase) return;
            BlackjackLog.Log($"PVP PhaseExit {CurrentPhase} → PhaseEnter {newPhase}");
            // Exit is raised with the old phase before CurrentPhase changes, and Enter after it.
            // Enter handlers therefore read the new CurrentPhase.
            OnPhaseExit?.Invoke(CurrentPhase);
            CurrentPhase = newPhase;
            OnPhaseEnter?.Invoke(newPhase);
        }

        /// <summary>
        /// Creates a view the first time a session id appears, then overwrites every field on each
        /// call. Hands are rebuilt from scratch, so remote players raise no card-dealt events.
        /// </summary>
        void UpdateOtherView(PlayerSchema p)
        {
            bool inserted = false;
            if (!otherViews.TryGetValue(p.sessionId, out var view))
            {
                view = new RemotePlayerView { SessionId = p.sessionId };
                otherViews[p.sessionId] = view;
                orderedOthers.Add(view);
                inserted = true;
            }
            view.Name = p.name;
            // Sorting by seat happens only on insert or when a seat moves. orderedOthers stays
            // ascending by SeatIndex, and the quick-chat seat resolver depends on that order.
            bool seatChanged = !inserted && view.SeatIndex != p.seatIndex;
            view.SeatIndex = p.seatIndex;
            if (inserted || seatChanged)
                orderedOthers.Sort((a, b) => a.SeatIndex.CompareTo(b.SeatIndex));
            view.Chips = p.chips;
            view.CurrentBet = p.currentBet;
            view.BetLocked = p.betLocked;
            view.IsStanding = p.isStanding;
            view.IsBust = p.isBust;
            view.RoundResult = (RoundResult)p.roundResult;
            view.RoundDelta = p.roundDelta;
            view.Hand.Clear();
            for (int i = 0; i < p.hand.Count; i++)
            {
                var c = p.hand[i];
                view.Hand.Add(new Card((Suit)c.suit, (Rank)c.rank));
            }
            // mirror splitHand for other players
            view.SplitHand.Clear();
            for (int i = 0; i < p.splitHand.Count; i++)
            {
                var c = p.splitHand[i];
                view.SplitHand.Add(new Card((Suit)c.suit, (Rank)c.rank));
            }
            view.SplitBet = p.splitBet;
            view.SplitIsStanding = p.splitIsStanding;
            view.SplitIsBust = p.splitIsBust;
            view.SplitRoundResult = (RoundResult)p.splitRoundResult;
            view.SplitRoundDelta = p.splitRoundDelta;
        }

        /// <summary>
        /// Removes the view from both the map and the ordered list to keep them consistent. An
        /// unknown id does nothing.
        /// </summary>
        private void RemoveOtherView(string id)
        {
            if (otherViews.TryGetValue(id, out var v))
            {
                otherViews.Remove(id);
                orderedOthers.Remove(v);
            }
        }

        /// <summary>Shared helper: project schema.hand → target Hand with change-detection new-card events.</summary>
        private void ProjectHand(Colyseus.Schema.ArraySchema<CardSchema> source, Hand target, ref int prevCount, Action<Card> onAdded)
        {
            // Example: prevCount 2 and three schema cards. The target is rebuilt with three cards,
            // onAdded fires only for the third, and prevCount becomes 3. If the schema shrinks, no
            // event fires and the count drops.
            int newCount = source.Count;
            target.Clear();
            for (int i = 0; i < newCount; i++)
            {
                var c = source[i];
                var card = new Card((Suit)c.suit, (Rank)c.rank);
                target.Add(card);
                if (i >= prevCount) onAdded?.Invoke(card);
            }
            prevCount = newCount;
        }

        /// <summary>Schema.dealer projection + hole-card reveal on entering the dealer phase.</summary>
        private void ProjectDealer(BlackjackStateSchema state, bool isFirstState, bool justEnteredDealer)
        {
            int newDealerCount = state.dealer.Count;
            // 1) Clear Dealer + recompute visible total from faceUp cards only.
            Dealer.Clear();
            int visibleTotal = 0;
            int visibleAces = 0;
            for (int i = 0; i < newDealerCount; i++)
            {
                var c = state.dealer[i];
                var card = new Card((Suit)c.suit, (Rank)c.rank);
                Dealer.Add(card);
                // DealerCardDealt carries the faceUp flag and fires only for indexes not yet
                // announced.
                if (i >= prevDealerHandCount)
                    DealerCardDealt?.Invoke(card, c.faceUp);
                // Face-down cards stay in Dealer but add nothing to DealerVisibleTotal.
                if (c.faceUp)
                {
                    visibleTotal += card.BaseValue;
                    if (card.Rank == Rank.Ace) visibleAces++;
                }
            }
            // Each counted ace lowers the total by 10 while it exceeds 21. For example, 26 with
            // one visible ace becomes 16, and the ace count drops to 0.
            while (visibleTotal > 21 && visibleAces > 0)
            {
                visibleTotal -= 10;
                visibleAces--;
            }
            DealerVisibleTotal = visibleTotal;
            prevDealerHandCount = newDealerCount;

            // 2) Reveal hole card when entering the dealer phase.
            if (justEnteredDealer && !dealerRevealed)
            {
                // Only a transition into "dealer" from a non-blank previous phase reaches this
                // branch and raises OnDealerHoleRevealed.
                dealerRevealed = true;
                DealerHoleRevealed = true;
                BlackjackLog.Log("OnDealerHoleRevealed fired (justEnteredDealer)");
                OnDealerHoleRevealed?.Invoke();
            }
            else if (!dealerRevealed
                && (state.phase == "dealer" || state.phase == "intermission"))
            {
                // 兜底: server 已揭但 client 没收到过渡
                dealerRevealed = true;
                // Fallback for a patch that is already in dealer or intermission without an
                // observed transition. It sets the flags but raises no reveal event.
                DealerHoleRevealed = true;
            }
        }

        // State properties
        public GamePhase Phase { get; private set; }
        public int CurrentBet { get; private set; }
        public bool BetLocked { get; private set; }
        public int RoundIndex { get; private set; }
        public int PhaseSecondsLeft { get; private set; }
        public long TimerDeadlineMs { get; private set; }
        public long TimerStartedAtMs { get; private set; }
        public int MyDecisionDurationMs { get; private set; }
        public int MyDecisionBufferMs { get; private set; }
        public long MyDecisionStartedAtMs { get; private set; }
        public bool DealerHoleRevealed { get; private set; }
        public int DealerVisibleTotal { get; private set; }

        /// <summary>
        /// Becomes true only after a successful join that was not disposed, and false again once
        /// DisposeAsyncCore clears room.
        /// </summary>
        public bool IsConnected => room != null;
        public bool IsMyTurn
        {
            get
            {
                // Worked out only from local mirrors, never from currentTurnSessionId. It needs
                // the playing phase, a non-zero main bet, and an active hand that is neither bust
                // nor standing.
                if (Phase != GamePhase.Playing) return false;
                if (CurrentBet == 0) return false;
                if (activeHandIndex == 0)
                    return !Player.IsBust && !selfMainIsStanding;
                else
                    return !splitHand.IsBust && !selfSplitIsStanding;
            }
        }

        /// <summary>
        /// 当前 turn 玩家的展示名.
        /// self 返回 "YOU", 不在 mirror 里的 session ID 返回 "Player", 其他玩家查 schema 名字.
        /// </summary>
        public string CurrentTurnDisplayName => currentTurnDisplayName;
        public string SelfName => mirroredSelfName;

        public event Action<Card, int, int> PlayerCardDealt;
        public event Action<Card, bool> DealerCardDealt;
        public event Action OnDealerHoleRevealed;
        public event Action<int> OnRoundStarted;
        public event Action<RoundResult, int> OnRoundResolved;
        public event Action<SessionResult> OnSessionFinished;
        public event Action<string> OnError;
        public event Action<int> OnHandSplit;
        public event Action<int> OnActiveHandChanged;

        #region Body events
        public event Action<int> OnPlayerChanged;

        #endregion

        /// Current round phase
        public RoundPhase CurrentPhase { get; private set; }

        #region Phase events
        /// <summary>
        /// Phase 进入 Hook.
        /// </summary>
        public event Action<RoundPhase> OnPhaseEnter;
        /// <summary>
        /// Phase 退出 Hook — 同 OnPhaseEnter 语义.
        /// </summary>
        public event Action<RoundPhase> OnPhaseExit;

        #endregion

        /// <summary>
        /// Live list, sorted by seat, that UpdateOtherView and RemoveOtherView change on state
        /// patches.
        /// </summary>
        public IReadOnlyList<RemotePlayerView> OtherPlayers => orderedOthers;
        private readonly Dictionary<string, RemotePlayerView> otherViews = new Dictionary<string, RemotePlayerView>();
        private readonly List<RemotePlayerView> orderedOthers = new List<RemotePlayerView>();


        // Local projections of the authoritative schema
        public Hand Player { get; } = new Hand();
        public Hand Dealer { get; } = new Hand();

        // Event bus (mirror of solo BlackjackSession.EventBus 模式)
        public BlackjackEventBus EventBus { get; } = new BlackjackEventBus();
        /// <summary>
        /// Holds the initial constant until the first patch that contains the local player.
        /// </summary>
        public int Chips { get; private set; } = GameConstants.InitialChips;

        // my pending decision (server is authoritative; UI mirrors via these fields)
        public string MyDecisionType { get; private set; } = "";
        public string MyDecisionId { get; private set; } = "";
        private string mirroredSelfName = "";
        private string currentTurnSessionId = "";
        // 渲染 cache, CurrentTurnDisplayName 直接返 cache.
        private string currentTurnDisplayName = "";

        // PVP phase change detection — server 用字符串 phase.
        private string prevPhaseString = "";

        #region Multi-hand split / schema mirror
        private readonly Hand splitHand = new Hand();
        private int prevSplitHandCount = 0;
        private bool selfMainIsStanding = false;
        private bool selfSplitIsStanding = false;
        private int selfInsuranceBet = 0;
        private bool splitDecided = false;       // client-side guard: RequestSplitDecision 收过
        private bool insuranceDecided = false;   // client-side guard: RequestInsurance 收过
        // 缓存 per-hand result/delta from schema.
        private RoundResult cachedHand0Result = RoundResult.Pending;
        private RoundResult cachedHand1Result = RoundResult.Pending;
        private int cachedHand0Delta = 0;
        private int cachedHand1Delta = 0;
        private int activeHandIndex = 0;
        /// <summary>
        /// Mirrors the server's activeHandIndex, where 0 is the main hand and 1 is the split hand.
        /// </summary>
        public int ActiveHandIndex => activeHandIndex;
        private int splitBet = 0;
        /// <summary>
        /// The doubled stake must fit together with all current stakes. Example: CurrentBet 10,
        /// splitBet 0, insurance 5, Chips 30 gives 10+0+5+10 = 25, which is at most 30, so the
        /// result is true.
        /// </summary>
        public bool CanDouble
        {
            get
            {
                if (Phase != GamePhase.Playing) return false;
                var h = GetHand(activeHandIndex);
                if (h == null || h.Cards.Count != 2) return false;
                if (h.Total >= 21) return false;
                int bet = activeHandIndex == 0 ? CurrentBet : splitBet;
                if (bet <= 0) return false;
                return CurrentBet + splitBet + selfInsuranceBet + bet <= Chips;
            }
        }
        // Primary = hand 0, Split = hand 1 (若 split 已产生). 对齐 solo 接口.
        public int HandCount => splitHand.Cards.Count > 0 ? 2 : 1;
        /// <summary>
        /// Any index other than 0 or 1 gets a new empty Hand on each call. Changes made to it are
        /// not kept.
        /// </summary>
        public Hand GetHand(int index) => index == 0 ? Player : index == 1 ? splitHand : new Hand();
        public RoundResult GetHandResult(int index) => index == 0 ? cachedHand0Result : index == 1 ? cachedHand1Result : RoundResult.Pending;
        public int GetHandDelta(int index) => index == 0 ? cachedHand0Delta : index == 1 ? cachedHand1Delta : 0;
        public int GetHandBet(int index) => index == 0 ? CurrentBet : index == 1 ? splitBet : 0;
        public bool IsHandStanding(int index) => index == 0 ? selfMainIsStanding : index == 1 && selfSplitIsStanding;
        public bool CanSplit
        {
            get
            {
                // Needs the playing phase, no existing split, and two cards on the active hand
                // that are a rank pair or both have int ranks of at least 10. Example: CurrentBet
                // 10, insurance 5, Chips 24 gives 20+5 = 25 > 24, so the result is false.
                if (Phase != GamePhase.Playing) return false;
                if (splitHand.Cards.Count > 0) return false;
                var h = GetHand(activeHandIndex);
                if (h == null || h.Cards.Count != 2) return false;
                bool isPair = h.Cards[0].Rank == h.Cards[1].Rank;
                bool isBigPair = (int)h.Cards[0].Rank >= 10 && (int)h.Cards[1].Rank >= 10;
                if (!isPair && !isBigPair) return false;
                int bet = activeHandIndex == 0 ? CurrentBet : splitBet;
                if (bet <= 0) return false;
                return CurrentBet * 2 + selfInsuranceBet <= Chips;
            }
        }
        /// <summary>
        /// True while the dealer's first card is an ace, insurance has not been decided, and chips
        /// cover the bet plus half of it, rounded down. Example: CurrentBet 15 gives halfBet 7, so
        /// Chips must be at least 22.
        /// </summary>
        public bool InsurancePending
        {
            get
            {
                if (Phase != GamePhase.Playing) return false;
                if (Dealer.Cards.Count < 1) return false;
                if (Dealer.Cards[0].Rank == Rank.Ace && !insuranceDecided && CurrentBet >= 2)
                {
                    int halfBet = CurrentBet / 2;
                    return Chips >= CurrentBet + halfBet;
                }
                return false;
            }
        }
        public bool SplitPending
        {
            get
            {
                // 流程: Insurance 状态 → 玩家接/拒 → Split 状态 → 拆分按钮启用
                if (Phase != GamePhase.Playing) return false;
                // Offered only on the main hand before any split. It uses the same pair and funds
                // checks as CanSplit and waits until insurance is no longer pending.
                if (activeHandIndex != 0) return false;
                if (splitHand.Cards.Count > 0) return false;
                if (Player.Cards.Count != 2) return false;
                bool isPair = Player.Cards[0].Rank == Player.Cards[1].Rank;
                bool isBigPair = (int)Player.Cards[0].Rank >= 10 && (int)Player.Cards[1].Rank >= 10;
                if (!isPair && !isBigPair) return false;
                if (CurrentBet <= 0) return false;
                if (CurrentBet * 2 + selfInsuranceBet > Chips) return false;
                if (splitDecided) return false;   // client 已决定, 不再弹拆分
                return !InsurancePending;         // insurance 未决时不弹拆分
            }
        }
        public void RequestSplit()
        {
            // No local check is made here. Whether the split happens shows up only through later
            // schema patches.
            var payload = new Dictionary<string, object> { { "action", "split" } };
            Send(payload);
        }
        public void RequestSplitDecision(bool accept)
        {
            // Set before sending, so SplitPending turns false at once, before the server's patch
            // arrives. The flag is cleared only on a round change.
            splitDecided = true;
            var payload = new Dictionary<string, object> { { "action", "splitDecision" }, { "accept", accept } };
            Send(payload);
        }
        #endregion

        #region Action API (PVP implement)
        public void RequestExit() { Send(new Dictionary<string, object> { { "action", "exit" } }); }
        public void RequestHit()
        {
            // Hitting closes both prompts locally for the rest of the round.
            insuranceDecided = true;   // hit 隐式视为 insurance/split 已决定, 防 InsurancePending 误判
            splitDecided = true;
            var payload = new Dictionary<string, object> { { "action", "hit" } };
            Send(payload);
        }
        public void RequestStand()
        {
            Send(new Dictionary<string, object> { { "action", "stand" } });
        }
        public void RequestDouble()
        {
            BlackjackLog.Log($"PVP RequestDouble send activeHandIdx={activeHandIndex} mainHand.cards={Player.Cards.Count} splitHand.cards={splitHand.Cards.Count} bet={CurrentBet} chips={Chips}");
            // Sent whatever CanDouble says. The server's patch decides the outcome.
            Send(new Dictionary<string, object> { { "action", "double" } });
        }
        public void RequestInsurance(bool accept)
        {
            // Cleared only when the round index changes.
            insuranceDecided = true;  // client guard, isolate InsurancePending pre-schema ordering
            var payload = new Dictionary<string, object> { { "action", "insurance" }, { "accept", accept } };
            Send(payload);
        }
        private void Send(Dictionary<string, object> payload)
        {
            // The action time is recorded even when the send fails for lack of a room.
            lastUserActionRealtime = UnityEngine.Time.realtimeSinceStartup;
            if (room == null) { OnError?.Invoke("Not connected"); return; }
            BlackjackLog.Log($"SendAction: {string.Join(",", payload)}");
            // Every game action shares the single "action" message type and is told apart by its
            // "action" key.
            room.Send("action", payload);
        }

        // ack 当前 decision 的 button 状态给 server.
        public void SendButtonReady(string decisionId)
        {
            if (room == null) return;  // 未连接: silent skip, 不报错
            if (string.IsNullOrEmpty(decisionId)) return;  // 无 decision 不发
            // The ack carries only the decision id. Nothing local changes, so no patch is needed
            // before the next call.
            BlackjackLog.Log($"SendButtonReady decisionId={decisionId.Substring(0, Math.Min(8, decisionId.Length))}");
            room.Send("buttonReady", new Dictionary<string, object> { { "decisionId", decisionId } });
        }

        // freeze/AFK 检测时 chain 到 EmitSessionFinished, 不向 server 发送任何消息.
        public void AbandonSession()
        {
            // The room stays joined. Only the local session-finished event fires, once.
            BlackjackLog.Log("AbandonSession (freeze/AFK detected) → EmitSessionFinished");
            EmitSessionFinished();
        }

        private void EmitSessionFinished()
        {
            if (finishedFired) return;
            finishedFired = true;
            // Built from the last mirrored chips and the current RoundIndex.
            OnSessionFinished?.Invoke(new SessionResult(lastChipsBeforeFinish, RoundIndex, true));
        }
        #endregion

        // 最后一次用户 action (Send / Start) 的 realtime.
        public float LastUserActionRealtime => lastUserActionRealtime;

        /// <summary>
        /// Written by Start and Send, and read through LastUserActionRealtime.
        /// </summary>
        private float lastUserActionRealtime;

        /// <summary>
        /// async void, so the caller cannot await the join. Any failure in the try block raises
        /// OnError and then ends the session. Handlers are attached only after room is set.
        /// </summary>
        public async void Start()
        {
            lastUserActionRealtime = UnityEngine.Time.realtimeSinceStartup;
            try
            {
                var code = string.IsNullOrEmpty(roomCode) ? "AUTO" : roomCode;
                BlackjackLog.Log($"PVP Connect: endpoint={endpoint} player={playerName} room={code}");
                // A new client is created on each call.
                client = new ColyseusClient(endpoint);
                // JoinOrCreate: pick any waiting room; if none, create one. Give the client a name + code.
                var joined = await client.JoinOrCreate<BlackjackStateSchema>("blackjack", new Dictionary<string, object>
                {
                    { "name", playerName },
                    { "code", code },
                });
                // A room joined after a dispose is left at once.
                if (disposed) { _ = joined.Leave(true); return; }
                // Assigned only when Dispose did not run during the await, so IsConnected and Send
                // see a room only after a live join.
                room = joined;
                ownSessionId = room.SessionId;
                BlackjackLog.Log("PVP Joined: roomId=" + room.Id + " sessionId=" + ownSessionId);

                // Subscribe to state changes
                room.OnStateChange += OnStateChange;
                // OnRoomError and OnRoomLeave are removed again in DisposeAsyncCore, before the
                // room is left.
                room.OnError += OnRoomError;
                room.OnLeave += OnRoomLeave;

                // subscribe to quick-chat fan-out
                room.OnMessage<QuickChatRelay.Msg>("qc", (m) => QuickChatRelay.OnRemote(m.sid, m.key));
                // Wire send + sid → seat resolver
                QuickChatRelay.Attach(
                    (string key) => { try { room?.Send("qc", key); } catch { } },
                    (string sid) =>
                    {
                        // sid 为 Colyseus sessionId; 映射到 orderedOthers 中的 seat_N
                        for (int i = 0; i < orderedOthers.Count; i++)
                            if (orderedOthers[i] != null && orderedOthers[i].SessionId == sid) return "seat_" + i;
                        // The seat label is the index in the seat-sorted list. For example, the
                        // second entry gives "seat_1". Unknown or absent ids give null.
                        return null;
                    });
            }
            catch (Exception e)
            {
                // The exception is logged, reported through OnError, and turned into a finished
                // session instead of being rethrown.
                BlackjackLog.Log($"PVP ConnectFailed: {e.GetType().Name}: {e.Message}");
                OnError?.Invoke($"Connection failed: {e.Message}");
                EmitSessionFinished();
            }
        }

        #region IGameSession duck-typed Action API
        public void PlaceBet(int amount)
        {
            // The amount goes out unchecked. Chips and CurrentBet change only when a later schema
            // patch reflects the bet.
            var payload = new Dictionary<string, object> { { "action", "bet" }, { "amount", amount } };
            Send(payload);
        }
        public void ClearBet()
        {
            var payload = new Dictionary<string, object> { { "action", "clearBet" } };
            Send(payload);
        }
        public void ConfirmBet()
        {
            // Sent as "lockBet". BetLocked is set from the schema, not here.
            var payload = new Dictionary<string, object> { { "action", "lockBet" } };
            Send(payload);
        }
        void OnRoomError(int code, string message)
        {
            // Reported through OnError only. The session is not finished here.
            BlackjackLog.Log($"PVP RoomError code={code} msg={message}");
            OnError?.Invoke($"Server error {code}: {message}");
        }

        void OnRoomLeave(int code)
        {
            // Any room leave seen while subscribed ends the session. A leave started by Dispose is
            // not seen, because the handler is already removed.
            BlackjackLog.Log($"PVP RoomLeave code={code}");
            EmitSessionFinished();
        }

        // Debug: nudge the server to overwrite the deck with a scripted sequence.
        public void RequestDebugSetDeck(List<Card> cards)
        {
            // Each card is sent as int suit and int rank, in list order.
            var list = new List<object>();
            foreach (var c in cards)
                list.Add(new Dictionary<string, object> { { "suit", (int)c.Suit }, { "rank", (int)c.Rank } });
            var payload = new Dictionary<string, object> { { "action", "debugSetDeck" }, { "cards", list } };
            Send(payload);
        }

        #endregion

        #region Disposable
        /// <summary>
        /// async void, so callers do not wait for the leave. DisposeAsync returns the same work as
        /// a Task.
        /// </summary>
        public async void Dispose()
        {
            await DisposeAsyncCore();
        }
        public System.Threading.Tasks.Task DisposeAsync() => DisposeAsyncCore();

        /// <summary>
        /// Read by Start after its join completes. A room joined late is left at once.
        /// </summary>
        bool disposed;

        async System.Threading.Tasks.Task DisposeAsyncCore()
        {
            // Set first so that a join still in flight sees it when it completes.
            disposed = true;
            QuickChatRelay.Detach();
            if (room != null)
            {
                // Handlers are removed before Leave, so the leave raises neither state updates nor
                // OnSessionFinished.
                room.OnStateChange -= OnStateChange;
                room.OnError -= OnRoomError;
                room.OnLeave -= OnRoomLeave;
                // Errors from leaving are swallowed. Afterwards room is null, and Send reports
                // "Not connected".
                try { await room.Leave(true); } catch { }
                room = null;
            }
            client = null;
        }

        #endregion
    }
}
