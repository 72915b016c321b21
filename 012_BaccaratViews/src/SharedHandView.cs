/*
 * Shows the session's Player and Banker hands as animated card images and keeps a running total
 * for each side, polling the session every frame. Update clears leftover cards when a new round
 * starts, queues newly appeared cards in deal order, starts at most one card render at a time and
 * refreshes both total labels. Each render slides the new card in and moves earlier cards so the
 * row stays centred. A face-up card counts toward its total after a settle pause. The Banker's
 * second card and the round's final card land face down and count only after a flip; the final
 * card's flip waits for DuelBadgeEnd, with a timer as fallback. Each stage is published on the
 * game's event bus, together with busy and drained signals for the whole deal queue.
 */
using System;
using System.Collections.Generic;
using Baccarat.Adapters;
using Baccarat.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Baccarat.Views
{
    /// <summary>
    /// 共通 hand 表示 (Player hand + Banker hand)。
    /// カード iteration は 0..N-1 でアニメ (前カードがスライドして次カード + landed カードが再配置)。
    /// </summary>
    public sealed class SharedHandView : MonoBehaviour
    {
        /// <summary>
        /// Source of Session and EventBus. If left unassigned, Awake looks it up in the scene.
        /// </summary>
        [SerializeField] private BaccaratGame game;
        /// <summary>
        /// Supplies the card texture, the front and back UV rects and the aspect ratio. Without it,
        /// cards have no texture and flips settle at once without animating.
        /// </summary>
        [SerializeField] private CardTextureLibrary library;

        /// <summary>
        /// Parents for each side's cards. If a root is null, StartRender creates no object for that
        /// side and its landed count never rises, so that total label stays empty.
        /// </summary>
        [SerializeField] private RectTransform playerRoot;
        [SerializeField] private RectTransform bankerRoot;

        /// <summary>
        /// Card width is cardHeight times the aspect, e.g. 104 × 0.65 = 67.6 px when no library is
        /// available.
        /// </summary>
        [Tooltip("カード表示の高さ (px)。幅は library.CardAspect から自動算出。")]
        [SerializeField] private float cardHeight = 104f;
        /// <summary>
        /// Card i of n sits at x = i·spacing − (n−1)·spacing/2; with three cards at 78 that is −78,
        /// 0 and 78.
        /// </summary>
        [Tooltip("カード間隔 (px)。")]
        [SerializeField] private float cardSpacing = 78f;

        [Header("Current Total (現在点)")]
        [SerializeField] private TMP_Text playerTotalLabel;
        [SerializeField] private TMP_Text bankerTotalLabel;

        [Header("Deal Animation (スライドイン)")]
        [SerializeField] private float slideFromY = 300f;
        [SerializeField] private float slideDuration = 0.4f;
        [SerializeField] private float repositionDuration = 0.55f;

        /// <summary>
        /// dramaWaitSeconds below still sets the wait before flipping a face-down card that is not
        /// the round's final card, such as the Banker's second card while more cards are already
        /// known.
        /// </summary>
        [Header("Flip Drama (last card のみ face-down → wait → flip)")]
        [Tooltip("[deprecated] event 駆動 chain (FinalCardLanded → DramaWaitEnd → DuelBadgeEnd → flip) に置換済。\n" +
                 "本フィールドは scene 互換のため残置 (旧バインディング維持)。実 timing は DramaWait + DuelBadge presenter が持つ。")]
        [SerializeField] private float dramaWaitSeconds = 5f;
        /// <summary>
        /// The fallback timer starts when the final card lands. It flips the card only if
        /// DuelBadgeEnd has not already taken it.
        /// </summary>
        [Tooltip("event 駆動 flip chain (DramaWait 5s + DuelBadge 2s) の fallback 上限秒数。\n" +
                 "presenter 不在 / 演出失敗時に CardFlipBegin から本値経過で強制 flip 起動 (詰まり防止)。\n" +
                 "通常は DuelBadgeEnd が先に到達するので本値は発火しない。drama 5s + duel 2s + ack 余裕で 10s 程度。")]
        [SerializeField] private float flipFallbackSeconds = 10f;
        /// <summary>
        /// Split into two halves, each at least 0.05 s; 0.7 gives 0.35 to shrink and 0.35 to grow
        /// back.
        /// </summary>
        [Tooltip("flip animation 自体の合計時間 (scale X 1→0→1)。")]
        [SerializeField] private float flipDuration = 0.7f;

        /// <summary>
        /// Pause between a face-up card landing and the queue moving on to the next card.
        /// </summary>
        [Header("Settle Pause (face-up 着地後の 1s 待機)")]
        [Tooltip("通常 card (face-up) が着地して数字が増えた後、次 card を起動する前に置く pause 秒数。")]
        [SerializeField] private float settlePauseSeconds = 1f;

        /// <summary>
        /// Appended to a total only when the server reports a natural and every card of that hand
        /// has landed.
        /// </summary>
        [SerializeField] private string naturalSuffix = "  ★";

        /// <summary>
        /// Cards are added in render order and each side's cards render in ascending index order,
        /// so pool[i] is the card with Index i. StartFlipAnimation and GetCardGameObject rely on
        /// this.
        /// </summary>
        private readonly List<GameObject> playerCards = new();
        private readonly List<GameObject> bankerCards = new();

        /// <summary>
        /// The number of leading cards per side that are visible face up. Only these are summed in
        /// the total labels.
        /// </summary>
        private int playerLandedCount;
        private int bankerLandedCount;

        // Queue FIFO で render を直列化。in-flight 中に次のカードが enqueue されても、
        // 前のカードが完全に落着してから dequeue する。
        private readonly Queue<PendingCard> renderQueue = new();
        /// <summary>
        /// Set by StartRender; cleared only by OnCardSettled or ResetForNewRound. While it is true,
        /// the queue does not advance.
        /// </summary>
        private bool renderInFlight;
        private PendingCard inFlightCard;

        // (FinalCardLanded 駆動 flip): 反転待ちの最終カード情報。DuelBadgeEnd で StartFlipAnimation する。
        private PendingCard? pendingFlipCard;
        /// <summary>
        /// Disposed in OnDestroy.
        /// </summary>
        private IDisposable duelBadgeEndSub;

        /// <summary>
        /// How many cards of each server hand are already queued. These are compared with the hand
        /// counts to find new cards and to judge which card is final.
        /// </summary>
        private int enqueuedPlayerCount;
        private int enqueuedBankerCount;

        // Phase tracking (AwaitingResult への遷移 / 手札空で前ラウンドのカードを消す)
        private bool lastNotifiedBusy;
        /// <summary>
        /// The first phase seen is only recorded, so the scene's starting phase never triggers a
        /// reset.
        /// </summary>
        private RoundPhase lastSeenPhase;
        private bool phaseInitialized;

        private void Awake()
        {
            // Fallback lookups for references not wired in the scene.
            if (game == null) game = FindAnyObjectByType<BaccaratGame>();
            if (library == null) library = FindAnyObjectByType<CardTextureLibrary>();
        }

        private void Start()
        {
            // With no bus there is no DuelBadgeEnd, so final-card flips then rely only on the
            // fallback timer.
            var bus = game != null ? game.EventBus : null;
            if (bus != null)
            {
                duelBadgeEndSub = bus.Subscribe<DuelBadgeEnd>(_ => OnDuelBadgeEnd());
            }
        }

        private void OnDestroy()
        {
            // Prevents the bus from calling back into a destroyed view.
            duelBadgeEndSub?.Dispose();
            duelBadgeEndSub = null;
        }

        private void OnDuelBadgeEnd()
        {
            // (DuelBadgeEnd → flip): drama 5s wait + 対決バッジ end を経て flip 起動。
            // いずれも presenter が不在 (Setup 未配置等) の場合は flipFallback timer が直接起動する。
            if (!pendingFlipCard.HasValue) return;
            // The pending card is cleared before flipping, so the fallback timer later finds
            // nothing and the card cannot flip twice.
            var pc = pendingFlipCard.Value;
            pendingFlipCard = null;
            StartFlipAnimation(pc);
        }

        private void Update()
        {
            // Without a session nothing advances and the labels keep their last text.
            var s = game != null ? game.Session : null;
            if (s == null) return;

            // 0) Phase 変化検出 → 前ラウンドのカードを掃除
            DetectPhaseChange(s);

            // 1) 新カードを queue に追加 (server 状態を反映)
            EnqueueNewCards(s);

            // 2) queue から 1 つ dequeue して render を起動 (現状 in-flight 中なら待機)
            ProcessQueue(s);

            // 3) 合計表示
            UpdateTotal(playerTotalLabel, s.PlayerHand, playerLandedCount, s.PlayerNatural);
            // Totals are computed last, after any card that settled or started this frame.
            UpdateTotal(bankerTotalLabel, s.BankerHand, bankerLandedCount, s.BankerNatural);
        }

        private void DetectPhaseChange(IGameSession s)
        {
            var phase = s.CurrentPhase;
            // The first observed phase is stored without resetting anything.
            if (!phaseInitialized)
            {
                lastSeenPhase = phase;
                phaseInitialized = true;
                return;
            }

            if (phase != lastSeenPhase)
            {
                var previous = lastSeenPhase;
                lastSeenPhase = phase;
                // A reset happens only on entering Betting from another phase, not while staying
                // in Betting.
                if (phase == RoundPhase.Betting && previous != RoundPhase.Betting)
                {
                    ResetForNewRound();
                }
            }

            // 両手札が空なのにカードが残っていれば掃除
            if ((s.PlayerHand?.Count ?? 0) == 0 && (s.BankerHand?.Count ?? 0) == 0)
            {
                if (playerCards.Count > 0 || bankerCards.Count > 0)
                {
                    ResetForNewRound();
                }
            }
        }

        private void ResetForNewRound()
        {
            // すべてのキュー / 内部状態を初期化、対象カード GameObject を Destroy
            renderQueue.Clear();
            // Dropping the in-flight flag lets the next round start rendering on the next frame.
            renderInFlight = false;
            enqueuedPlayerCount = 0;
            enqueuedBankerCount = 0;
            playerLandedCount = 0;
            bankerLandedCount = 0;

            for (int i = 0; i < playerCards.Count; ++i)
                if (playerCards[i] != null) UnityEngine.Object.Destroy(playerCards[i]);
            playerCards.Clear();
            for (int i = 0; i < bankerCards.Count; ++i)
                if (bankerCards[i] != null) UnityEngine.Object.Destroy(bankerCards[i]);
            bankerCards.Clear();

            // (前 round の持ち越し flag リーク防止): busy 通知済みなら drain を通知して reset
            NotifyBusyIfNeeded(false);
        }

        /// <summary>server の final 手札を見て、未 enqueue の新カードを queue に積む。
        /// Player と Banker を交互にし、UI 順は P1, B1, P2, B2, [P3, B3] を維持。</summary>
        private void EnqueueNewCards(IGameSession s)
        {
            // Loops until nothing more can be queued this frame. Several cards that arrive
            // together are queued in one call.
            while (true)
            {
                // Phase A: 各側初手 2 枚を順番に enqueue (P1 → B1 → P2 → B2)
                if (enqueuedPlayerCount < 2 || enqueuedBankerCount < 2)
                {
                    // Equal counts mean Player is next and Player one ahead means Banker is next.
                    // Trace: 0/0→P1, 1/0→B1, 1/1→P2, 2/1→B2. If the server has P1 and P2 but not
                    // B1, only P1 is queued and the loop waits, so P2 never jumps ahead of B1.
                    if (enqueuedPlayerCount == enqueuedBankerCount)
                    {
                        if (s.PlayerHand.Count <= enqueuedPlayerCount) return;
                        renderQueue.Enqueue(new PendingCard
                        {
                            Card = s.PlayerHand[enqueuedPlayerCount],
                            Index = enqueuedPlayerCount,
                            IsBanker = false
                        });
                        enqueuedPlayerCount++;
                    }
                    else if (enqueuedPlayerCount > enqueuedBankerCount)
                    {
                        if (s.BankerHand.Count <= enqueuedBankerCount) return;
                        renderQueue.Enqueue(new PendingCard
                        {
                            Card = s.BankerHand[enqueuedBankerCount],
                            Index = enqueuedBankerCount,
                            IsBanker = true
                        });
                        enqueuedBankerCount++;
                    }
                    else return;
                    continue;
                }

                // Phase B: 両者 2 枚完了後、P3 を試行
                if (enqueuedPlayerCount == 2 && s.PlayerHand.Count > 2)
                {
                    renderQueue.Enqueue(new PendingCard
                    {
                        Card = s.PlayerHand[2],
                        Index = 2,
                        IsBanker = false
                    });
                    enqueuedPlayerCount = 3;
                    continue;
                }

                // Phase C: B3 を試行
                if (enqueuedBankerCount == 2 && s.BankerHand.Count > 2)
                {
                    renderQueue.Enqueue(new PendingCard
                    {
                        Card = s.BankerHand[2],
                        Index = 2,
                        IsBanker = true
                    });
                    enqueuedBankerCount = 3;
                    continue;
                }

                // Neither side has an unqueued card.
                break;
            }
        }

        /// <summary>in-flight でなければ queue から 1 枚 dequeue して render 開始。
        /// queue も server 手札の未処理分も無ければ idle 通知する。</summary>
        private void ProcessQueue(IGameSession s)
        {
            // Reasserting busy is harmless because NotifyBusyIfNeeded only acts on a change.
            if (renderInFlight)
            {
                // in-flight 中も busy state を維持
                NotifyBusyIfNeeded(true);
                return;
            }

            if (renderQueue.Count > 0)
            {
                // 次カード開始直前に busy 通知
                NotifyBusyIfNeeded(true);
                var pc = renderQueue.Dequeue();
                StartRender(pc, s);
                return;
            }

            // queue が空 かつ server 手札に到達したら idle 通知
            bool hasPendingServerCards = s.PlayerHand.Count > enqueuedPlayerCount
                                      || s.BankerHand.Count > enqueuedBankerCount;
            if (s.CurrentPhase != RoundPhase.Betting && !hasPendingServerCards)
            {
                NotifyBusyIfNeeded(false);
            }
        }

        /// <summary>DealQueueDrained / DealQueueBusy の発行を busy 状態変化時に絞る (rising/falling edge のみ)。</summary>
        private void NotifyBusyIfNeeded(bool busy)
        {
            // Publishes only on rising or falling edges, so repeated calls each frame send
            // nothing.
            if (busy == lastNotifiedBusy) return;
            lastNotifiedBusy = busy;
            var bus = game?.EventBus;
            if (bus == null) return;
            if (busy)
            {
                bus.Publish(new DealQueueBusy());
            }
            else
            {
                bus.Publish(new DealQueueDrained());
            }
        }

        private void StartRender(PendingCard pc, IGameSession s)
        {
            // Set first, so a card skipped below still passes through OnCardSettled to release the
            // queue.
            renderInFlight = true;
            inFlightCard = pc;

            var parent = pc.IsBanker ? bankerRoot : playerRoot;
            var pool = pc.IsBanker ? bankerCards : playerCards;
            if (parent == null) { OnCardSettled(pc, isFaceDown: false); return; }

            // Whether a card is final is judged when it starts rendering. For example, B2 with
            // both hands at two cards and an empty queue is final. If P3 is already known, B2 is
            // face down but not final and flips after dramaWaitSeconds.
            bool isBankerSecondCard = pc.IsBanker && pc.Index == 1;
            bool isFinalCard = IsFinalCardOfRound(pc, s);
            bool faceDown = isBankerSecondCard || isFinalCard;
            var go = CreateCard(parent, pc.Card, faceDown: faceDown);
            pool.Add(go);

            // n includes the new card. With two cards at spacing 78, the first moves to −39 and
            // the new one lands at +39.
            int n = pool.Count;
            float totalWidth = (n - 1) * cardSpacing;

            for (int i = 0; i < n - 1; ++i)
            {
                var existGo = pool[i];
                if (existGo == null) continue;
                var existRt = existGo.GetComponent<RectTransform>();
                Vector2 fromPos = new Vector2(i * cardSpacing - totalWidth * 0.5f, 0f);
                // Kills any earlier move on this card so two tweens don't fight over its position.
                existRt.DOKill();
                DOTween.To(() => existRt.anchoredPosition, v => existRt.anchoredPosition = v,
                        fromPos, repositionDuration)
                    .SetEase(Ease.InOutCubic)
                    .SetTarget(existRt)
                    .SetLink(existGo);
            }

            var rt = go.GetComponent<RectTransform>();
            Vector2 toPos = new Vector2(pc.Index * cardSpacing - totalWidth * 0.5f, 0f);
            // Starts directly above its slot, offset by slideFromY.
            rt.anchoredPosition = toPos + new Vector2(0f, slideFromY);

            var bus = game?.EventBus;
            bus?.Publish(new DealCardBegin(pc.IsBanker, pc.Index, pc.Card));

            DOTween.To(() => rt.anchoredPosition, v => rt.anchoredPosition = v,
                    toPos, slideDuration)
                .SetEase(Ease.OutCubic)
                .SetTarget(rt)
                .SetLink(go)
                .OnComplete(() =>
                {
                    bus?.Publish(new DealCardEnd(pc.IsBanker, pc.Index));
                    // A face-up card raises the landed count as soon as it lands. The queue is
                    // released only after the settle pause.
                    if (!faceDown)
                    {
                        // 通常 card (face-up): landed を bump → CardSettleBegin/End を 1s pause で進める
                        BumpLanded(pc);
                        bus?.Publish(new CardSettleBegin(pc.IsBanker, pc.Index));
                        DOVirtual.DelayedCall(settlePauseSeconds, () =>
                        {
                            bus?.Publish(new CardSettleEnd(pc.IsBanker, pc.Index));
                            OnCardSettled(pc, isFaceDown: false);
                        }).SetLink(gameObject);
                    }
                    else
                    {
                        // A face-down card does not raise the total until its flip completes.
                        bus?.Publish(new CardFlipBegin(pc.IsBanker, pc.Index));
                        if (isFinalCard)
                        {
                            // (FinalCardLanded 駆動 flip): publish して presenter 経由で
                            // DramaWait → DuelBadge 終端 → StartFlipAnimation の順に進める。presenter が不在の
                            // 場合に詰まらないよう flipFallbackSeconds の保険 timer を仕込む。
                            bus?.Publish(new FinalCardLanded(pc.IsBanker, pc.Index, pc.Card));
                            // Kept until DuelBadgeEnd or the fallback timer consumes it.
                            pendingFlipCard = pc;
                            DOVirtual.DelayedCall(flipFallbackSeconds, () =>
                            {
                                if (!pendingFlipCard.HasValue) return; // already consumed by DuelBadgeEnd subscriber
                                var pendingPc = pendingFlipCard.Value;
                                // Ensures a timer left from an earlier card cannot flip a
                                // different card that is now pending.
                                if (pendingPc.IsBanker != pc.IsBanker || pendingPc.Index != pc.Index) return;
                                pendingFlipCard = null;
                                StartFlipAnimation(pendingPc);
                            }).SetLink(gameObject);
                        }
                        else
                        {
                            // Flips after a fixed delay and does not wait for the event chain.
                            DOVirtual.DelayedCall(dramaWaitSeconds, () => StartFlipAnimation(pc)).SetLink(gameObject);
                        }
                    }
                });
        }

        /// <summary>queue が空、server 手札に未 enqueue のカードが無く、AwaitingResult でない時に true。</summary>
        private bool IsLastCard(IGameSession s)
        {
            if (s == null) return false;
            bool noQueue = renderQueue.Count == 0;
            bool noMorePlayer = s.PlayerHand.Count <= enqueuedPlayerCount;
            bool noMoreBanker = s.BankerHand.Count <= enqueuedBankerCount;
            bool phaseSettled = s.CurrentPhase == RoundPhase.Betting;
            return noQueue && noMorePlayer && noMoreBanker && !phaseSettled;
        }

        /// <summary>渡された PendingCard がラウンド最後のカードなら true:
        ///   - queue / server 手札に追加カード無し
        ///   - Banker 3 枚なら B3、Player 3 枚なら P3、それ以外は B2
        /// UI 順 P1, B1, P2, B2, [P3, B3] を想定。</summary>
        private bool IsFinalCardOfRound(PendingCard pc, IGameSession s)
        {
            // Never final during Betting, nor while more cards sit in the queue or in the server
            // hands.
            if (s == null) return false;
            // AwaitingResult 中は最終カード扱いしない
            if (s.CurrentPhase == RoundPhase.Betting) return false;
            // queue に次 card がある → 反転しない
            if (renderQueue.Count > 0) return false;
            // server が enqueue 済みより多く手札を持っている = この card の次に追加カードがある → 反転しない
            if (s.PlayerHand.Count > enqueuedPlayerCount) return false;
            if (s.BankerHand.Count > enqueuedBankerCount) return false;
            // bankerHand.Count == 3 (= 3 枚目を持っている) で且つ pc がそのカード = 最終カード
            bool bankerHas3 = s.BankerHand.Count == 3;
            bool playerHas3 = s.PlayerHand.Count == 3;
            // Trace: Banker has 3 → B3 is final; Player has 3 and Banker has 2 → P3; both have 2 →
            // B2 (Banker index 1).
            if (bankerHas3)
            {
                return pc.IsBanker && pc.Index == 2;
            }
            if (playerHas3)
            {
                return !pc.IsBanker && pc.Index == 2;
            }
            // 2 枚終了 = idx 1 が最後。
            return pc.IsBanker && pc.Index == 1;
        }

        private void StartFlipAnimation(PendingCard pc)
        {
            var pool = pc.IsBanker ? bankerCards : playerCards;
            // If the card object or library is missing, the queue is released without flipping and
            // the landed count is left unchanged.
            if (pc.Index < 0 || pc.Index >= pool.Count) { OnCardSettled(pc, isFaceDown: true); return; }
            var go = pool[pc.Index];
            if (go == null || library == null) { OnCardSettled(pc, isFaceDown: true); return; }

            var raw = go.GetComponent<RawImage>();
            var rt = go.GetComponent<RectTransform>();
            if (raw == null || rt == null) { OnCardSettled(pc, isFaceDown: true); return; }

            var bus = game?.EventBus;
            bus?.Publish(new CardRevealBegin(pc.IsBanker, pc.Index));

            // For example, 0.7 gives a 0.35 s shrink and a 0.35 s grow.
            float half = Mathf.Max(0.05f, flipDuration * 0.5f);
            // Linked to the card, so destroying it in ResetForNewRound stops the sequence.
            var seq = DOTween.Sequence().SetTarget(rt).SetLink(go);
            seq.Append(rt.DOScaleX(0f, half).SetEase(Ease.InCubic));
            // The texture switches to the front at the midpoint, while the card's width is zero.
            seq.AppendCallback(() => raw.uvRect = library.FrontUv);
            seq.Append(rt.DOScaleX(1f, half).SetEase(Ease.OutCubic));
            seq.OnComplete(() =>
            {
                // flip 完了で landed を反映
                BumpLanded(pc);
                bus?.Publish(new CardRevealEnd(pc.IsBanker, pc.Index));
                bus?.Publish(new CardFlipEnd(pc.IsBanker, pc.Index));
                OnCardSettled(pc, isFaceDown: true);
            });
        }

        private void BumpLanded(PendingCard pc)
        {
            if (pc.IsBanker)
            {
                // Keeps the maximum, so the count never decreases; B2 (Index 1) flipping sets
                // bankerLandedCount to 2.
                if (pc.Index + 1 > bankerLandedCount) bankerLandedCount = pc.Index + 1;
            }
            else
            {
                if (pc.Index + 1 > playerLandedCount) playerLandedCount = pc.Index + 1;
            }
        }

        private void OnCardSettled(PendingCard pc, bool isFaceDown)
        {
            // Releases the queue; the next card starts on the next Update through ProcessQueue.
            renderInFlight = false;
            // 次カードは Update の ProcessQueue で取り出される (NotifyBusyIfNeeded 経由で busy 継続)。
        }

        // ---- 合計 ----

        private void UpdateTotal(TMP_Text label, IReadOnlyList<Card> hand, int landedCount, bool serverNatural)
        {
            if (label == null) return;
            // A hand with no landed cards shows an empty label, not 0.
            if (landedCount <= 0) { label.text = string.Empty; return; }
            // Passes landedCount so only the cards visible face up are summed.
            int sum = HandValue.Sum(hand, landedCount);
            // Natural 判定は server 状態を真実値にしつつ、
            // 表示は landed 全件反映後にする (landedCount で gate)
            bool natural = serverNatural && hand != null && landedCount >= hand.Count;
            label.text = natural ? $"{sum}{naturalSuffix}" : $"{sum}";
        }

        // ---- 生成 ----

        private GameObject CreateCard(RectTransform parent, Card c, bool faceDown)
        {
            // Without a library there is no texture and the aspect falls back to 0.65.
            var tex = library != null ? library.Get(c.Suit, c.Rank) : null;
            float aspect = library != null ? library.CardAspect : 0.65f;

            var go = new GameObject("Card", typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage));
            var rt = go.GetComponent<RectTransform>();
            // false keeps local values, so the size and position below are relative to the side's
            // root.
            rt.SetParent(parent, false);
            rt.sizeDelta = new Vector2(cardHeight * aspect, cardHeight);

            var raw = go.GetComponent<RawImage>();
            raw.color = Color.white;
            if (tex != null)
            {
                raw.texture = tex;
                // Front and back come from UV regions of the same texture; a flip later swaps to
                // FrontUv.
                raw.uvRect = faceDown ? library.BackUv : library.FrontUv;
            }
            return go;
        }
        // ---- 公共 API (PlayCardsExit / GetCardGameObject) ----

        /// <summary>UI flavor の Outro 用: Player + Banker の全 GameObject を横へ offsetX 分だけ
        /// Slide out させる。onComplete は全 tween 完了時 (カード不在なら即時)。</summary>
        public void PlayCardsExit(float duration, float offsetX, Action onComplete = null)
        {
            // Counts started tweens; the one that brings the count back to zero invokes
            // onComplete.
            int pending = 0;
            void OnOneDone() { if (--pending == 0) onComplete?.Invoke(); }
            void SlideOut(List<GameObject> pool)
            {
                for (int i = 0; i < pool.Count; ++i)
                {
                    var go = pool[i];
                    if (go == null) continue;
                    var rt = go.GetComponent<RectTransform>();
                    if (rt == null) continue;
                    pending++;
                    // Kills slide and reposition tweens so the exit starts from wherever the card
                    // is now.
                    rt.DOKill();
                    // The offset is relative to the card's current position.
                    Vector2 toPos = rt.anchoredPosition + new Vector2(offsetX, 0f);
                    DOTween.To(() => rt.anchoredPosition, v => rt.anchoredPosition = v, toPos, duration)
                        .SetEase(Ease.InCubic)
                        .SetTarget(rt)
                        .SetLink(go)
                        .OnComplete(OnOneDone);
                }
            }
            SlideOut(playerCards);
            SlideOut(bankerCards);
            // fallback: pending == 0 のとき (cards 不在) でも onComplete が呼ばれるよう即時発火
            if (pending == 0) onComplete?.Invoke();
        }

        /// <summary>指定側 + INDEX の card GameObject を返す。Pulse tween 等の reference 用。</summary>
        public GameObject GetCardGameObject(bool isBanker, int cardIdx)
        {
            var pool = isBanker ? bankerCards : playerCards;
            // Returns null for an out-of-range index.
            if (cardIdx < 0 || cardIdx >= pool.Count) return null;
            return pool[cardIdx];
        }

        /// <summary>(deferred flip API): onComplete を即時 invoke する。</summary>
        public void FlipCardToFront(bool isBanker, int cardIdx, float duration = 0.5f, Action onComplete = null)
        {
            // event 駆動 flip では未使用 (StartFlipAnimation 直接呼び)。
            // back compat のためメソッドは残置し、onComplete のみ invoke する実装とする。
            onComplete?.Invoke();
        }

        private struct PendingCard
        {
            /// <summary>
            /// Index is the card's position within its own side's hand, from 0 to 2.
            /// </summary>
            public Card Card;
            public int Index;
            public bool IsBanker;
        }
    }
}
