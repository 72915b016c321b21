/*
 * Drives the card presentation for a six-seat poker table, turning session events and per-frame
 * session state into calls on six PokerHandView instances. Views are stored in display order, and
 * physical seat numbers from the session are converted through TableLayout.DisplaySeatOf relative
 * to the local player's seat. Bind hooks the session's card-dealt event, plus redraw and bust-out
 * when the session is a ColyseusPvpSession, and subscribes to event-bus cues. Update then shows or
 * hides views, fills empty views from session hands, and tries the one-time bulk deal. Four flags,
 * cleared on RoundBegin, let the bulk deal, the bulk reveal and the DrawSelectBegin publish each
 * happen at most once per round, and completions go to the fsm set through BindFsm.
 */
using System;
using System.Collections.Generic;
using Minigame.Shell.Fsm;
using Poker.Adapters;
using Poker.Adapters.Fsm;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// **6 席ローカル演出 Director** (= Round 座標空間)。
    ///
    /// PreDealDelayEnd 受信後、いずれかの席に手札が届いた時点で全席一斉に deal し、
    /// DuelBadgeEnd で fold していない全席を一斉に reveal する。
    /// 交換 (redraw) と脱落 (bust out) の演出も各席の HandView に流す。
    ///
    /// `seats` は display 座標 0..5 の順に Inspector で並べ、physical seat との対応は
    /// <see cref="SeatViewOf"/> が TableLayout 経由で解決する。
    /// </summary>
    public sealed class PokerRoundDirector : MonoBehaviour
    {
        /// <summary>
        /// TotalSeats fixes the view array length in Awake, the physical seat scan range and the
        /// initial size of lastHandsSeat; HandSize is only a capacity hint for the per-seat card
        /// lists.
        /// </summary>
        private const int TotalSeats = 6;
        private const int HandSize = 5;

        /// <summary>
        /// Awake forces this array to exactly TotalSeats entries, keeping existing assignments and
        /// padding with null, so every display index 0..5 can be read safely.
        /// </summary>
        [Tooltip("6 席分の HandView。Inspector で **display order** 0..5 の順に並べる。\n" +
                 "  display 0 = 画面下中央 (= 自席)\n" +
                 "  display 1 = 右下\n" +
                 "  display 2 = 右上\n" +
                 "  display 3 = 画面奥中央 (= NPC が居る場合の代表位置)\n" +
                 "  display 4 = 左上\n" +
                 "  display 5 = 左下\n" +
                 "physical seat (server 真値) は <see cref=\"SeatViewOf\"/> で TableLayout 経由でマッピング。")]
        [SerializeField] private PokerHandView[] seats = new PokerHandView[PokerRoundDirector.TotalSeats];

        [Tooltip("カード prefab 引き当て用 SO。各 HandView に共有 inject。")]
        [SerializeField] private CardPrefabRegistry registry;

        [Tooltip("配布元 = テーブル中央のデッキ位置。HandView 全体で共有。")]
        [SerializeField] private Transform dealerOrigin;

        [Tooltip("演出 cue hub。HandView と共有。")]
        [SerializeField] private PokerCueBus cueBus;

        /// <summary>
        /// Stays null until Bind; Update and most helpers return early or yield null while it is
        /// null.
        /// </summary>
        private IGameSession session;

        /// <summary>
        /// Subscription handles from the session's event bus, released by
        /// DisposeEventBusSubscriptions on rebind and in OnDestroy.
        /// </summary>
        private IDisposable subRoundBeginForReset;
        private IDisposable subPreDealDelayEnd;
        private IDisposable subDuelBadgeEnd;
        private IDisposable subDrawButtonRevealEnd;
        /// <summary>
        /// Per-round gates. Once preDealDelayEndReceivedThisRound is true and
        /// dealAllSeatsKickedThisRound is still false, the sync paths leave the views alone so the
        /// bulk deal animates hands that have not already been placed.
        /// </summary>
        private bool dealAllSeatsKickedThisRound;
        private bool preDealDelayEndReceivedThisRound;
        private bool revealAllSeatsKickedThisRound;
        private bool drawSelectBeginPublishedThisRound;

        /// <summary>演出 fsm への参照。null の状態だと NotifyXxx は
        /// silently skip (= 演出完了が届かない) する。</summary>
        private PokerPresentationFsm fsm;

        /// <inheritdoc cref="fsm"/>
        public void BindFsm(PokerPresentationFsm fsm)
        {
            this.fsm = fsm;
        }

        // ============================================================
        // 各 physical seat の直近手札
        // ============================================================

        private readonly List<List<Card>> lastHandsSeat = new List<List<Card>>(TotalSeats);

        // ============================================================
        // session binding
        // ============================================================

        /// <summary>session を経由して deal/reveal イベントを subscribe。</summary>
        public void Bind(IGameSession s)
        {
            // A null session is ignored, and binding the same session again returns early so its
            // handlers are not attached twice.
            if (s == null) return;
            if (session == s) return;

            // Redraw and bust-out handlers were only attached when the session was a
            // ColyseusPvpSession, so they are only detached under the same type check.
            if (session != null)
            {
                session.PlayerCardDealt -= OnPlayerCardDealt;
                if (session is ColyseusPvpSession prev)
                {
                    prev.PlayerHandRedrawn -= OnPlayerHandRedrawn;
                    prev.PlayerBustedOut -= OnPlayerBustedOut;
                }
            }
            session = s;

            for (int i = 0; i < seats.Length; i++)
            {
                if (seats[i] == null) continue;
                // display 0 = 自席として Inject する。
                seats[i].Inject(registry, dealerOrigin, cueBus, self: i == 0);
            }

            // Each view's physical seat depends on the new session's MySeatIndex, so the event
            // context is pushed again after the swap.
            ApplyEventContextToSeats();

            session.PlayerCardDealt += OnPlayerCardDealt;
            if (session is ColyseusPvpSession pvp)
            {
                pvp.PlayerHandRedrawn += OnPlayerHandRedrawn;
                pvp.PlayerBustedOut    += OnPlayerBustedOut;
            }

            // BindEventBusSubscriptions disposes any earlier subscriptions first, so rebinding
            // replaces them instead of stacking handlers.
            BindEventBusSubscriptions();
        }

        /// <summary>
        /// Tells each display view which physical seat it stands for and which bus to use. A
        /// display slot with no matching physical seat gets -1. The mapping is recomputed from the
        /// current MySeatIndex on every call, which is why deal and redraw call this again before
        /// they animate.
        /// </summary>
        private void ApplyEventContextToSeats()
        {
            if (session == null) return;

            var bus = session.EventBus;
            for (int i = 0; i < seats.Length; i++)
            {
                if (seats[i] == null) continue;
                int realSeat = PhysicalSeatOfDisplay(i);
                seats[i].SetEventContext(realSeat, bus);
            }
        }

        // ============================================================
        // deal / reveal 演出
        // ============================================================

        /// <summary>手札を持つ全席に一斉に deal する。配り始めに対象席を fsm へ通知し、
        /// 各席の DealHand 完了ごとに席単位で完了を通知する。</summary>
        private void DealAllSeats()
        {
            ApplyEventContextToSeats();
            // The target list is built and sent to NotifyDealStart before any DealHand call, so
            // the fsm has the full set of seats before any per-seat completion is reported. A seat
            // is listed only under the same conditions (a view exists and the snapshot is
            // non-empty) that are used below when deciding whether to deal to it.
            var seatsToRelease = new List<int>(6);
            var myCards = SnapshotCards(session.Player);
            var myView = SeatViewOf(session.MySeatIndex);
            if (myCards.Count > 0 && myView != null)
                seatsToRelease.Add(session.MySeatIndex);

            foreach (var nv in session.OtherPlayers)
            {
                if (SeatViewOf(nv.SeatIndex) == null) continue;
                if (SnapshotCards(nv.Hand).Count == 0) continue;
                seatsToRelease.Add(nv.SeatIndex);
            }
            fsm?.NotifyDealStart(seatsToRelease.ToArray());

            if (myCards.Count > 0 && myView != null)
            {
                // DealHand 完了時に fsm へ seat 通知を飛ばす。
                int mySeat = session.MySeatIndex;
                // The seat is copied into a local so the callback reports the seat the cards were
                // dealt to, not whatever MySeatIndex reads when the animation ends.
                myView.DealHand(myCards, () => fsm?.NotifyDealSeatComplete(mySeat));
                while (session.MySeatIndex >= lastHandsSeat.Count) lastHandsSeat.Add(new List<Card>(HandSize));
                lastHandsSeat[session.MySeatIndex] = myCards;
            }

            foreach (var nv in session.OtherPlayers)
            {
                var view = SeatViewOf(nv.SeatIndex);
                if (view == null) continue;
                var srcCards = SnapshotCards(nv.Hand);
                if (srcCards.Count > 0)
                {
                    int seat = nv.SeatIndex;
                    // Each player gets its own captured seat local for the completion callback,
                    // which keeps separate seats from sharing one loop variable.
                    view.DealHand(srcCards, () => fsm?.NotifyDealSeatComplete(seat));
                    while (nv.SeatIndex >= lastHandsSeat.Count) lastHandsSeat.Add(new List<Card>(HandSize));
                    lastHandsSeat[nv.SeatIndex] = srcCards;
                }
            }
        }

        /// <summary>fold していない全席の手札を一斉に表向きにし、
        /// 各席の完了時に役を fsm へ通知する。</summary>
        private void RevealAllSeats()
        {
            // Rank and description are read before RevealAll starts, so each completion reports
            // the values that were current when that seat's reveal began. Seats that have folded
            // or have no view get no reveal and no completion.
            var myView = SeatViewOf(session.MySeatIndex);
            if (myView != null && !session.Folded)
            {
                int mySeat = session.MySeatIndex;
                var rank = session.HandRank;
                string desc = session.HandDescription;
                myView.RevealAll(() => fsm?.NotifyRevealComplete(mySeat, rank, desc));
            }

            foreach (var nv in session.OtherPlayers)
            {
                var view = SeatViewOf(nv.SeatIndex);
                if (view == null || nv.Folded) continue;
                int seat = nv.SeatIndex;
                var rank = nv.HandRank;
                string desc = nv.HandDescription;
                view.RevealAll(() => fsm?.NotifyRevealComplete(seat, rank, desc));
            }
        }

        /// <summary>脱落演出: 指定席の手札を `CleanupHand` で片付け、完了時に fsm へ通知。</summary>
        private void OnPlayerBustedOut(int seat)
        {
            var view = SeatViewOf(seat);
            // view が居ない seat は即座に完了通知して return する。
            if (view == null)
            {
                fsm?.NotifyBustOutComplete(seat);
                return;
            }

            // The bust-out completion is reported to the fsm only after CleanupHand finishes its
            // callback.
            view.CleanupHand(() => fsm?.NotifyBustOutComplete(seat));
        }

        /// <summary>指定された physical 席の手札記録を、交換されたインデックスだけ
        /// 新カードで更新し、HandView.DiscardAndReplaceBatch で入れ替え演出を行う。</summary>
        private void OnPlayerHandRedrawn(int physicalSeat, int[] changedIndices, Card[] newCards)
        {
            var view = SeatViewOf(physicalSeat);
            // A seat with no view, or an empty or null index list, is only logged. The record is
            // not updated and no animation runs.
            if (view == null || changedIndices == null || changedIndices.Length == 0)
            {
                Debug.Log($"[RoundDirector] OnPlayerHandRedrawn SKIP seat={physicalSeat} hv={(view != null)} changedCount={changedIndices?.Length ?? 0}");
                return;
            }

            ApplyEventContextToSeats();

            while (physicalSeat >= lastHandsSeat.Count) lastHandsSeat.Add(new List<Card>(HandSize));

            // previousHand is the list held in lastHandsSeat, so writes here update the record
            // directly. newCards[k] pairs with changedIndices[k]. Example: indices [1,3] with
            // cards [A,B] on an empty record pad the list to four entries (defaults at 0 and 2),
            // then set A at 1 and B at 3.
            var previousHand = lastHandsSeat[physicalSeat];
            for (int k = 0; k < changedIndices.Length; k++)
            {
                int p = changedIndices[k];
                while (previousHand.Count <= p) previousHand.Add(default);
                previousHand[p] = newCards[k];
            }

            Debug.Log($"[RoundDirector] DiscardAndReplaceBatch START seat={physicalSeat} indices=[{string.Join(",", changedIndices)}] n={changedIndices.Length}");
            // Fresh lists are passed to the view, and the completion callback only logs; no fsm
            // notification follows a redraw.
            view.DiscardAndReplaceBatch(
                new List<int>(changedIndices),
                new List<Card>(newCards),
                () => Debug.Log($"[RoundDirector] DiscardAndReplaceBatch END   seat={physicalSeat} indices=[{string.Join(",", changedIndices)}]"));
        }

        // ============================================================
        // session 状態から直接 view に流し込む (同期経路)
        // ============================================================

        /// <summary>配られたカードを記録し、PreDealDelay 中や一斉 deal 開始待ちでなければ、
        /// まだカードを出していない席に session の手札を即時反映する。</summary>
        private void OnPlayerCardDealt(Card card, int playerIndex, int handIdx)
        {
            // Cards for seats without a view are dropped completely and not recorded.
            var view = SeatViewOf(playerIndex);
            if (view == null) return;

            while (playerIndex >= lastHandsSeat.Count) lastHandsSeat.Add(new List<Card>(HandSize));
            var hand = lastHandsSeat[playerIndex];
            while (hand.Count <= handIdx) hand.Add(default);
            // A negative handIdx never grows the list and fails this check, so the card is not
            // stored. Example: handIdx 2 on an empty record pads to three entries and sets index
            // 2.
            if (handIdx >= 0 && handIdx < hand.Count) hand[handIdx] = card;

            // While the phase is Dealing the card is only recorded, so the bulk deal can animate
            // it later instead of placing it at once.
            if (session.CurrentPhase == RoundPhase.Dealing) return;
            // PreDealDelay 終了後、一斉 deal の開始前は触れない。
            if (preDealDelayEndReceivedThisRound && !dealAllSeatsKickedThisRound) return;

            // Only a view with no spawned cards is filled, and it gets the whole session hand, not
            // just the single card from this event.
            if (view.SpawnedCardCount == 0)
            {
                List<Card> snap = null;
                if (playerIndex == session.MySeatIndex)
                {
                    snap = SnapshotCards(session.Player);
                }
                else
                {
                    foreach (var nv in session.OtherPlayers)
                    {
                        if (nv.SeatIndex == playerIndex) { snap = SnapshotCards(nv.Hand); break; }
                    }
                }
                if (snap != null && snap.Count > 0)
                {
                    view.SetHandImmediately(snap);
                    while (playerIndex >= lastHandsSeat.Count) lastHandsSeat.Add(new List<Card>(HandSize));
                    lastHandsSeat[playerIndex] = new List<Card>(snap);
                }
            }
        }

        /// <summary>PreDealDelayEnd 受信後、いずれかの席に手札が届いていれば
        /// ラウンドにつき 1 回だけ一斉 deal を起動する。</summary>
        private void TryKickDealAllSeatsAfterCardsArrive()
        {
            // Called from the PreDealDelayEnd handler and from every Update, so cards that arrive
            // after the delay has ended still start the deal. The flag is set before DealAllSeats,
            // so the deal runs once even if seats end up with no view.
            if (dealAllSeatsKickedThisRound) return;
            if (!preDealDelayEndReceivedThisRound) return;
            if (session == null) return;

            // Any seat with cards is enough, including seats that have no view.
            bool hasCards = session.Player != null && session.Player.Cards.Count > 0;
            if (!hasCards)
            {
                foreach (var rp in session.OtherPlayers)
                {
                    if (rp.Hand != null && rp.Hand.Cards.Count > 0) { hasCards = true; break; }
                }
            }
            if (!hasCards) return;

            dealAllSeatsKickedThisRound = true;
            DealAllSeats();
        }

        /// <summary>毎フレーム、physical seat ごとの占有状態を見て
        /// 対応する HandView の active を切り替える。</summary>
        private void UpdateSeatActivation()
        {
            // Scans physical seats 0..5 and shows a view only while its seat is occupied. This is
            // what reveals the views hidden in Awake once a session is bound.
            if (session == null) return;

            for (int k = 0; k < TotalSeats; k++)
            {
                var view = SeatViewOf(k);
                if (view == null) continue;
                bool occupied = IsPhysicalSeatOccupied(k);
                var go = view.gameObject;
                if (go.activeSelf != occupied) go.SetActive(occupied);
            }
        }

        /// <summary>
        /// A seat counts as occupied when it is the local seat or any other player sits there;
        /// folding does not change this.
        /// </summary>
        private bool IsPhysicalSeatOccupied(int physical)
        {
            if (session == null) return false;
            if (session.MySeatIndex == physical) return true;
            var others = session.OtherPlayers;
            if (others == null) return false;
            for (int i = 0; i < others.Count; i++)
                if (others[i].SeatIndex == physical) return true;
            return false;
        }

        /// <summary>まだカードを出していない席に、session の手札を即時反映する。</summary>
        private void SyncAllSeatHands()
        {
            // PreDealDelay 中は触れない。
            if (session.CurrentPhase == RoundPhase.Dealing) return;
            // PreDealDelay 終了後、一斉 deal の開始前も触れない。
            if (preDealDelayEndReceivedThisRound && !dealAllSeatsKickedThisRound) return;
            // The local seat uses session.Player and the others use their own Hand.
            // TrySyncSeatHand skips empty snapshots and views that already show cards.
            if (SeatViewOf(session.MySeatIndex) != null)
                TrySyncSeatHand(session.MySeatIndex, SnapshotCards(session.Player));
            foreach (var nv in session.OtherPlayers)
            {
                if (SeatViewOf(nv.SeatIndex) == null) continue;
                TrySyncSeatHand(nv.SeatIndex, SnapshotCards(nv.Hand));
            }
        }

        /// <summary>
        /// Places a hand instantly, with no deal animation, and records a copy of it. It does
        /// nothing when the hand is null or empty, when the seat has no view, or when the view
        /// already has spawned cards.
        /// </summary>
        private void TrySyncSeatHand(int physicalSeat, List<Card> handFromSession)
        {
            if (handFromSession == null || handFromSession.Count == 0) return;
            var view = SeatViewOf(physicalSeat);
            if (view == null) return;
            if (view.SpawnedCardCount > 0) return;

            view.SetHandImmediately(handFromSession);
            while (physicalSeat >= lastHandsSeat.Count) lastHandsSeat.Add(new List<Card>(HandSize));
            lastHandsSeat[physicalSeat] = new List<Card>(handFromSession);
        }

        /// <summary>display 座標で PokerHandView を取り出す。display 0 = 自席。</summary>
        public PokerHandView GetSeatView(int displaySeat)
        {
            // Out-of-range display indices give null instead of throwing.
            if (seats == null || displaySeat < 0 || displaySeat >= seats.Length) return null;
            return seats[displaySeat];
        }

        public PokerHandView SelfHandView => GetSeatView(0);

        /// <summary>物理 seat 番号 (0..5, サーバー真値) で取り出す PokerHandView。
        /// 配列は display 座標で並んでいるため、直接 index に渡すと席番と合わない。
        /// <c>TableLayout.DisplaySeatOf(physicalSeat, mySeat)</c> を経由する。</summary>
        public PokerHandView GetSeatViewByPhysical(int physicalSeat)
        {
            return SeatViewOf(physicalSeat);
        }

        /// <summary>display 位置 → 物理 seat 番号の逆引き。見つからなければ -1。</summary>
        private int PhysicalSeatOfDisplay(int displayIdx)
        {
            // Display 0 is the local seat, and reads as 0 before Bind. Other slots are found by
            // mapping each physical seat 0..5 forward and comparing view references; the first
            // match wins.
            if (displayIdx == 0) return session == null ? 0 : session.MySeatIndex;
            // 他席は SeatViewOf の逆引き
            for (int k = 0; k < TotalSeats; k++)
            {
                var v = SeatViewOf(k);
                if (v != null && v == seats[displayIdx]) return k;
            }
            return -1;
        }

        private PokerHandView SeatViewOf(int physicalSeat)
        {
            if (session == null || physicalSeat < 0) return null;
            // A physical seat that maps outside the array yields null, which every caller treats
            // as the seat having no view.
            int displaySlot = TableLayout.DisplaySeatOf(physicalSeat, session.MySeatIndex);
            if (displaySlot < 0 || displaySlot >= seats.Length) return null;
            return seats[displaySlot];
        }

        private void BindEventBusSubscriptions()
        {
            if (session == null) return;
            var bus = session.EventBus;
            if (bus == null) return;
            DisposeEventBusSubscriptions();

            // A new round clears all four gates and sweeps every view's hand aside.
            subRoundBeginForReset = bus.Subscribe<RoundBegin>(_ =>
            {
                dealAllSeatsKickedThisRound = false;
                preDealDelayEndReceivedThisRound = false;
                revealAllSeatsKickedThisRound = false;
                drawSelectBeginPublishedThisRound = false;
                // ラウンドごとのハンド演出のリセット。
                for (int i = 0; i < seats.Length; i++)
                {
                    seats[i]?.SweepHandAside();
                }
            });

            // PreDealDelay 終了で deal kick を許可
            subPreDealDelayEnd = bus.Subscribe<PreDealDelayEnd>(_ =>
            {
                preDealDelayEndReceivedThisRound = true;
                TryKickDealAllSeatsAfterCardsArrive();
            });

            // DuelBadgeEnd で全席 reveal (ラウンドにつき 1 回)
            subDuelBadgeEnd = bus.Subscribe<DuelBadgeEnd>(_ =>
            {
                if (revealAllSeatsKickedThisRound) return;
                revealAllSeatsKickedThisRound = true;
                RevealAllSeats();
            });

            // DrawButtonRevealEnd で自席の DrawSelectBegin を publish (ラウンドにつき 1 回)
            subDrawButtonRevealEnd = bus.Subscribe<DrawButtonRevealEnd>(_ =>
            {
                if (drawSelectBeginPublishedThisRound) return;
                drawSelectBeginPublishedThisRound = true;
                // Publishes on the same bus it listens to, tagged with the local seat index.
                bus.Publish(new DrawSelectBegin(session.MySeatIndex));
            });
        }

        private void DisposeEventBusSubscriptions()
        {
            subRoundBeginForReset?.Dispose();
            subRoundBeginForReset = null;

            subPreDealDelayEnd?.Dispose();
            subPreDealDelayEnd = null;

            subDuelBadgeEnd?.Dispose();
            subDuelBadgeEnd = null;

            subDrawButtonRevealEnd?.Dispose();
            subDrawButtonRevealEnd = null;
        }

        // ============================================================
        // Unity lifecycle
        // ============================================================

        private void Awake()
        {
            // A missing or wrongly sized array is replaced with one of exactly TotalSeats slots;
            // extra entries are dropped and missing ones stay null.
            if (seats == null || seats.Length != TotalSeats)
            {
                var arr = new PokerHandView[TotalSeats];
                if (seats != null)
                {
                    for (int i = 0; i < Mathf.Min(seats.Length, TotalSeats); i++) arr[i] = seats[i];
                }
                seats = arr;
            }
            // display 0 = 自席として Inject する。
            for (int i = 0; i < seats.Length; i++)
            {
                if (seats[i] == null) continue;
                bool isClientSeat = (i == 0);
                seats[i].Inject(registry, dealerOrigin, cueBus, isClientSeat);
            }
            // session が Bind されるまで全席を非表示にしておく。
            for (int i = 0; i < seats.Length; i++)
            {
                if (seats[i] == null) continue;
                if (seats[i].gameObject.activeSelf)
                    seats[i].gameObject.SetActive(false);
            }
            // Pre-fills one empty record per physical seat so that indices 0..5 exist before any
            // event arrives.
            for (int i = 0; i < TotalSeats; i++) lastHandsSeat.Add(new List<Card>(HandSize));
        }

        /// <summary>
        /// Nothing happens per frame until Bind sets a session. Activation, syncing empty views and
        /// the bulk-deal check then run every frame.
        /// </summary>
        private void Update()
        {
            if (session == null) return;
            UpdateSeatActivation();
            SyncAllSeatHands();
            TryKickDealAllSeatsAfterCardsArrive();
        }

        /// <summary>
        /// Detaches the same handlers Bind attached, including the redraw and bust-out handlers
        /// when the session is a ColyseusPvpSession, and releases the bus subscriptions.
        /// </summary>
        private void OnDestroy()
        {
            if (session != null)
            {
                session.PlayerCardDealt -= OnPlayerCardDealt;
                if (session is ColyseusPvpSession pvp)
                {
                    pvp.PlayerHandRedrawn -= OnPlayerHandRedrawn;
                    pvp.PlayerBustedOut -= OnPlayerBustedOut;
                }
            }
            DisposeEventBusSubscriptions();
        }

        /// <summary>
        /// A null hand gives an empty list, which callers treat as having no cards. Otherwise the
        /// cards are copied into a new list, so later changes to the session's list do not change
        /// the snapshot.
        /// </summary>
        private static List<Card> SnapshotCards(Hand hand)
        {
            var list = new List<Card>(hand?.Cards.Count ?? 0);
            if (hand == null) return list;
            foreach (var c in hand.Cards) list.Add(c);
            return list;
        }
    }
}
