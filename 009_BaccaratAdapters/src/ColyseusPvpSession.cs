/*
 * Keeps a client-side mirror of one Colyseus baccarat room and turns its whole-state updates into
 * phase, bet, card and bust-out events for the presentation FSM, the event bus and C# events.
 * Start joins the room and attaches handlers. Each OnStateChange copies the table fields, runs
 * HandlePhaseTransition, copies the own player's fields, and then diffs hand lengths and per-sid
 * bets against stored copies (prevPhase, the hand counts, prevBets, prevBustedOut), so events fire
 * only on real changes. UI requests and acks forwarded from the event bus leave as room messages.
 * An unexpected leave tries a token reconnect. finishedFired keeps OnSessionFinished to one raise
 * across every ending path, and disposeRequested stops a reconnect after a local exit or Dispose.
 */
using System.Collections.Generic;
using Baccarat.Adapters.Fsm;
using Baccarat.Adapters.Schema;
using Baccarat.Logic;
using FenmeLia.Shared.Views;
using Colyseus;
using Colyseus.Schema;
using UnityEngine;

namespace Baccarat.Adapters
{
    /// <summary>
    /// One instance serves one room session. A reconnect swaps the room reference but keeps every
    /// mirrored field and diff table.
    /// </summary>
    public sealed class ColyseusPvpSession : IGameSession
    {
        private readonly string endpoint;
        private readonly string playerName;
        /// <summary>
        /// Never empty after construction: null or empty input becomes AUTO, which Start sends as
        /// the join code.
        /// </summary>
        private readonly string roomCode;

        private ColyseusClient client;
        private ColyseusRoom<BaccaratStateSchema> room;
        /// <summary>
        /// Empty until a join succeeds. OnStateChange looks up the own player under this key, so
        /// there is no self until it is set.
        /// </summary>
        private string ownSessionId = "";

        // Phase history: drive PhaseEnter/PhaseExit when onStateChange fires.
        private string prevPhase = "";

        /// <summary>
        /// Set by every ending path before OnSessionFinished is raised, and checked by each of
        /// them, so later endings do nothing.
        /// </summary>
        private bool finishedFired;
        /// <summary>
        /// Stays 0 until the first bet, undo, commit or exit request.
        /// </summary>
        private float lastUserActionRealtime;

        // FSM 接入：每次属性真变化都把原始事实喂给 fsm。
        private BaccaratPresentationFsm fsm;

        // 上 packet 的庄/闲手牌长度：onStateChange 瞬间差量就是「这一帧新增的 N 张」。
        private int prevPlayerHandCount;
        private int prevBankerHandCount;

        // 上一帧每个 sid 的下注额——onStateChange 是整数组级别通知，没法直接告诉 View
        // 哪个位置的什么下注变化。客户端自己记一份副本就能对比出 diff，不必让 schema 多发 patch。
        private readonly Dictionary<string, (int p, int b, int t)> prevBets = new Dictionary<string, (int, int, int)>();

        // 上一帧每个 sid 的 bustedOut，用来检测上升沿。
        private readonly Dictionary<string, bool> prevBustedOut = new Dictionary<string, bool>();

        /// <summary>
        /// Created in the constructor, so acks are forwarded even before Start. They are released
        /// only by Dispose.
        /// </summary>
        System.IDisposable bettingReadySub;
        System.IDisposable showdownReadySub;
        System.IDisposable intermissionReadySub;

        // 本地 leave(consented) 之类触发的 OnLeave——不要把它当成「断网」去走 reconnect 分支。
        bool disposeRequested;
        /// <summary>
        /// Holds the current reconnect attempt. A newer OnLeave or Dispose cancels it, and the
        /// finished await then leaves the room it got.
        /// </summary>
        System.Threading.CancellationTokenSource reconnectCts;

        public ColyseusPvpSession(BaccaratEventBus eventBus, string endpoint, string playerName, string roomCode)
        {
            // The bus is needed right away, because WireAckForwarders subscribes to it in this
            // constructor.
            EventBus = eventBus ?? throw new System.ArgumentNullException(nameof(eventBus));
            this.endpoint = endpoint;
            this.playerName = playerName ?? "";
            this.roomCode = string.IsNullOrEmpty(roomCode) ? "AUTO" : roomCode;
            WireAckForwarders();
        }

        // ---------------- UI input ----------------

        public void RequestBetPlace(BettingSide side, int amount)
        {
            TouchUserAction();
            // Before a join, or after Dispose clears room, the null-conditional drops the request
            // without an error.
            room?.Send("action", new Dictionary<string, object>
            {
                { "action", "betPlace" },
                { "side", side.ToWireKey() },
                { "amount", amount },
            });
        }

        public void RequestBetUndo(BettingSide side, int amount)
        {
            TouchUserAction();
            room?.Send("action", new Dictionary<string, object>
            {
                { "action", "betUndo" },
                { "side", side.ToWireKey() },
                { "amount", amount },
            });
        }

        public void RequestExit()
        {
            // 退出是显式用户意图，不能被 STILL THERE 弹窗的活动判定忽略。
            TouchUserAction();
            room?.Send("action", new Dictionary<string, object> { { "action", "exit" } });
            // 发出 exit 后本地立即收口；随后的 OnLeave 不再走重连分支。
            if (!finishedFired)
            {
                finishedFired = true;
                disposeRequested = true;
                // Uses the last mirrored Chips and RoundIndex, because no further state is
                // processed once the session is finished.
                OnSessionFinished?.Invoke(new SessionResult(Chips, RoundIndex, isPvp: true, SessionEndReason.Disconnected));
            }
        }

        public void SendBettingReady()
        {
            // Sends the RoundIndex last copied from state, so the value is whatever the most
            // recent OnStateChange stored.
            room?.Send("bettingReady", new Dictionary<string, object>
            {
                { "roundIndex", RoundIndex },
            });
        }

        public void SendDealingReady()
        {
            room?.Send("dealingReady", new Dictionary<string, object>
            {
                { "roundIndex", RoundIndex },
            });
        }

        public void SendBetCommit()
        {
            TouchUserAction();
            room?.Send("betCommit", new Dictionary<string, object>
            {
                { "roundIndex", RoundIndex },
            });
        }

        /// <summary>加载取消等致断开连接前的客户端收口（见 IGameSession）。</summary>
        public void AbandonSession()
        {
            if (finishedFired) return;
            finishedFired = true;
            OnSessionFinished?.Invoke(new SessionResult(Chips, RoundIndex, isPvp: true, SessionEndReason.Disconnected));
        }

        private void TouchUserAction()
        {
            lastUserActionRealtime = Time.realtimeSinceStartup;
        }

        // ---------------- Lifecycle ----------------

        public async void Start()
        {
            try
            {
                client = new ColyseusClient(endpoint);
                // 加入码为空时构造阶段已换成 AUTO；有码则 joinOrCreate 按 code 加入/新建房间。
                var opts = new Dictionary<string, object>
                {
                    { "name", playerName },
                    { "code", roomCode },
                };
                var joined = await client.JoinOrCreate<BaccaratStateSchema>("baccarat", opts);
                // Dispose may run while the join is awaited. In that case the fresh room is left
                // at once and is never stored or wired.
                if (disposeRequested) { try { joined.Leave(); } catch { } return; }
                room = joined;
                // ownSessionId must be set before the handlers are attached, so the first state
                // can already find its own player.
                ownSessionId = room.SessionId;
                Debug.Log($"[BaccaratSession] joined room id={room.RoomId} session={ownSessionId}");
                AttachRoomHandlers();
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[BaccaratSession] Start failed: {ex}");
                OnError?.Invoke(ex.Message);
                // A failed join ends the session as Disconnected after reporting the message
                // through OnError.
                FireFinished(SessionEndReason.Disconnected);
            }
        }

        /// <summary>
        /// 在 room 上挂所有 room 生命周期回调。每次重连换成新的 room 实例后重新挂一次。
        /// </summary>
        void AttachRoomHandlers()
        {
            if (room == null) return;
            // Handlers are added to whichever room instance is current. After a reconnect they are
            // attached again to the new instance.
            room.OnStateChange += OnStateChange;
            room.OnLeave += OnLeave;
            room.OnError += OnRoomError;
            // 聊天：收服务端「qc」广播（含自己 sid）→ QuickChatRelay 路由；UI 发 key 经 callback 反向出网。
            room.OnMessage<QuickChatRelay.Msg>("qc", m => QuickChatRelay.OnRemote(m.sid, m.key));
            // 气泡锚点：对方座位相对自己的偏移映射成 seat_1..seat_5。
            QuickChatRelay.Attach(key => { try { room?.Send("qc", key); } catch { } }, sid =>
            {
                if (!otherViews.TryGetValue(sid, out var v) || v == null) return null;
                // Gives the clockwise distance in a six-seat ring. For example, own seat 4 and
                // other seat 1 give (1-4)%6 = -3, then +6 and %6 give 3, so the result is
                // "seat_3".
                int rel = ((v.SeatIndex - MySeatIndex) % 6 + 6) % 6;
                // A value of 0 would be the player's own seat, so it gets no anchor.
                if (rel < 1 || rel > 5) return null;
                return "seat_" + rel;
            });
        }

        /// <summary>把对局 FSM 实例注入 session——后续每条 phase 变化 / 每个下注变化
        /// 都会原样转发给 fsm。留 setter 而非构造参数：FSM 实例可在 session 之后创建。</summary>
        public void BindFsm(BaccaratPresentationFsm fsmRef) { fsm = fsmRef; }

        void OnRoomError(int code, string msg)
        {
            Debug.LogError($"[BaccaratSession] room error {code}: {msg}");
            OnError?.Invoke(msg ?? "unknown");
        }

        public void Dispose()
        {
            // 把 disposeRequested 标高：手动 leave 路径会异步触发 OnLeave，要在 Reconnect 分支前看到这个 flag
            // 否则玩家自己退出也会被当成「断网」去 Reconnect——这是一个非常典型的 race。
            disposeRequested = true;
            // Detach comes first so that no chat key is sent through a room that is being left.
            FenmeLia.Shared.Views.QuickChatRelay.Detach();
            try { reconnectCts?.Cancel(); } catch { }
            // Leave can raise OnLeave asynchronously. disposeRequested is already set, so that
            // handler returns without reconnecting.
            try { room?.Leave(); } catch { }
            bettingReadySub?.Dispose();
            showdownReadySub?.Dispose();
            intermissionReadySub?.Dispose();
            // Clearing room makes IsConnected false and turns every later Send into a no-op.
            room = null;
            client = null;
        }

        // ---------------- Ack 透传 ----------------

        /// <summary>把 VM 的 ack 事件订阅转发成 wire ack
        /// （bettingReady 由按钮展示结束触发，showdownReady 由飞球最后一颗抵达触发，intermissionReady 由进入 Intermission 触发）。</summary>
        void WireAckForwarders()
        {
            // SendBettingReady also goes through room?, so a reveal that ends before the join
            // sends nothing.
            bettingReadySub = EventBus.Subscribe<BetButtonRevealEnd>(_ => SendBettingReady());
            showdownReadySub = EventBus.Subscribe<PayoutFlightEnd>(_ =>
            {
                if (room == null) return;
                try { room.Send("showdownReady", new Dictionary<string, object>()); }
                catch (System.Exception ex) { Debug.LogWarning($"[BaccaratSession] showdownReady send failed: {ex.Message}"); }
            });
            // Fires on every PhaseEnter on the bus, but only the Intermission phase sends the ack.
            intermissionReadySub = EventBus.Subscribe<PhaseEnter>(ev =>
            {
                if (ev.Phase != RoundPhase.Intermission || room == null) return;
                try { room.Send("intermissionReady", new Dictionary<string, object>()); }
                catch (System.Exception ex) { Debug.LogWarning($"[BaccaratSession] intermissionReady send failed: {ex.Message}"); }
            });
        }

        // ---------------- 断线重连 ----------------

        /// <summary>非本地主动断开时（比如 wifi 切换、对端进程被杀），用 token 原地重连并刷新 room 引用。
        /// 约定：code==1000 表示是「干净退出」，不走重连。
        /// 没有 token 或重连失败 → FireFinished 走终局，由 Result 展示 Disconnected 因果。
        /// 重连前把 prevPhase 清成 ""——重连后第一条 state 会被当成「初始快照」走完整 PhaseEnter 流程。
        /// </summary>
        async void OnLeave(int code)
        {
            Debug.Log($"[BaccaratSession] OnLeave code={code}");
            // Also ignores a leave that follows an exit, a Dispose or a closed phase.
            if (disposeRequested || finishedFired) return;

            // The token is read from the room that just closed, before room is replaced.
            var token = room?.ReconnectionToken;
            // code == 1000 (Normal Closure) = 自愿 leave；也视为终局别去重连
            // token == null = 服务端从没给过 token，没法重连
            if (code == 1000 || token == null)
            {
                // Chips is the last mirrored value, so a player left with 0 chips is reported as
                // busted rather than disconnected.
                FireFinished(Chips < 1 ? SessionEndReason.SelfBustedOut : SessionEndReason.Disconnected);
                return;
            }

            IsReconnecting = true;
            // ReconnectBegin is published only after the clean-close and no-token cases have been
            // ruled out, so every ReconnectBegin is paired with a ReconnectEnd.
            EventBus.Publish<ReconnectBegin>(default);
            try
            {
                reconnectCts?.Cancel();                    // 重连中又断 → 上一次还在跑的取消
                var cts = reconnectCts = new System.Threading.CancellationTokenSource();
                prevPhase = "";                            // 让重连后第一份 state 当作初次到场处理
                var rejoined = await client.Reconnect<BaccaratStateSchema>(token);
                // cts is checked instead of reconnectCts, because a newer attempt may already have
                // replaced the field.
                if (cts.IsCancellationRequested || disposeRequested) { try { rejoined.Leave(); } catch { } return; }
                room = rejoined;
                ownSessionId = room.SessionId;
                // This also re-registers the chat relay callbacks on the new room.
                AttachRoomHandlers();
                IsReconnecting = false;
                EventBus.Publish<ReconnectEnd>(new ReconnectEnd(true));
                EventBus.Publish<ReconnectSucceeded>(default);
                Debug.Log($"[BaccaratSession] reconnected session={ownSessionId}");
            }
            catch (System.Exception ex)
            {
                IsReconnecting = false;
                EventBus.Publish<ReconnectEnd>(new ReconnectEnd(false));
                EventBus.Publish<ReconnectFailed>(new ReconnectFailed(ex.Message));
                Debug.LogWarning($"[BaccaratSession] reconnect failed: {ex.Message}");
                // A failed reconnect ends the session. The failure is reported on the bus before
                // OnSessionFinished is raised.
                FireFinished(SessionEndReason.Disconnected);
            }
        }

        void FireFinished(SessionEndReason reason)
        {
            if (finishedFired) return;
            finishedFired = true;
            // Unlike the closed phase, this uses the mirrored Chips rather than a fresh self
            // entry.
            OnSessionFinished?.Invoke(new SessionResult(Chips, RoundIndex, isPvp: true, endReason: reason));
        }

        // ---------------- State sync ----------------

        /// <summary>把服务端 schema 同步成客户端镜像：他人 view 列表，并逐 sid 检测下注 / 爆仓变化。</summary>
        void UpdateOthers(BaccaratStateSchema state, PlayerSchema self)
        {
            if (state.players == null) return;
            // Collects every sid present in this state so the stale views and diff entries can be
            // pruned afterwards.
            var seen = new HashSet<string>();
            orderedOthers.Clear();
            // The bet and bust diffs run for every sid, including the own one, before the own sid
            // is filtered out of the view list.
            state.players.ForEach((sid, p) =>
            {
                seen.Add(sid);
                // 按 sid 单独比较 (p,b,t)，否则非 me 的下注变化检测不到。
                DetectBetDiff(sid, p);
                        DetectBustOut(sid, p);

                // The own player gets no RemotePlayerView. Its fields are copied in OnStateChange
                // instead.
                if (sid == ownSessionId) return;
                if (!otherViews.TryGetValue(sid, out var v))
                {
                    v = new RemotePlayerView { SessionId = sid };
                    otherViews[sid] = v;
                }
                v.Name = p.name ?? "";
                v.SeatIndex = p.seatIndex;
                v.Chips = p.chips;
                v.BetPlayer = p.betPlayer;
                v.BetBanker = p.betBanker;
                v.BetTie = p.betTie;
                v.RoundDelta = p.roundDelta;
                v.IsVacant = p.isVacant;
                v.BustedOut = p.bustedOut;
                // Vacant seats keep their view in otherViews, so chat anchors still resolve, but
                // they are left out of OtherPlayers. The list follows the map's iteration order.
                if (!p.isVacant) orderedOthers.Add(v);
            });

            // 玩家离开 room 后对应 view / 历史 bet 一起清掉，避免遗留「幽灵下注」
            PruneStale(otherViews, seen);
            PruneStale(prevBets, seen);
            PruneStale(prevBustedOut, seen);
        }

        /// <summary>对比一份 sid 的「当前 schema 下注」和客户端 prevBets[sid]，转发给 fsm 并发布 Bet*Changed 事件。</summary>
        void DetectBetDiff(string sid, PlayerSchema p)
        {
            // The wire fields are ushort and are widened to int. A sid seen for the first time
            // compares against the default (0,0,0), so only its non-zero sides fire.
            var curr = ((int)p.betPlayer, (int)p.betBanker, (int)p.betTie);
            prevBets.TryGetValue(sid, out var prev);
            // Identical tuples mean no side changed. Without this check the FSM would receive a
            // change event on every packet.
            if (curr == prev) return;     // 这一份没动 → 跳过 fsm（diff filter）

            // The new values are stored before the callbacks run, so a handler that triggers
            // another diff sees them as already applied.
            prevBets[sid] = curr;
            if (curr.Item1 != prev.Item1)
            {
                fsm?.OnRawPlayerBetChange(p.seatIndex, BettingSide.Player, prev.Item1, curr.Item1);
                // The bus event carries the new value, while the FSM receives both the old and the
                // new amount.
                EventBus.Publish<BetPlayerChanged>(new BetPlayerChanged(p.seatIndex, p.betPlayer));
            }
            if (curr.Item2 != prev.Item2)
            {
                fsm?.OnRawPlayerBetChange(p.seatIndex, BettingSide.Banker, prev.Item2, curr.Item2);
                EventBus.Publish<BetBankerChanged>(new BetBankerChanged(p.seatIndex, p.betBanker));
            }
            if (curr.Item3 != prev.Item3)
            {
                fsm?.OnRawPlayerBetChange(p.seatIndex, BettingSide.Tie, prev.Item3, curr.Item3);
                EventBus.Publish<BetTieChanged>(new BetTieChanged(p.seatIndex, p.betTie));
            }
        }

        /// <summary>bustedOut 的「false → true」上升沿：触发爆仓演出入口。</summary>
        void DetectBustOut(string sid, PlayerSchema p)
        {
            // A sid that is missing reads as false, so a player who is already busted when first
            // seen still fires once.
            prevBustedOut.TryGetValue(sid, out var wasBusted);
            if (p.bustedOut && !wasBusted)
            {
                PlayerBustedOut?.Invoke(p.seatIndex);
                EventBus.Publish<BustOutBegin>(new BustOutBegin(p.seatIndex));
            }
            // The flag is stored every time, so a true to false reset re-arms the edge for the
            // next bust.
            prevBustedOut[sid] = p.bustedOut;
        }

        static void PruneStale<T>(Dictionary<string, T> dict, HashSet<string> seen)
        {
            // Stale keys are collected first, because removing entries while enumerating a
            // Dictionary throws.
            var stale = new List<string>();
            foreach (var key in dict.Keys)
            {
                if (!seen.Contains(key)) stale.Add(key);
            }
            foreach (var key in stale) dict.Remove(key);
        }

        void OnStateChange(BaccaratStateSchema state, bool isFirstState)
        {
            // 回合事实（dealt / result）全部按 state diff 推导，不靠单独的 wire 消息。
            if (state == null) return;

            // If the own session id is not in the map, for example before the join completes, self
            // stays null and all own-field updates are skipped.
            var self = (state.players != null && state.players.ContainsKey(ownSessionId))
                ? state.players[ownSessionId]
                : null;

            // 桌面（非 per-player）字段先落下——马上就要用来做 phase 投影。
            RoundIndex = state.roundIndex;
            // The table fields are copied before the phase is handled, so the RoundBegin and
            // RoundEnd events carry this packet's RoundIndex.
            PlayerTotal = state.playerTotal;
            BankerTotal = state.bankerTotal;
            PlayerNatural = state.playerNatural;
            BankerNatural = state.bankerNatural;
            WinningSide = MapWinningSide(state.winningSide);
            ShoeRemaining = state.shoeRemaining;
            // Joins two 32-bit halves. For example, high 1 and low 5 give 4294967296 + 5 =
            // 4294967301.
            TimerDeadlineMs = ((long)state.timerDeadlineMsHigh << 32) | state.timerDeadlineMsLow;
            string newPhase = state.phase ?? "";

            // 中途加入 / 重连：首份快照到场时，用 SyncToSnapshot 把 FSM 一口气推到服务端当前 phase。
            if (isFirstState && fsm != null && prevPhase == "" && newPhase != "" && newPhase != "waiting")
            {
                if (self != null) MySeatIndex = self.seatIndex;
                var snapPhase = ParseRoundPhase(newPhase);
                // The FSM jumps straight to the snapshot phase, without replaying the transitions
                // that came before it.
                fsm.SyncToSnapshot(snapPhase);
                CurrentPhase = snapPhase;
                Phase = MapToGamePhase(newPhase);
                OnPhaseEnter?.Invoke(snapPhase);
                OnRoundStarted?.Invoke(RoundIndex);
                EventBus.Publish<RoundBegin>(new RoundBegin(RoundIndex));
                // Storing the phase here makes HandlePhaseTransition return early for this packet,
                // so PhaseEnter and RoundBegin are not raised twice.
                prevPhase = newPhase;
            }

            // This runs before the own fields are copied, so Chips is still the previous packet's
            // value while the phase is being handled.
            HandlePhaseTransition(newPhase, self);

            if (self != null)
            {
                MySeatIndex = self.seatIndex;
                SelfName = self.name ?? "";
                // Chips is refreshed here, which is after any closed-phase result has already been
                // built from self.chips.
                Chips = self.chips;
                BetPlayer = self.betPlayer;
                BetBanker = self.betBanker;
                BetTie = self.betTie;
                RoundDelta = self.roundDelta;
                // bustedOut 的演出入口在 UpdateOthers 的每 sid BustOutBegin——这里不能再发第二条同语义消息。
            }

            // 闲庄手牌长度比上一份对照，新增的部分直接落 dest + 触发 PlayerCardDealt。
            // 即便 phase == dealing 持续多个 packet（如末牌迟到），也只是补齐剩余那几张、不重播动画。
            DetectSharedHandGrowth(state);

            // 进 UpdateOthers 之前 prevPhase 已经切换好——任何 per-player 字段都通过 prevBets 自己 diff，不依赖这边清场
            UpdateOthers(state, self);
        }

        /// <summary>处理 phase 文本变化：派发 PhaseExit / PhaseEnter，并在新一局开始时重置手牌计数。</summary>
        void HandlePhaseTransition(string phaseStr, PlayerSchema self)
        {
            // This is a text comparison. A packet with the same phase string does nothing here,
            // even if other fields changed.
            if (phaseStr == prevPhase) return;

            // An empty or unknown string parses as Waiting, so the first transition after a join
            // or reconnect reports Waiting as the previous phase.
            var prev = ParseRoundPhase(prevPhase);
            var next = ParseRoundPhase(phaseStr);
            // No exit is raised after an empty prevPhase, so a fresh or reconnected session begins
            // with an enter only.
            if (!string.IsNullOrEmpty(prevPhase)) OnPhaseExit?.Invoke(prev);

            CurrentPhase = next;
            Phase = MapToGamePhase(phaseStr);
            OnPhaseEnter?.Invoke(next);
            // 服务端当前 phase 变化喂给 fsm。
            fsm?.OnRawPhaseChange(prev, next);

            // bettingReady ACK 不在 phase 进入的瞬间发出：由 VM 的按钮展示结束事件经 WireAckForwarders 转发。

            // 本局重置：手牌计数清零，之后到场的牌全部当作新发
            if (phaseStr == "betting" && prevPhase != "betting")
            {
                // The reset happens before this packet's hands are mirrored, so any cards already
                // in the arrays on this packet are reported as newly dealt.
                prevPlayerHandCount = 0;
                prevBankerHandCount = 0;
                OnRoundStarted?.Invoke(RoundIndex);
                EventBus.Publish<RoundBegin>(new RoundBegin(RoundIndex));
            }
            if (phaseStr == "intermission" && prevPhase != "intermission")
            {
                EventBus.Publish<RoundEnd>(new RoundEnd(RoundIndex));
            }

            // This is the only ending driven by server state. It is skipped if some other path has
            // already finished the session.
            if (phaseStr == "closed" && !finishedFired)
            {
                finishedFired = true;
                // self.chips is preferred because Chips has not been refreshed yet for this
                // packet.
                OnSessionFinished?.Invoke(new SessionResult(self != null ? self.chips : Chips, RoundIndex, isPvp: true,
                    endReason: ClassifyEndReasonAtClose(self)));
            }

            // prevPhase is stored last, because the round checks above compare against the old
            // phase.
            prevPhase = phaseStr;
        }

        /// <summary>对「双方手牌 schema array」做差量：比上一份更长的部分当作新发，
        /// 相等 = 静止，更短 = 桌面被新一局 reset 清空。</summary>
        void DetectSharedHandGrowth(BaccaratStateSchema state)
        {
            // The player hand is mirrored before the banker hand, so card events for the same
            // packet arrive in that order.
            MirrorHand(state.playerHand, playerHand, false, ref prevPlayerHandCount);
            MirrorHand(state.bankerHand, bankerHand, true, ref prevBankerHandCount);
        }

        /// <summary>把一份双方手牌 schema 镜像到客户端列表，并对新增部分广播 PlayerCardDealt。</summary>
        void MirrorHand(ArraySchema<CardSchema> src, List<Card> dst, bool isBanker, ref int prevCount)
        {
            // The list is rebuilt from the schema on every packet. Only the events depend on
            // prevCount.
            dst.Clear();
            // A missing array counts as empty, so the next cards to appear are reported starting
            // from index 0.
            if (src?.items == null) { prevCount = 0; return; }

            int idx = 0;
            foreach (var schemaCard in src.items)
            {
                var card = new Card((Suit)schemaCard.suit, (Rank)schemaCard.rank);
                dst.Add(card);
                // For example, with prevCount 2 and three cards in the array, only index 2 fires.
                // With fewer cards than before, nothing fires.
                if (idx >= prevCount) PlayerCardDealt?.Invoke(isBanker, idx, card);    // 增量部分当作「新发」
                idx++;
            }
            // prevCount always ends equal to the current length, whether the hand grew or shrank.
            prevCount = dst.Count;
        }

        static SessionEndReason ClassifyEndReasonAtClose(PlayerSchema self)
        {
            // 自己已爆仓或筹码 < 1 → 自己破产
            // 否则视为别人全破产（这种客户端能明确感知的 = 对端都散了）
            if (self == null) return SessionEndReason.Disconnected;
            // Either signal is enough. A player with zero chips who is not flagged as busted is
            // still classified as self-busted.
            if (self.bustedOut || self.chips < 1) return SessionEndReason.SelfBustedOut;
            return SessionEndReason.OpponentsAllBusted;
        }

        // ---------------- IGameSession ----------------

        public BaccaratEventBus EventBus { get; }

        public GamePhase Phase { get; private set; }
        public RoundPhase CurrentPhase { get; private set; }
        public int RoundIndex { get; private set; }
        /// <summary>
        /// This starting value is reported until the first state that includes the own player
        /// arrives.
        /// </summary>
        public int Chips { get; private set; } = GameConstants.InitialChips;
        public string SelfName { get; private set; } = "";

        // 自己的下注（本客户端实时更新，跨 sid diff 由 prevBets 做）
        public int BetPlayer { get; private set; }
        public int BetBanker { get; private set; }
        public int BetTie { get; private set; }
        /// <summary>
        /// This is the sum of the own bets last copied from state.
        /// </summary>
        public int TotalWagered => BetPlayer + BetBanker + BetTie;
        public int RoundDelta { get; private set; }
        public int MySeatIndex { get; private set; }
        /// <summary>是否还持有 room 引用（Dispose 后为 false）。</summary>
        public bool IsConnected => room != null;

        /// <summary>网络掉线期间调用方据此驱动「正在重新连接...」浮层；
        /// 这个值由 OnLeave 维护：自愿 leave 不当它是「断网」，重连成功或失败时复位。</summary>
        public bool IsReconnecting { get; private set; }

        // 桌面共享回合事实
        readonly List<Card> playerHand = new List<Card>();
        readonly List<Card> bankerHand = new List<Card>();
        /// <summary>
        /// These are read-only views of the lists that MirrorHand rebuilds, so their contents
        /// change on every state update.
        /// </summary>
        public IReadOnlyList<Card> PlayerHand => playerHand;
        public IReadOnlyList<Card> BankerHand => bankerHand;
        public int PlayerTotal { get; private set; }
        public int BankerTotal { get; private set; }
        public bool PlayerNatural { get; private set; }
        public bool BankerNatural { get; private set; }
        public WinningSide WinningSide { get; private set; }
        public int ShoeRemaining { get; private set; }
        public long TimerDeadlineMs { get; private set; }

        readonly Dictionary<string, RemotePlayerView> otherViews = new Dictionary<string, RemotePlayerView>();
        /// <summary>
        /// Rebuilt on every UpdateOthers call, and it holds only non-vacant views.
        /// </summary>
        readonly List<RemotePlayerView> orderedOthers = new List<RemotePlayerView>();
        public IReadOnlyList<RemotePlayerView> OtherPlayers => orderedOthers;

        /// <summary>下注区是否开放（Betting 阶段）。</summary>
        public bool IsBettingOpen => CurrentPhase == RoundPhase.Betting;

        /// <summary>StillThere 闲置检测用：最近一次真正用户反应动作的时间。
        /// Dealing / Showdown / Intermission 的自动推进不碰 session 的下注/退出方法，所以不会误续命。
        /// 从未发生过任何用户动作时 = 0（从头算）。</summary>
        public float LastUserActionRealtime => lastUserActionRealtime;

        /// <summary>单侧可再加注的上限：单侧封顶 50，且不超过当前筹码。</summary>
        public int MaxBetIncrement(BettingSide side)
        {
            var betting = side switch
            {
                BettingSide.Player => BetPlayer,
                BettingSide.Banker => BetBanker,
                _ => BetTie
            };
            // The remaining room on the side is capped by chips and then clamped. For example,
            // with a cap of 50, a bet of 30 and 10 chips, min(20, 10) gives 10. A bet above the
            // cap gives a negative value, which is clamped to 0.
            return Mathf.Clamp(Mathf.Min(GameConstants.MaxBetPerSide - betting, Chips), 0, GameConstants.MaxBetPerSide);
        }

        // ---------------- Events ----------------

        public event System.Action<bool, int, Card> PlayerCardDealt;
        public event System.Action<int> OnRoundStarted;
        public event System.Action<SessionResult> OnSessionFinished;
        public event System.Action<string> OnError;
        public event System.Action<RoundPhase> OnPhaseEnter;
        public event System.Action<RoundPhase> OnPhaseExit;
        public event System.Action<int> PlayerBustedOut;

        // ---------------- Helpers ----------------

        /// <summary>把 Colyseus phase 字符串映射到 GamePhase，避免 FSM 状态名和上游 phase wire 混用。</summary>
        static GamePhase MapToGamePhase(string s)
        {
            // Unknown strings, including an empty one, map to NotStarted.
            switch (s)
            {
                case "waiting":     return GamePhase.Waiting;
                case "betting":     return GamePhase.Betting;
                case "dealing":     return GamePhase.Dealing;
                case "showdown":    return GamePhase.Showdown;
                case "intermission":return GamePhase.Intermission;
                case "closed":      return GamePhase.Finished;
                default:            return GamePhase.NotStarted;
            }
        }

        static RoundPhase ParseRoundPhase(string s)
        {
            // Unknown strings, including an empty one, map to Waiting rather than to a separate
            // state.
            switch (s)
            {
                case "waiting":     return RoundPhase.Waiting;
                case "betting":     return RoundPhase.Betting;
                case "dealing":     return RoundPhase.Dealing;
                case "showdown":    return RoundPhase.Showdown;
                case "intermission":return RoundPhase.Intermission;
                case "closed":      return RoundPhase.Finished;
                default:            return RoundPhase.Waiting;
            }
        }

        static WinningSide MapWinningSide(byte b)
        {
            // The raw byte maps 1 to Player, 2 to Banker and 3 to Tie. Every other value maps to
            // None.
            switch (b)
            {
                case 1: return WinningSide.Player;
                case 2: return WinningSide.Banker;
                case 3: return WinningSide.Tie;
                default: return WinningSide.None;
            }
        }
    }
}
