/*
 * Lays out and animates one seat's poker hand with DOTween. It spawns a card wrapper per hand
 * index under an anchor, deals cards in from a deck point, discards and replaces them, flips
 * opponents' cards at showdown, and sweeps or gathers the hand away. The public animation methods
 * share one `currentSeq`, and each of them except SetHandImmediately kills the previous sequence
 * before building its own. The `spawned` list, indexed by hand position, is the record that
 * clearing, counting, lookup and click selection read. On the self seat, clicks toggle bits in a
 * byte mask, and deal, discard and selection steps are published on an optional event bus tagged
 * with the seat set by SetEventContext.
 */
using System.Collections.Generic;
using System;
using DG.Tweening;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views
{
    public sealed class PokerHandView : MonoBehaviour
    {
        [Tooltip(
            "カード prefab を引く ScriptableObject (Suit × Rank → prefab)。\n" +
            "RoundDirector から共通参照を inject される。")]
        [SerializeField] private CardPrefabRegistry registry;

        [Tooltip(
            "カードがここの子として spawn される anchor。手札の中心位置。\n" +
            "通常は seat panel の世界座標子 (空 Transform) を指定。")]
        [SerializeField] private Transform anchor;

        [Tooltip(
            "カード配布元の世界座標 (deck の位置)。Tween の起点。\n" +
            "通常はテーブル中央のデッキ GameObject。")]
        [SerializeField] private Transform dealerOrigin;

        [Tooltip("演出 cue を発火する hub。null なら no-op。")]
        [SerializeField] private PokerCueBus cueBus;

        [Tooltip(
            "選択中 badge prefab (Self seat 専用)。\n" +
            "card click 選択時に各カードの真上に spawn される。Inspector 未指定なら Resources fallback。")]
        [SerializeField] private GameObject selectingBadgePrefab;

        [Tooltip("自席なら表向き (false=face down)。他席は false 推奨 (showdown まで秘匿)。")]
        [SerializeField] private bool isSelfSeat;

        [Tooltip("カード間の X 軸間隔 (world unit)。NashirenCraft の card 幅に合わせる。")]
        [SerializeField] private float cardSpacing = 0.08f;

        [Tooltip("配布アニメ 1 枚あたりの所要時間 (秒)。")]
        [SerializeField] private float dealDuration = 0.35f;

        [Tooltip("枚と枚の配布間隔 (= sequence interval)。0.1s なら 5 枚で 0.5s + dealDuration。")]
        [SerializeField] private float dealInterval = 0.1f;

        [Tooltip("カードめくり (face down → face up) の所要時間。")]
        [SerializeField] private float flipDuration = 0.3f;

        [Tooltip(
            "Showdown reveal flip 中のジャンプ高さ (world unit、ローカル Y)。\n" +
            "★ 2026-05-24 追加: X 軸 180° 回転で card mesh 四隅がテーブルにめり込むのを防ぐため、\n" +
            "  flip と並走で mesh だけ上方向にホップさせ、回転完了に合わせて再着地する。\n" +
            "  0 にすれば旧挙動 (床めり込みあり)。0.04〜0.08 が自然 (カード厚みの数倍)。")]
        [SerializeField] private float flipJumpHeight = 0.06f;

        [Tooltip(
            "Discard (捨て) アニメの所要時間 (秒)。右方向へスライドアウト + fade out。")]
        [SerializeField] private float discardDuration = 1.5f;

        [Tooltip(
            "Discard 時のスピン回転量 (度)。Z 軸回転で「投げ捨てた」感を出す。\n" +
            "★ 確定仕様 2026-05-21: カジノ風リアル感のため default=0 に変更 (スピン無し → スライド + fade のみ)。\n" +
            "演出として戻したい場合は Inspector で 90〜180 程度に。")]
        [SerializeField] private float discardSpinDegrees = 0.0f;

        [Tooltip(
            "Discard 時に右方向への滑り距離に加える微小な扇形スプレッド (world unit)。\n" +
            "lateralBias (-1〜+1) と掛け合わせて、複数枚 discard 時に X 位置を少しずつずらす。")]
        [SerializeField] private float discardLateralSpread = 0.15f;

        [Tooltip(
            "Discard 時にカードが右方向へ滑り出る主距離 (world unit)。\n" +
            "★ 2026-05-23: 旧「上方向ふっ飛ばし」から「右方向へはける」演出に変更。\n" +
            "  カード幅 ≒ 0.08 / 自席視界の幅 ≒ 1.13 units。\n" +
            "  1.2 で画面端の外まで滑り去る (off-screen 退場)。0.3〜0.5 なら画面内で消える。")]
        [SerializeField] private float discardExitRightDistance = 1.2f;

        [Tooltip("一斉 discard (複数枚) 時の枚数間 stagger (秒)。0 で同時。")]
        [SerializeField] private float discardStagger = 0.06f;

        [Tooltip(
            "ラウンド結果表示後、次ラウンド突入 (= マッチングに戻る瞬間 / RoundBegin) で\n" +
            "全カードを「横にはける」際のスライド距離 (world unit、anchor の local +X 方向)。\n" +
            "★ 2026-05-28 追加 (ユーザー要望「結果が出たのち、全員のカードを横にはけさせて」)。\n" +
            "  自席視界の幅 ≒ 1.13 units。1.6 で画面端の外まで滑り去る (off-screen 退場で destroy pop 無し)。")]
        [SerializeField] private float sweepAsideDistance = 1.6f;

        [Tooltip(
            "横にはけるスライドアニメの 1 枚あたり所要時間 (秒)。\n" +
            "★ RoundBegin → 新カード配布まで ≈ 2s (PostMatchingDelay 1s + PreDealDelay 1s) あるため、\n" +
            "  duration + (枚数-1)*stagger をこの範囲に収めること (残骸 overlap 防止)。")]
        [SerializeField] private float sweepAsideDuration = 0.4f;

        [Tooltip(
            "横にはける際の 1 枚ごとの開始ずれ (秒)。\n" +
            "★ 2026-05-28 追加 (ユーザー要望「5枚のカードがバラバラにはける、ちょっとデュレイ」)。\n" +
            "  0 で全枚数同時。0.08 なら左端カードから順に時間差で流れる。\n" +
            "  総時間 ≈ sweepAsideDuration + (枚数-1) * この値 (5 枚なら 0.4 + 0.32 = 0.72s)。")]
        [SerializeField] private float sweepAsideStagger = 0.08f;

        [Tooltip(
            "カード click 用 BoxCollider のサイズ (X, Y, Z) — world unit。\n" +
            "★ 2026-05-22 修正: X は cardSpacing と一致させる (overlap 無し)。\n" +
            "  - X > cardSpacing → 隣接カード collider 同士が overlap し raycast が非決定的になり\n" +
            "    「一部 click できない」問題が発生する。\n" +
            "  - X < cardSpacing → カード間の隙間で click が抜ける。\n" +
            "  - X == cardSpacing が最適 (隙間なし overlap なし)。\n" +
            "Y は raycast 当たり判定のため 0.005 程度の厚みを持たせる (薄すぎると見落とす)。\n" +
            "Z は card mesh の実寸 (縦長) より少し大きめに。")]
        [SerializeField] private Vector3 clickColliderSize = new Vector3(0.06f, 0.005f, 0.1f);

        [Tooltip(
            "カードを置く範囲 (3D chip pile anchor) の Transform。\n" +
            "★ 2026-05-22 追加: 各 seat に「ChipPile」子 GameObject を作って割り当てると、\n" +
            "chip 着地点が anchor.position ではなくこの GameObject の position 周辺になる。\n" +
            "未指定 (null) なら従来通り anchor.position が使われる (fallback)。")]
        [SerializeField] private Transform chipPileAnchor;

        [Tooltip(
            "chipPileAnchor を中心とした正方範囲の半幅 (world unit、X/Z 共通)。\n" +
            "chip はこの範囲内ランダム jitter で着地する。Scene view で Gizmo の四角枠で可視化される。")]
        [SerializeField] private float chipPileHalfExtent = 0.06f;

        /// <summary>
        /// One slot per hand index. A null entry marks a card that was discarded and not yet
        /// replaced, or one that was never spawned. SpawnCardAt pads the list with nulls so that
        /// any index can be assigned directly.
        /// </summary>
        private readonly List<GameObject> spawned = new(5);
        /// <summary>
        /// The single choreography in flight. Per-card tweens started from its callbacks (deal
        /// moves, flips) run outside it, so killing it does not stop those tweens once they have
        /// begun.
        /// </summary>
        private Sequence currentSeq;
        /// <summary>
        /// Stays -1 until SetEventContext is called; every published event carries this value as
        /// its seat.
        /// </summary>
        private int physicalSeatIndex = -1;
        private PokerEventBus eventBus;

        /// <summary>
        /// Kills the running sequence, then kills tweens on each card's transforms and renderer
        /// materials before destroying it, so no pending callback runs against a dead object.
        /// Deactivating first hides the card at once, because Destroy only takes effect at the end
        /// of the frame.
        /// </summary>
        public void ClearHandImmediate()
        {
            currentSeq?.Kill();
            currentSeq = null;
            for (int i = 0; i < spawned.Count; i++)
            {
                var card = spawned[i];
                if (card == null) continue;
                card.transform.DOKill();
                foreach (var t in card.GetComponentsInChildren<Transform>(true))
                    if (t != null) t.DOKill();
                foreach (var r in card.GetComponentsInChildren<Renderer>(true))
                    if (r != null && r.sharedMaterial != null) DOTween.Kill(r.material);
                card.SetActive(false);
                UnityEngine.Object.Destroy(card);
            }
            spawned.Clear();
        }

        /// <summary>
        /// Slides every live card along the anchor's right axis, then destroys the hand and calls
        /// onComplete. The cards start one after another, so the total time is duration +
        /// (n-1)*stagger; with 5 cards and the defaults that is 0.4 + 4*0.08 = 0.72s. An empty hand
        /// completes immediately without touching the sequence.
        /// </summary>
        public void SweepHandAside(Action onComplete = null)
        {
            if (spawned.Count == 0)
            {
                onComplete?.Invoke();
                return;
            }

            currentSeq?.Kill();
            currentSeq = DOTween.Sequence();

            // anchor.right is the anchor's local +X expressed in world space; when no anchor is
            // assigned, this object's own right axis is used.
            Vector3 slide = (anchor != null ? anchor.right : transform.right).normalized;
            // Counts only non-null cards, so an empty slot does not leave a gap in the stagger
            // timing.
            int landed = 0;

            for (int i = 0; i < spawned.Count; i++)
            {
                var card = spawned[i];
                if (card == null) continue;
                // Stops any leftover deal or discard tween on this card so it does not fight the
                // slide.
                card.transform.DOKill();

                var end = card.transform.position + slide * sweepAsideDistance;
                var tween = card.transform.DOMove(end, sweepAsideDuration)
                    .SetEase(Ease.InQuad)
                    .SetLink(card);
                if (sweepAsideStagger > 0f)
                    tween.SetDelay(landed * sweepAsideStagger);
                // Every slide is joined at the sequence start and offset only by its delay, so the
                // sequence ends when the last-delayed card arrives.
                currentSeq.Join(tween);
                landed++;
            }

            currentSeq.OnComplete(() =>
            {
                ClearImmediately();
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Pulls all live cards to the deck origin at the same time, over 70% of dealDuration
        /// (0.245s with the default 0.35), then destroys them and calls onComplete. Without a deck
        /// origin, the target is 0.5 units above the anchor.
        /// </summary>
        public void CleanupHand(Action onComplete = null)
        {
            if (spawned.Count == 0)
            {
                onComplete?.Invoke();
                return;
            }

            currentSeq?.Kill();
            currentSeq = DOTween.Sequence();

            Vector3 target = dealerOrigin != null
                ? dealerOrigin.position
                : anchor.position + Vector3.up * 0.5f;

            for (int i = 0; i < spawned.Count; i++)
            {
                var card = spawned[i];
                if (card == null) continue;

                currentSeq.Join(
                    card.transform.DOMove(target, dealDuration * 0.7f)
                        .SetEase(Ease.InQuad));
            }

            currentSeq.OnComplete(() =>
            {
                ClearImmediately();
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Performs the same teardown as ClearHandImmediate but leaves currentSeq alone. It runs
        /// inside sequence completion callbacks and at the start of DealHand and
        /// SetHandImmediately.
        /// </summary>
        private void ClearImmediately()
        {
            for (int i = 0; i < spawned.Count; i++)
            {
                var card = spawned[i];
                if (card == null) continue;
                card.transform.DOKill();
                foreach (var t in card.GetComponentsInChildren<Transform>(true))
                    if (t != null) t.DOKill();
                foreach (var r in card.GetComponentsInChildren<Renderer>(true))
                    if (r != null && r.sharedMaterial != null) DOTween.Kill(r.material);
                card.SetActive(false);
                UnityEngine.Object.Destroy(card);
            }
            spawned.Clear();
        }

        /// <summary>
        /// A null argument keeps the current serialized value, so a partial inject does not wipe
        /// Inspector setup; isSelfSeat is always overwritten. That flag controls face orientation
        /// at spawn, skips the reveal, and gates click selection.
        /// </summary>
        public void Inject(
            CardPrefabRegistry reg,
            Transform deckPos,
            PokerCueBus bus,
            bool self)
        {
            if (reg != null) registry = reg;
            if (deckPos != null) dealerOrigin = deckPos;
            if (bus != null) cueBus = bus;
            isSelfSeat = self;
        }

        /// <summary>
        /// Clears the hand, then schedules one spawn callback per card, spaced by dealInterval.
        /// Each spawned card flies in on its own tween, and onComplete fires when the last card
        /// lands rather than when the sequence ends. With 5 cards, a 0.1s interval and a 0.35s
        /// duration, the last spawn happens at 0.4s and it lands at 0.75s.
        /// </summary>
        public void DealHand(IReadOnlyList<Card> cards, Action onComplete = null)
        {
            // The clear runs before the empty check, so dealing a null or empty list still empties
            // the hand.
            ClearImmediately();

            if (cards == null || cards.Count == 0)
            {
                onComplete?.Invoke();
                return;
            }

            currentSeq?.Kill();
            currentSeq = DOTween.Sequence();

            // A card that fails to spawn still reports a landing, so the count can reach the
            // expected total. If another call kills the sequence before every spawn callback has
            // run, the count falls short and onComplete is not invoked.
            int expectedLandings = cards.Count;
            int landedCount = 0;
            bool completionFired = false;

            Action onAnyCardLanded = () =>
            {
                landedCount++;
                if (!completionFired && landedCount >= expectedLandings)
                {
                    completionFired = true;
                    onComplete?.Invoke();
                }
            };

            for (int i = 0; i < cards.Count; i++)
            {
                // Gives each closure its own copy of the index; closures in a for loop all share
                // the one loop variable.
                int idx = i;
                var card = cards[i];

                currentSeq.AppendCallback(() => SpawnAndDealOne(card, idx, onAnyCardLanded));
                currentSeq.AppendInterval(dealInterval);
            }
        }

        /// <summary>
        /// Places cards straight into their final slots, with no tweens and no events. A null list
        /// just leaves the hand cleared.
        /// </summary>
        public void SetHandImmediately(IReadOnlyList<Card> cards)
        {
            ClearImmediately();
            if (cards == null) return;

            for (int i = 0; i < cards.Count; i++)
                SpawnCardAt(cards[i], i, animate: false);
        }

        /// <summary>
        /// Takes the card out of `spawned` and adds its exit to seq: a world +X slide with small
        /// random jitter, an optional Z spin and a fade. With joinPrev false the slide is appended
        /// after what came before; with true it joins the start of the last appended tween, and
        /// startDelay offsets it from there. The card destroys itself when the slide completes.
        /// </summary>
        private void AppendDiscardTween(
            Sequence seq,
            int handIndex,
            float lateralBias = 0f,
            bool joinPrev = false,
            float startDelay = 0f,
            Action onCardGone = null)
        {
            if (handIndex < 0 || handIndex >= spawned.Count) return;
            var card = spawned[handIndex];
            if (card == null) return;

            // Emptying the slot first lets a replacement spawn into the same index while this card
            // is still sliding away. It also keeps counts, clears and SpawnCardAt's overwrite from
            // touching the outgoing card.
            spawned[handIndex] = null;

            Vector3 origin = card.transform.position;
            // World-space offset: X is the exit distance ±0.02, Y rises 0–0.03, and Z wobbles
            // ±0.03. With the default 1.2, the card ends 1.18–1.22 units to the right.
            Vector3 offset =
                new Vector3(
                    discardExitRightDistance + UnityEngine.Random.Range(-0.02f, 0.02f),
                    UnityEngine.Random.Range(0f, 0.03f),
                    UnityEngine.Random.Range(-0.03f, 0.03f));
            Vector3 target = origin + offset;
            // Only the sign of lateralBias is used, to pick the spin direction. With the default 0
            // degrees there is no rotation at all.
            float bias = lateralBias >= 0f ? 1f : -1f;
            Vector3 spinEuler = new Vector3(0f, 0f, discardSpinDegrees * bias);

            // Only active renderers are collected, and they are gathered before any fade starts.
            var renderers = card.GetComponentsInChildren<Renderer>(includeInactive: false);

            var moveTween = card.transform.DOMove(target, discardDuration)
                .SetEase(Ease.OutQuad)
                .SetLink(card);
            var rotTween = card.transform.DORotate(spinEuler, discardDuration, RotateMode.LocalAxisAdd)
                .SetEase(Ease.OutSine)
                .SetLink(card);

            var capturedCard = card;
            // These guards stop the tweens once Unity reports the card as destroyed; the
            // overloaded == null on UnityEngine.Object returns true after Destroy.
            moveTween.OnUpdate(() =>
            {
                if (capturedCard == null) moveTween.Kill();
            });
            rotTween.OnUpdate(() =>
            {
                if (capturedCard == null) rotTween.Kill();
            });

            if (startDelay > 0f)
            {
                moveTween.SetDelay(startDelay);
                rotTween.SetDelay(startDelay);
            }

            if (joinPrev)
            {
                seq.Join(moveTween);
                seq.Join(rotTween);
            }
            else
            {
                seq.Append(moveTween);
                seq.Join(rotTween);
            }

            // Each fade waits 15% of the duration and runs for the remaining 85%, so it finishes
            // together with the slide. With 1.5s, the fade starts at 0.225s and lasts 1.275s.
            // Renderers without a _Color property are not faded and simply disappear when the card
            // is destroyed.
            var fadeTweens = new List<Tween>();
            foreach (var r in renderers)
            {
                if (r == null) continue;
                if (r.sharedMaterial == null) continue;
                if (!r.material.HasProperty("_Color")) continue;

                var fade = r.material.DOFade(0f, discardDuration * 0.85f)
                    .SetEase(Ease.InQuad);
                if (startDelay > 0f)
                    fade.SetDelay(startDelay + discardDuration * 0.15f);
                else
                    fade.SetDelay(discardDuration * 0.15f);
                seq.Join(fade);
                fadeTweens.Add(fade);
            }

            var captured = card;
            var capturedRenderers = renderers;
            // At the end of the slide: notifies onCardGone, stops the fades, destroys each
            // renderer's material object, and then destroys the card itself.
            moveTween.OnComplete(() =>
            {
                onCardGone?.Invoke();
                for (int i = 0; i < fadeTweens.Count; i++)
                    fadeTweens[i]?.Kill();
                if (capturedRenderers != null)
                {
                    for (int i = 0; i < capturedRenderers.Length; i++)
                    {
                        var r = capturedRenderers[i];
                        if (r != null && r.material != null)
                            UnityEngine.Object.Destroy(r.material);
                    }
                }
                if (captured != null)
                    UnityEngine.Object.Destroy(captured);
            });
            // The slot is already empty, so the sequence destroys the card itself if it is killed
            // before the slide completes.
            var prevSeqKill = seq.onKill;
            seq.OnKill(() =>
            {
                prevSeqKill?.Invoke();
                if (captured != null)
                    UnityEngine.Object.Destroy(captured);
            });
        }

        /// <summary>
        /// Discards one card, waits for the full discardDuration, then deals the replacement into
        /// the same index. The trailing dealDuration interval makes onComplete arrive about when
        /// the new card lands. An out-of-range index completes at once, and only the deal of the
        /// replacement publishes events.
        /// </summary>
        public void DiscardAndReplace(int handIndex, Card replacement, Action onComplete = null)
        {
            if (handIndex < 0 || handIndex >= spawned.Count)
            {
                onComplete?.Invoke();
                return;
            }

            currentSeq?.Kill();
            currentSeq = DOTween.Sequence();

            AppendDiscardTween(currentSeq, handIndex, lateralBias: 0f);

            currentSeq.AppendCallback(() => SpawnAndDealOne(replacement, handIndex));
            currentSeq.AppendInterval(dealDuration);

            currentSeq.OnComplete(() => onComplete?.Invoke());
        }

        /// <summary>
        /// Publishes DrawDiscardBegin, discards every listed card in one staggered group, and
        /// publishes DrawDiscardEnd 0.05s after the group ends. It then deals replacements one per
        /// dealInterval into the same indices, pairing by list position. Replacements beyond the
        /// number of discarded indices are ignored.
        /// </summary>
        public void DiscardAndReplaceBatch(
            IReadOnlyList<int> discardIndices,
            IReadOnlyList<Card> replacements,
            Action onComplete = null)
        {
            if (discardIndices == null || discardIndices.Count == 0)
            {
                onComplete?.Invoke();
                return;
            }

            currentSeq?.Kill();
            currentSeq = DOTween.Sequence();

            int seat = physicalSeatIndex;
            // The indices are snapshotted so the events hold stable values even if the caller
            // reuses its list.
            var indicesCopy = new int[discardIndices.Count];
            for (int i = 0; i < discardIndices.Count; i++)
                indicesCopy[i] = discardIndices[i];
            eventBus?.Publish(new DrawDiscardBegin(seat, indicesCopy));

            for (int i = 0; i < discardIndices.Count; i++)
            {
                int idx = discardIndices[i];
                // Spreads bias evenly from -1 to +1: three cards get -1, 0 and +1, and a single
                // card gets 0.
                float bias = discardIndices.Count > 1
                    ? ((float)i / (discardIndices.Count - 1)) * 2f - 1f
                    : 0f;
                // Staggers the start of each card: with 0.06s and five cards, they begin at 0,
                // 0.06, 0.12, 0.18 and 0.24s.
                float delay = i * discardStagger;

                int capturedIdx = idx;
                // The first card is appended after anything already in the sequence, and the rest
                // join its start time. The group therefore lasts from the first start to the last
                // card's delay plus discardDuration (0.24 + 1.5 = 1.74s for five cards).
                AppendDiscardTween(currentSeq, idx, bias,
                    joinPrev: i > 0, startDelay: delay,
                    onCardGone: () => eventBus?.Publish(new DrawDiscardCard(seat, capturedIdx)));
            }

            currentSeq.AppendInterval(0.05f);
            currentSeq.AppendCallback(() => eventBus?.Publish(new DrawDiscardEnd(seat)));

            if (replacements != null && replacements.Count > 0)
            {
                currentSeq.AppendCallback(() => eventBus?.Publish(new DrawReplaceBegin(seat, indicesCopy)));
                // DrawReplaceEnd is published once this many replacements have landed. A
                // replacement that fails to spawn still counts, because SpawnAndDealOne reports
                // the landing anyway.
                int replaceCount = Math.Min(replacements.Count, discardIndices.Count);
                int replaceLandedCount = 0;
                bool replaceEndPublished = false;
                Action onAnyReplaceLanded = () =>
                {
                    replaceLandedCount++;
                    if (!replaceEndPublished && replaceLandedCount >= replaceCount)
                    {
                        replaceEndPublished = true;
                        eventBus?.Publish(new DrawReplaceEnd(seat));
                    }
                };
                for (int i = 0; i < replaceCount; i++)
                {
                    int targetIdx = discardIndices[i];
                    var card = replacements[i];
                    currentSeq.AppendCallback(() =>
                        SpawnAndDealOne(card, targetIdx, onLanded: () =>
                        {
                            eventBus?.Publish(new DrawReplaceCard(seat, targetIdx, card));
                            onAnyReplaceLanded();
                        }));
                    currentSeq.AppendInterval(dealInterval);
                }
            }

            // Fires when the sequence ends, one dealInterval after the last spawn. Since 0.1s is
            // shorter than the 0.35s flight, this normally comes before the last replacement lands
            // and before DrawReplaceEnd.
            currentSeq.OnComplete(() => onComplete?.Invoke());
        }

        /// <summary>
        /// Flips each opponent card's mesh 180° about its local X axis, starting one every
        /// 0.6*flipDuration, with an optional hop while it turns. The self seat is already face up
        /// and returns immediately. With 5 cards and 0.3s, flips start at 0, 0.18, 0.36, 0.54 and
        /// 0.72s, and onComplete fires at 0.9s while the last flip runs until 1.02s.
        /// </summary>
        public void RevealAll(Action onComplete = null)
        {
            if (spawned.Count == 0)
            {
                onComplete?.Invoke();
                return;
            }
            if (isSelfSeat)
            {
                onComplete?.Invoke();
                return;
            }

            currentSeq?.Kill();
            currentSeq = DOTween.Sequence();

            foreach (var card in spawned)
            {
                if (card == null) continue;
                // The prefab instance is the wrapper's first child, and it carries the face
                // orientation. Rotating it leaves the wrapper's slot position and click collider
                // unchanged.
                var meshChild = card.transform.childCount > 0
                    ? card.transform.GetChild(0)
                    : null;
                if (meshChild == null) continue;

                var meshGo = meshChild.gameObject;

                currentSeq.AppendCallback(() =>
                {
                    var revealRot = meshGo.transform
                        .DORotate(new Vector3(180f, 0f, 0f),
                            flipDuration, RotateMode.LocalAxisAdd)
                        .SetEase(Ease.OutQuad)
                        .SetLink(meshGo);
                    revealRot.OnUpdate(() =>
                    {
                        if (meshGo == null) revealRot.Kill();
                    });

                    // The mesh rises to flipJumpHeight over the first half of the flip and drops
                    // back to local Y 0 over the second half, landing as the rotation ends. Y 0
                    // matches the zero local position set at spawn.
                    if (flipJumpHeight > 0f)
                    {
                        var meshTransform = meshGo.transform;
                        var hopUp = meshTransform
                            .DOLocalMoveY(flipJumpHeight, flipDuration * 0.5f)
                            .SetEase(Ease.OutQuad)
                            .SetLink(meshGo);
                        hopUp.OnUpdate(() =>
                        {
                            if (meshGo == null) hopUp.Kill();
                        });
                        // The descent is created only after the rise completes, and it checks
                        // first that the card was not destroyed in the meantime.
                        hopUp.OnComplete(() =>
                        {
                            if (meshGo == null || meshTransform == null) return;
                            var hopDown = meshTransform
                                .DOLocalMoveY(0f, flipDuration * 0.5f)
                                .SetEase(Ease.InQuad)
                                .SetLink(meshGo);
                            hopDown.OnUpdate(() =>
                            {
                                if (meshGo == null) hopDown.Kill();
                            });
                        });
                    }
                });

                currentSeq.AppendInterval(flipDuration * 0.6f);
            }

            currentSeq.OnComplete(() => onComplete?.Invoke());
        }

        /// <summary>
        /// Counts only non-null slots, so a card discarded and not yet replaced is excluded even
        /// though spawned.Count still covers its index.
        /// </summary>
        public int SpawnedCardCount
        {
            get
            {
                if (spawned == null) return 0;
                int n = 0;
                for (int i = 0; i < spawned.Count; i++)
                    if (spawned[i] != null) n++;
                return n;
            }
        }

        /// <summary>
        /// Bit i set means hand index i is selected for discard; a byte gives distinct bits for
        /// indices 0–7.
        /// </summary>
        public byte CurrentDiscardMask { get; private set; }

        public event Action<byte> OnDiscardMaskChanged;

        /// <summary>
        /// Clears the mask and unselects every card without animation, then raises
        /// OnDiscardMaskChanged(0). It publishes no DrawSelectionChanged event.
        /// </summary>
        public void ResetDiscardSelection()
        {
            CurrentDiscardMask = 0;
            for (int i = 0; i < spawned.Count; i++)
            {
                var card = spawned[i];
                if (card == null) continue;
                var clickable = card.GetComponent<PokerCardClickable>();
                if (clickable != null)
                    clickable.SetSelected(selected: false, animate: false);
            }
            OnDiscardMaskChanged?.Invoke(0);
        }

        public bool AllowClickSelection { get; set; }

        /// <summary>
        /// Toggles the bit for the clicked index. For index 2, the XOR flips 0b00100, so a second
        /// click deselects the card. It then updates that card's visual, raises the local event and
        /// publishes to the bus. Clicks are ignored except on the self seat with
        /// AllowClickSelection set and an index inside the list.
        /// </summary>
        public void NotifyCardClicked(int handIndex)
        {
            if (!isSelfSeat) return;
            if (!AllowClickSelection) return;
            if (handIndex < 0 || handIndex >= spawned.Count) return;

            byte bit = (byte)(1 << handIndex);
            CurrentDiscardMask ^= bit;

            bool nowSelected = (CurrentDiscardMask & bit) != 0;
            var card = spawned[handIndex];
            if (card != null)
            {
                var clickable = card.GetComponent<PokerCardClickable>();
                if (clickable != null)
                    clickable.SetSelected(nowSelected, animate: true);
            }

            OnDiscardMaskChanged?.Invoke(CurrentDiscardMask);

            eventBus?.Publish(new DrawSelectionChanged(physicalSeatIndex, CurrentDiscardMask));
        }

        /// <summary>
        /// Spawns the card at its slot, moves it to the deal origin and tweens it back to the slot.
        /// DealCardBegin is published at the start, and DealCardEnd plus onLanded fire on arrival.
        /// When spawning yields nothing, onLanded is still invoked so callers' landing counters
        /// advance, but no events are published.
        /// </summary>
        private void SpawnAndDealOne(Card card, int handIndex, Action onLanded = null)
        {
            var cardWrapper = SpawnCardAt(card, handIndex, animate: false);
            if (cardWrapper == null)
            {
                onLanded?.Invoke();
                return;
            }

            // The wrapper is hidden while it is repositioned, so it does not show for a frame at
            // its final slot before jumping to the deck.
            cardWrapper.SetActive(false);

            Vector3 finalLocal = CardLocalPosition(handIndex);
            // The target is fixed in world space at spawn time; moving the anchor mid-flight does
            // not redirect the card.
            Vector3 finalWorld = anchor.TransformPoint(finalLocal);
            Vector3 origin = dealerOrigin != null
                ? dealerOrigin.position
                : finalWorld + Vector3.up * 0.5f;

            cardWrapper.transform.position = origin;
            cardWrapper.SetActive(true);

            eventBus?.Publish(new DealCardBegin(physicalSeatIndex, handIndex, card));
            cardWrapper.transform
                .DOMove(finalWorld, dealDuration)
                .SetEase(Ease.OutQuad)
                .OnComplete(() =>
                {
                    eventBus?.Publish(new DealCardEnd(physicalSeatIndex, handIndex));
                    onLanded?.Invoke();
                });
        }

        /// <summary>
        /// Builds a wrapper under the anchor holding the prefab instance, a click BoxCollider and a
        /// PokerCardClickable bound to this view and index. If the registry has no prefab for the
        /// card, the deck prefab is used. It returns null when that is missing too, or when the
        /// registry or anchor is unset.
        /// </summary>
        private GameObject SpawnCardAt(Card card, int handIndex, bool animate)
        {
            if (registry == null || anchor == null) return null;

            GameObject prefab = registry.Get(card);
            if (prefab == null)
            {
                prefab = registry.DeckPrefab;
                if (prefab == null) return null;
            }

            var wrapper = new GameObject($"CardWrapper_{handIndex}");
            wrapper.transform.SetParent(anchor, worldPositionStays: false);
            // Both callers pass animate false, so the wrapper starts at its final slot.
            wrapper.transform.localPosition =
                animate ? Vector3.zero : CardLocalPosition(handIndex);
            wrapper.transform.localRotation = Quaternion.identity;
            wrapper.transform.localScale = Vector3.one;

            var instance = UnityEngine.Object.Instantiate(prefab, wrapper.transform);
            instance.transform.localPosition = Vector3.zero;
            // Other seats get a 180° X flip so their cards start face down, which RevealAll later
            // undoes on the same child; every card also gets a 90° Y turn.
            float sideFlip = isSelfSeat ? 0f : 180f;
            instance.transform.localRotation = Quaternion.Euler(
                sideFlip,
                90f,
                0f);
            instance.transform.localScale = Vector3.one;

            // The prefab's own colliders are disabled so raycasts hit only the wrapper's box,
            // which is what carries the clickable.
            foreach (var col in instance.GetComponentsInChildren<Collider>(true))
                col.enabled = false;

            var box = wrapper.AddComponent<BoxCollider>();
            box.size = clickColliderSize;
            box.center = Vector3.zero;

            var clickable = wrapper.AddComponent<PokerCardClickable>();
            clickable.Bind(this, handIndex);

            if (selectingBadgePrefab != null)
                clickable.SetSelectingBadgePrefab(selectingBadgePrefab);

            // Spawning into an index that still holds a card destroys the old one. A discarded
            // card is not affected, because its slot was nulled beforehand.
            while (spawned.Count <= handIndex)
                spawned.Add(null);
            if (spawned[handIndex] != null)
                UnityEngine.Object.Destroy(spawned[handIndex]);
            spawned[handIndex] = wrapper;

            return wrapper;
        }

        /// <summary>
        /// Centres the layout on index 2, so a five-card hand spans -2 to +2 spacings. With 0.08,
        /// index 0 sits at -0.16 and index 4 at +0.16 on the anchor's local X.
        /// </summary>
        private Vector3 CardLocalPosition(int handIndex)
        {
            float center = 2f;
            return new Vector3((handIndex - center) * cardSpacing, 0f, 0f);
        }

        /// <summary>
        /// Called to tag events with a seat; with a null bus, every Publish call is skipped.
        /// </summary>
        public void SetEventContext(int physicalSeat, PokerEventBus bus)
        {
            physicalSeatIndex = physicalSeat;
            eventBus = bus;
        }

        public Vector3 AnchorWorldPosition =>
            anchor != null ? anchor.position : transform.position;

        public Transform AnchorTransform => anchor;

        /// <summary>
        /// Falls back to the anchor and then to this object's own position, so a chip landing point
        /// always exists.
        /// </summary>
        public Vector3 ChipPileWorldPosition =>
            chipPileAnchor != null ? chipPileAnchor.position : AnchorWorldPosition;

        public float ChipPileHalfExtent => chipPileHalfExtent;

        public GameObject GetCardWrapper(int handIndex)
        {
            if (handIndex < 0 || handIndex >= spawned.Count) return null;
            return spawned[handIndex];
        }

        /// <summary>
        /// Slot 2 is the middle of the five-card layout; this is null when that slot is empty or
        /// discarded.
        /// </summary>
        public Transform CenterCardWrapper =>
            GetCardWrapper(2) != null ? GetCardWrapper(2).transform : null;

        /// <summary>
        /// The cards live under the anchor, which need not be part of this object's hierarchy, so
        /// they are destroyed explicitly along with the running sequence.
        /// </summary>
        private void OnDestroy()
        {
            currentSeq?.Kill();
            ClearImmediately();
        }
    }
}
