/*
 * Drives the 3D card table from a bound game session by routing drawn cards, badges, status labels
 * and bet animations to the right hand view: the local player's main or split hand, the dealer, or
 * another seat. Bind stores the session, and each Update polls it. On every frame it rebuilds
 * other seats' cards when their counts change, compares badge codes stored as role*10+state so a
 * badge replays only when its code changes, and refreshes bet and total labels. The tracking
 * arrays and the last focused hand index are shared by Update, ClearAll and the camera methods,
 * and ClearAll resets them all between rounds. SweepAllCardsOut slides the remaining cards off
 * screen and returns how long that takes.
 */
using Blackjack.Adapters;
using Blackjack.Logic;
using DG.Tweening;
using UnityEngine;

namespace Blackjack.Views.Panels
{
    /// <summary>
    /// 3D シーン上で player / dealer の HandView を管理する GameObject。
    /// GamePlayViewController がアサインして更新を依頼する。
    /// IGamePanel を実装し Shell から panel ロード完了時に Bind / 解放時に Unbind される。
    /// </summary>
    public sealed class HandsView : MonoBehaviour, IGamePanel
    {
        /// <summary>
        /// playerHand serves hand 0 and is the fallback for every local-player routing method.
        /// playerHand2 receives calls for hand 1 only while it is active: ClearAll deactivates it
        /// and HandleHandSplit turns it back on.
        /// </summary>
        [Header("Hands")]
        [Tooltip("プレイヤー手札 1 つ目 (デフォルト = 単一手札時はこれだけ。Split 時は hand 0 を担当)。")]
        [SerializeField] private HandView playerHand;
        [Tooltip("プレイヤー手札 2 つ目 (Split 時にアクティブ化、hand 1 を担当)。")]
        [SerializeField] private HandView playerHand2;
        /// <summary>
        /// The dealer view takes dealer cards and the hole reveal, and it is included in every bulk
        /// hide, reset, clear and sweep.
        /// </summary>
        [SerializeField] private HandView dealerHand;
        /// <summary>
        /// Entry k is the seat of session.OtherPlayers[k], which the playerIdx-based methods
        /// address as player k+1.
        /// </summary>
        [SerializeField] private HandView[] otherSeatHands;

        /// <summary>
        /// The length of otherSeatRoots sets how many seats UpdateOtherSeats visits. The text
        /// arrays use the same index, and each entry is bounds- and null-checked on its own, so
        /// they may be shorter or contain gaps.
        /// </summary>
        [Header("Other Seat Roots / Texts")]
        [SerializeField] private GameObject[] otherSeatRoots;
        [SerializeField] private TMPro.TMP_Text[] otherSeatNameTexts;
        [SerializeField] private TMPro.TMP_Text[] otherSeatChipsTexts;
        [SerializeField] private TMPro.TMP_Text[] otherSeatBetTexts;

        /// <summary>
        /// A split view is turned on either by UpdateOtherSeats when the peer reports HasSplit, or
        /// by RevealPlayerCard when a split-hand card arrives first.
        /// </summary>
        [Header("Other Seat SPLIT Hands (PVP 他席が Split した時に表示)")]
        [Tooltip("各 OtherSeatHand に対応する split 用 HandView。長さは otherSeatHands と同じ。\n" +
                 "Split していない時は SetActive(false)、Split したら active+カード描画。")]
        [SerializeField] private HandView[] otherSeatSplitHands;

        /// <summary>
        /// The controller is optional; every camera method returns early or skips the camera call
        /// when it is null.
        /// </summary>
        [Header("Camera Focus")]
        [Tooltip("3D シーンを撮るメインカメラ側の CameraFocusController を直接アサイン。\n" +
                 "Camera.main は MainCamera タグが複数あると不定なので使わない。")]
        [SerializeField] private CameraFocusController focusController;

        /// <summary>
        /// The session is null until Bind and after Unbind; while it is null, Update and the camera
        /// sync methods do nothing.
        /// </summary>
        private IGameSession session;

        // 他席カードの直前枚数を記録 (差分検出で Clear + 再構築するため)
        private int[] _otherSeatLastHandCounts;
        /// <summary>
        /// These are the split-hand counterparts of the main-hand counts. An entry is set back to 0
        /// whenever that seat's split view is hidden, so a later split always rebuilds.
        /// </summary>
        private int[] _otherSeatLastSplitCounts;
        // 他席 / split ハンドの最終バッジ状態 (role * 10 + state)。
        private int[] _otherSeatBadgeShown;
        /// <summary>
        /// For example, 32 means role 3 (bust) with state 2 (turn end), 40 means role 4
        /// (three-card-plus 21) with no state badge, and 0 means nothing is shown.
        /// </summary>
        private int[] _otherSeatSplitBadgeShown;
        // 他席の着座 (SessionId) が切り替わったハンドを追跡し、バッジ状態をリセットする。
        private string[] _otherSeatLastSessionIds;
        // 自分ハンド (Player / Player2、index 0 / 1) の最終バッジ状態。
        private int _selfStateBadgeShown;
        /// <summary>
        /// Only 0 and 2 are ever stored here, because the local hands get a turn-end state but no
        /// thinking state.
        /// </summary>
        private int _selfSplitStateBadgeShown;

        // ---- バッジ API (Shell から呼ばれる) ----

        public void PlayPlayerBadge(int handIndex, BadgeType type,
            string fallbackLabel = null, Color? fallbackColor = null, float autoHide = 0f)
        {
            // Hand 1 goes to playerHand2 only while it is assigned and active. Any other index, or
            // a hidden second hand, falls back to playerHand, so a hand-1 badge sent before the
            // split shows on the first hand.
            if (handIndex == 1 && playerHand2 != null && playerHand2.gameObject.activeSelf)
            {
                playerHand2.PlayBadge(type, fallbackLabel, fallbackColor, autoHide);
            }
            else if (playerHand != null)
            {
                playerHand.PlayBadge(type, fallbackLabel, fallbackColor, autoHide);
            }
        }

        /// <summary>プレイヤー ID 指定でバッジをハンドに張る。handIdx: 0=通常ハンド / 1=split ハンド。</summary>
        public void PlayPlayerBadgeForPlayer(int playerIdx, int handIdx, BadgeType type,
            string fallbackLabel = null, Color? fallbackColor = null, float autoHide = 0f)
        {
            // Player 0 is the local player. Every other id maps to seat playerIdx-1, so for
            // example player 2 goes to seat 1.
            if (playerIdx == 0)
            {
                PlayPlayerBadge(handIdx, type, fallbackLabel, fallbackColor, autoHide);
                return;
            }

            int seatIdx = playerIdx - 1;

            // handIdx 0 → 通常ハンド (otherSeatHands)
            if (handIdx == 0)
            {
                // An out-of-range seat is ignored. A null main view also falls through without
                // showing any badge.
                if (otherSeatHands == null || seatIdx < 0 || seatIdx >= otherSeatHands.Length) return;
                var hv = otherSeatHands[seatIdx];
                if (hv != null)
                {
                    hv.PlayBadge(type, fallbackLabel, fallbackColor, autoHide);
                    return;
                }
            }
            else
            {
                // handIdx 1 → split ハンド (otherSeatSplitHands)
                if (otherSeatSplitHands == null || seatIdx < 0 || seatIdx >= otherSeatSplitHands.Length) return;
                // Unlike the main hand, a split view that is still inactive gets no badge, so a
                // split badge sent before the split hand appears is not shown.
                var sv = otherSeatSplitHands[seatIdx];
                if (sv != null && sv.gameObject.activeSelf)
                {
                    sv.PlayBadge(type, fallbackLabel, fallbackColor, autoHide);
                }
            }
        }

        /// <summary>
        /// The badge is shown only when a dealer view is assigned; otherwise the call does nothing.
        /// </summary>
        public void PlayDealerBadge(BadgeType type,
            string fallbackLabel = null, Color? fallbackColor = null, float autoHide = 0f)
        {
            if (dealerHand != null)
                dealerHand.PlayBadge(type, fallbackLabel, fallbackColor, autoHide);
        }

        /// <summary>
        /// seatIndex is zero-based here and indexes otherSeatHands directly, so it equals
        /// playerIdx-1 in the player-id based method.
        /// </summary>
        public void PlayOtherSeatBadge(int seatIndex, BadgeType type,
            string fallbackLabel = null, Color? fallbackColor = null, float autoHide = 0f)
        {
            if (otherSeatHands == null || seatIndex < 0 || seatIndex >= otherSeatHands.Length) return;
            var hv = otherSeatHands[seatIndex];
            if (hv != null)
                hv.PlayBadge(type, fallbackLabel, fallbackColor, autoHide);
        }

        /// <summary>
        /// Like the split branch of PlayPlayerBadgeForPlayer, this skips a split view that is
        /// inactive.
        /// </summary>
        public void PlayOtherSeatSplitBadge(int seatIndex, BadgeType type,
            string fallbackLabel = null, Color? fallbackColor = null, float autoHide = 0f)
        {
            if (otherSeatSplitHands == null || seatIndex < 0 || seatIndex >= otherSeatSplitHands.Length) return;
            var hv = otherSeatSplitHands[seatIndex];
            if (hv != null && hv.gameObject.activeSelf)
                hv.PlayBadge(type, fallbackLabel, fallbackColor, autoHide);
        }

        /// <summary>
        /// Uses the same routing rule as PlayPlayerBadge: hand 1 goes to the second view only while
        /// it is active.
        /// </summary>
        public void ShowPlayerStatus(int handIndex, string label, Color color, float autoHide = 0f)
        {
            if (handIndex == 1 && playerHand2 != null && playerHand2.gameObject.activeSelf)
                playerHand2.ShowStatus(label, color, autoHide);
            else if (playerHand != null)
                playerHand.ShowStatus(label, color, autoHide);
        }

        public void ShowDealerStatus(string label, Color color, float autoHide = 0f)
        {
            if (dealerHand != null)
                dealerHand.ShowStatus(label, color, autoHide);
        }

        // ラウンド確定直後に player / player2 / dealer / other を一括で LOSE 等を出す
        public void ShowAllStatus(string label, Color color, float autoHide = 0f)
        {
            // Each hand is labeled only if it holds at least one card, so empty or unused seats
            // stay blank. Other seats' split views are not part of this pass.
            if (playerHand != null && playerHand.Cards.Count > 0)
                playerHand.ShowStatus(label, color, autoHide);
            if (playerHand2 != null && playerHand2.gameObject.activeSelf && playerHand2.Cards.Count > 0)
                playerHand2.ShowStatus(label, color, autoHide);
            if (dealerHand != null && dealerHand.Cards.Count > 0)
                dealerHand.ShowStatus(label, color, autoHide);
            if (otherSeatHands != null)
            {
                foreach (var hv in otherSeatHands)
                    if (hv != null && hv.gameObject.activeSelf && hv.Cards.Count > 0)
                        hv.ShowStatus(label, color, autoHide);
            }
        }

        /// <summary>全バッジを強制的に非表示にする。</summary>
        public void HideAllStatus()
        {
            // Unlike ShowAllStatus, this also covers other seats' split views, and it does not
            // check whether a view is active or has cards.
            if (playerHand != null) playerHand.HideStatus();
            if (playerHand2 != null) playerHand2.HideStatus();
            if (dealerHand != null) dealerHand.HideStatus();
            if (otherSeatHands != null)
                foreach (var hv in otherSeatHands)
                    if (hv != null) hv.HideStatus();
            if (otherSeatSplitHands != null)
                foreach (var hv in otherSeatSplitHands)
                    if (hv != null) hv.HideStatus();
        }

        /// <summary>
        /// role バッジ (BJ/BUST/21) だけ一掃する。
        /// BET バッジと state バッジ (THINKING/TURN END) は維持する。
        /// </summary>
        public void HideAllRoleBadges()
        {
            // Only the Role slot is hidden on every view, including inactive and split ones; the
            // other slots keep their badges.
            if (playerHand != null) playerHand.HideSlot(BadgeSlot.Role);
            if (playerHand2 != null) playerHand2.HideSlot(BadgeSlot.Role);
            if (dealerHand != null) dealerHand.HideSlot(BadgeSlot.Role);
            if (otherSeatHands != null)
                foreach (var hv in otherSeatHands)
                    if (hv != null) hv.HideSlot(BadgeSlot.Role);
            if (otherSeatSplitHands != null)
                foreach (var hv in otherSeatSplitHands)
                    if (hv != null) hv.HideSlot(BadgeSlot.Role);
        }

        /// <summary>
        /// 他席の役バッジ表示 (BJ / BUST / DRAW / 21 などの決着メッセージ用)。
        /// </summary>
        public void ShowOtherSeatStatus(int seatIndex, string label, Color color, float autoHide = 0f)
        {
            // Out-of-range seats and null views are ignored without any error.
            if (otherSeatHands == null || seatIndex < 0 || seatIndex >= otherSeatHands.Length) return;
            var hv = otherSeatHands[seatIndex];
            if (hv != null)
                hv.ShowStatus(label, color, autoHide);
        }

        // 決着後にベットを result 別のアニメで処理する。
        // handIndex: 0=手札1、1=split 手札 2。
        public void AnimatePlayerBetByResult(int handIndex, bool isWin)
        {
            // Routing is the same as for badges: hand 1 reaches playerHand2 only while it is
            // active, and anything else falls back to playerHand.
            if (handIndex == 1 && playerHand2 != null && playerHand2.gameObject.activeSelf)
                playerHand2.AnimateBetByResult(isWin);
            else if (playerHand != null)
                playerHand.AnimateBetByResult(isWin);
        }

        /// <summary>
        /// Applies to a seat's main hand only; its split hand uses
        /// AnimateOtherSeatSplitBetByResult.
        /// </summary>
        public void AnimateOtherSeatBetByResult(int seatIndex, bool isWin)
        {
            if (otherSeatHands == null || seatIndex < 0 || seatIndex >= otherSeatHands.Length) return;
            var hv = otherSeatHands[seatIndex];
            if (hv != null)
                hv.AnimateBetByResult(isWin);
        }

        /// <summary>
        /// An inactive split view is skipped, matching the split badge methods.
        /// </summary>
        public void AnimateOtherSeatSplitBetByResult(int seatIndex, bool isWin)
        {
            if (otherSeatSplitHands == null || seatIndex < 0 || seatIndex >= otherSeatSplitHands.Length) return;
            var hv = otherSeatSplitHands[seatIndex];
            if (hv != null && hv.gameObject.activeSelf)
                hv.AnimateBetByResult(isWin);
        }

        /// <summary>全 HandView のベットアンカーを元に戻す (次ラウンド準備)。</summary>
        public void ResetAllBetAnchors()
        {
            // Every assigned view is reset, whether or not it is active; ClearAll calls this as
            // its last step.
            if (playerHand != null) playerHand.ResetBetAnchor();
            if (playerHand2 != null) playerHand2.ResetBetAnchor();
            if (dealerHand != null) dealerHand.ResetBetAnchor();
            if (otherSeatHands != null)
                foreach (var hv in otherSeatHands)
                    if (hv != null) hv.ResetBetAnchor();
            if (otherSeatSplitHands != null)
                foreach (var hv in otherSeatSplitHands)
                    if (hv != null) hv.ResetBetAnchor();
        }

        /// <summary>
        /// 現在の ActiveHandIndex に合わせてカメラを焦点シフトする。
        /// </summary>
        public void SyncCameraToActiveHand()
        {
            // lastFocusedActiveHand suppresses repeat calls, so the camera moves only when the
            // active index changes. For example, going from 0 to 1 with two hands focuses hand 1,
            // and a second call while the index is still 1 returns here.
            if (session == null || focusController == null) return;
            int active = session.ActiveHandIndex;
            if (active == lastFocusedActiveHand) return;
            lastFocusedActiveHand = active;
            // With a single hand the camera returns to default instead of focusing hand 0.
            if (session.HandCount > 1)
                focusController.FocusOnHand(active);
            else
                focusController.RestoreDefault();
        }

        /// <summary>
        /// GamePlayViewController.OnPlayerActionRequested から呼ばれる。
        /// 2 手目の操作時はカメラを default に戻す。
        /// </summary>
        public void NotifyPlayerActionRequested()
        {
            // This does not update lastFocusedActiveHand, so a later SyncCameraToActiveHand with
            // the same active index will not refocus the camera.
            if (session == null || focusController == null) return;
            if (session.ActiveHandIndex == 1)
                focusController.RestoreDefault();
        }

        /// <summary>
        /// GamePlayViewController.OnExiting から呼ばれる。default に戻しフィールドをリセット。
        /// </summary>
        public void RestoreCameraDefault()
        {
            // The tracked index is reset even without a controller, so the next sync after
            // re-entry always acts.
            if (focusController != null)
                focusController.RestoreDefault();
            lastFocusedActiveHand = -1;
        }

        // ---- IGamePanel 本体 ----

        public void ClearAll()
        {
            // Views are emptied in place; only the second player view and the split views are also
            // hidden.
            if (playerHand != null) playerHand.Clear();
            // Hiding playerHand2 makes the hand-1 routing fall back to playerHand until
            // HandleHandSplit reactivates it.
            if (playerHand2 != null) { playerHand2.Clear(); playerHand2.gameObject.SetActive(false); }
            if (dealerHand != null) dealerHand.Clear();
            if (otherSeatHands != null)
                foreach (var hv in otherSeatHands)
                    if (hv != null) hv.Clear();
            if (otherSeatSplitHands != null)
                foreach (var hv in otherSeatSplitHands)
                {
                    if (hv != null) { hv.Clear(); hv.gameObject.SetActive(false); }
                }

            // カメラを default に戻す (ActiveHandIndex リセット)
            if (focusController != null) focusController.RestoreDefault();
            // -1 matches no real hand index, so the first SyncCameraToActiveHand of the next round
            // always applies focus or default.
            lastFocusedActiveHand = -1;

            // 他席 / split ハンドのバッジ・枚数トラッキングをリセット
            if (_otherSeatLastHandCounts != null)
                for (int i = 0; i < _otherSeatLastHandCounts.Length; i++) _otherSeatLastHandCounts[i] = 0;
            // A zero count means the next UpdateOtherSeats rebuilds any seat that already has
            // cards.
            if (_otherSeatLastSplitCounts != null)
                for (int i = 0; i < _otherSeatLastSplitCounts.Length; i++) _otherSeatLastSplitCounts[i] = 0;
            // Zero is the code for no badge, so Update plays again only the badges that the
            // current state produces.
            if (_otherSeatBadgeShown != null)
                for (int i = 0; i < _otherSeatBadgeShown.Length; i++) _otherSeatBadgeShown[i] = 0;
            if (_otherSeatSplitBadgeShown != null)
                for (int i = 0; i < _otherSeatSplitBadgeShown.Length; i++) _otherSeatSplitBadgeShown[i] = 0;
            // A null id matches an empty seat. An occupied seat then counts as a new occupant on
            // the next frame, which only re-zeroes its codes.
            if (_otherSeatLastSessionIds != null)
                for (int i = 0; i < _otherSeatLastSessionIds.Length; i++) _otherSeatLastSessionIds[i] = null;
            // Both local hand codes return to none, so a turn-end badge can play again next round.
            _selfStateBadgeShown = 0;
            _selfSplitStateBadgeShown = 0;

            // 前ラウンドで動かしたベットアンカーを次ラウンド用に戻す
            ResetAllBetAnchors();
        }

        /// <summary>
        /// 決着後に player / player2 / dealer / 他席 (通常 + split) の残カードを
        /// カメラから見て画面右方向へスライドさせ、表示から外す。
        /// 移動方向は Camera.main.transform.right (カメラが無ければ Vector3.right)。
        /// </summary>
        /// <returns>全カードが動き終わるまでの推定秒数 (stagger 込みの最大値)。
        /// 対象カードが無かった場合は 0 を返す。</returns>
        public float SweepAllCardsOut()
        {
            // Camera.main is read on each call; without a main camera the cards move along world
            // +X.
            var cam = Camera.main;
            Vector3 dir = (cam != null) ? cam.transform.right : Vector3.right;
            // order counts cards across all hands, so the stagger continues from one hand into the
            // next instead of restarting at each hand.
            int order = 0;
            float longest = 0f;

            // The sweep order is player, second player hand, dealer, other seats, then their split
            // hands, and this order sets each card's delay. playerHand and dealerHand are swept
            // whenever they are assigned, without the active check the other views get.
            SweepHandCards(playerHand, dir, ref order, ref longest);
            if (playerHand2 != null && playerHand2.gameObject.activeSelf)
                SweepHandCards(playerHand2, dir, ref order, ref longest);
            SweepHandCards(dealerHand, dir, ref order, ref longest);
            if (otherSeatHands != null)
                foreach (var hv in otherSeatHands)
                    if (hv != null && hv.gameObject.activeSelf)
                        SweepHandCards(hv, dir, ref order, ref longest);
            if (otherSeatSplitHands != null)
                foreach (var hv in otherSeatSplitHands)
                    if (hv != null && hv.gameObject.activeSelf)
                        SweepHandCards(hv, dir, ref order, ref longest);

            // longest は (最終 delay) + duration のピーク。Sweep 対象が無かった場合は 0。
            return longest;
        }

        /// <summary>
        /// 1 つの HandView の Cards を順に dir へ DOMove する。
        /// cardSweepStagger > 0 なら後のカードほど開始が遅れる。
        /// </summary>
        private void SweepHandCards(HandView hv, Vector3 dir, ref int order, ref float longest)
        {
            // A null hand leaves order and longest unchanged, so the next hand's stagger continues
            // where the last one stopped.
            if (hv == null) return;
            foreach (var card in hv.Cards)
            {
                if (card == null) continue;
                var t = card.transform;
                // For example, with a stagger of 0.04 and a duration of 0.45, the fifth card
                // overall (order 4) starts at 0.16 s and arrives at 0.61 s.
                float delay = order * cardSweepStagger;
                // The target is computed from the card's current position. SetLink ties the tween
                // to the card's GameObject, so DOTween kills the tween if that object is
                // destroyed.
                t.DOMove(t.position + dir * cardSweepDistance, cardSweepDuration, false)
                    .SetDelay(delay)
                    .SetEase(cardSweepEase)
                    .SetLink(card.gameObject);
                // 最長延を更新 (末尾カードのピーク)。
                float arriveEnd = delay + cardSweepDuration;
                // longest ends up as the latest arrival over all cards, which is the value
                // SweepAllCardsOut returns; with no cards it stays 0.
                if (arriveEnd > longest) longest = arriveEnd;

                // order advances only for non-null cards, so skipped entries add no delay.
                order++;
            }

            // カードはここでは Destroy しない。
        }

        /// <summary>
        /// 引いたカードを引いた人の HandView に追加描画。
        /// Split 時は playerHand (handIndex=0) / playerHand2 (handIndex=1) を振り分ける。
        /// </summary>
        public void RevealPlayerCard(Card card, int playerIdx, int handIdx, System.Action onSettled = null)
        {
            if (playerIdx == 0)
            {
                // 自分: handIdx で手札を振り分ける
                HandView targetHv = handIdx == 1 && playerHand2 != null ? playerHand2 : playerHand;
                // Any handIdx other than 1 targets playerHand, and hand 1 uses playerHand2
                // whenever it is assigned. If neither view is assigned, onSettled is not invoked
                // in this branch.
                if (targetHv != null) targetHv.AddCard(card, faceUp: true, onSettled: onSettled);
            }
            else
            {
                // 他席: playerIdx 1..3 → otherSeatHands[0..2]
                // handIdx 0 = 通常ハンド (otherSeatHands), handIdx 1 = split ハンド (otherSeatSplitHands)
                int seatIdx = playerIdx - 1;
                HandView targetView = null;

                // Only handIdx 0 selects the main view; any index of 1 or higher selects the
                // seat's split view.
                if (handIdx == 0 && otherSeatHands != null && seatIdx >= 0 && seatIdx < otherSeatHands.Length)
                {
                    targetView = otherSeatHands[seatIdx];
                }
                else if (handIdx >= 1 && otherSeatSplitHands != null && seatIdx >= 0 && seatIdx < otherSeatSplitHands.Length)
                {
                    targetView = otherSeatSplitHands[seatIdx];
                    // split ハンドが UpdateOtherSeats で有効化されていなくても AddCard 時に有効化
                    if (targetView != null && !targetView.gameObject.activeSelf)
                        targetView.gameObject.SetActive(true);
                }

                // When no view matches, onSettled is still invoked right away, so a caller waiting
                // on the card animation can continue.
                if (targetView != null) targetView.AddCard(card, faceUp: true, onSettled: onSettled);
                else onSettled?.Invoke();
            }
        }

        /// <summary>ディーラーにカードを追加。顔下げの場合はあとで RevealHole で開く。</summary>
        public void RevealDealerCard(Card card, bool faceUp, System.Action onSettled = null)
        {
            // When no dealer view is assigned, onSettled is not invoked.
            if (dealerHand != null) dealerHand.AddCard(card, faceUp, onSettled);
        }

        /// <summary>ディーラーのホールカード (顔下げ) を開く。</summary>
        public void RevealDealerHole(System.Action onComplete = null)
        {
            // Without a dealer view the callback fires immediately, so a sequence waiting for the
            // reveal is not left hanging.
            if (dealerHand != null) dealerHand.RevealHole(onComplete);
            else onComplete?.Invoke();
        }

        // ================================================================
        // Monobehaviour
        // ================================================================

        private void Update()
        {
            // Each frame runs in a fixed order: seat rebuild, seat-change detection, other-seat
            // badges, local turn-end badges, bet labels, then totals.
            if (session == null) return;

            // 他席カードの差分検出 + Clear/再構築
            UpdateOtherSeats();

            // ---- 他席着座交替の検出 ----
            // 他席スロットで SessionId が前回から変わったら、そのハンドの
            // _otherSeatBadgeShown / _otherSeatSplitBadgeShown を 0 に戻し、
            // 次の差分検出ステップでバッジを付け直させる。
            if (otherSeatHands != null)
            {
                // The code arrays are reallocated whenever their length differs from the inspector
                // arrays. Reallocation fills them with zeros, which means no badge is shown.
                int seatCount = otherSeatHands.Length;
                if (_otherSeatBadgeShown == null || _otherSeatBadgeShown.Length != seatCount)
                    _otherSeatBadgeShown = new int[seatCount];
                int splitSeatCount = otherSeatSplitHands != null ? otherSeatSplitHands.Length : 0;
                if (_otherSeatSplitBadgeShown == null || _otherSeatSplitBadgeShown.Length != splitSeatCount)
                    _otherSeatSplitBadgeShown = new int[splitSeatCount];
                if (_otherSeatLastSessionIds == null || _otherSeatLastSessionIds.Length != seatCount)
                    _otherSeatLastSessionIds = new string[seatCount];

                var peersNow = session.OtherPlayers;
                for (int k = 0; k < seatCount; k++)
                {
                    // Slots beyond the current peer list get a null id, so a seat that empties
                    // also counts as a change.
                    string curId = (peersNow != null && k < peersNow.Count) ? peersNow[k].SessionId : null;
                    // A changed id zeroes both codes for that seat, so the badge pass below
                    // compares against no badge and plays whatever the new occupant's state calls
                    // for.
                    if (curId != _otherSeatLastSessionIds[k])
                    {
                        _otherSeatBadgeShown[k] = 0;
                        if (k < splitSeatCount) _otherSeatSplitBadgeShown[k] = 0;
                        _otherSeatLastSessionIds[k] = curId;
                    }
                }

                // ---- 他席ハンド role / state バッジ差分検出 ----
                bool seatsInRound = session.CurrentPhase == RoundPhase.RoundStart;

                // peers[i] is assumed to belong to seat i, the same index used for the views.
                var peers = session.OtherPlayers;
                for (int i = 0; i < seatCount; i++)
                {
                    var hv = otherSeatHands[i];
                    if (hv == null) continue;

                    // The role codes are 3 for bust and 4 for a total of 21 reached with three or
                    // more cards. The state codes are 1 for thinking and 2 for turn end.
                    int roleBadge = 0;
                    int stateBadge = 0;
                    if (peers != null && i < peers.Count)
                    {
                        var peer = peers[i];
                        int cnt = peer.Hand.Cards.Count;
                        int total = peer.Hand.Total;

                        bool resolved = peer.RoundResult != RoundResult.None;

                        // With fewer than two cards both codes stay 0. A two-card 21 gets no role
                        // badge here.
                        if (cnt >= 2)
                        {
                            if (peer.IsBust) roleBadge = 3;
                            else if (cnt >= 3 && total == 21) roleBadge = 4;

                            // State badges apply only until a round result arrives. Bust or
                            // standing gives turn end; otherwise thinking is shown only while the
                            // phase is RoundStart.
                            if (!resolved)
                            {
                                if (peer.IsBust || peer.IsStanding) stateBadge = 2;
                                else if (seatsInRound) stateBadge = 1;
                            }
                        }
                    }

                    // For example, a bust peer without a result gives 3*10+2=32. Once the result
                    // is set the code becomes 30, and only the state slot changes.
                    int badge = roleBadge * 10 + stateBadge;
                    if (badge == _otherSeatBadgeShown[i]) continue;
                    int prev = _otherSeatBadgeShown[i];
                    int prevRole = prev / 10;
                    int prevState = prev % 10;

                    // The role slot is touched only when its digit changed, so an unchanged role
                    // badge is not replayed when only the state changes.
                    if (roleBadge != prevRole)
                    {
                        if (roleBadge == 3) hv.PlayBadge(BadgeType.Bust, "バースト", new Color(1f, 0.4f, 0.4f));
                        else if (roleBadge == 4) hv.PlayBadge(BadgeType.Nice21, "ナイス21", new Color(0.3f, 1f, 0.7f));
                        else hv.HideSlot(BadgeSlot.Role);
                    }
                    // A state of 0 hides just the State slot and leaves the role badge in place.
                    if (stateBadge != prevState)
                    {
                        if (stateBadge == 1) hv.PlayBadge(BadgeType.Thinking);
                        else if (stateBadge == 2) hv.PlayBadge(BadgeType.TurnEnd);
                        else hv.HideSlot(BadgeSlot.State);
                    }

                    // The code is stored after both slots are updated, and the next frame compares
                    // against it.
                    _otherSeatBadgeShown[i] = badge;
                }

                // ---- 他席 split ハンドのバッジ差分検出 ----
                for (int i = 0; i < splitSeatCount; i++)
                {
                    // splitSeatCount follows otherSeatSplitHands and can differ from seatCount; a
                    // missing peer or a peer without a split gives code 0.
                    var svSplit = otherSeatSplitHands[i];
                    if (svSplit == null) continue;

                    int roleBadgeSplit = 0;
                    int stateBadgeSplit = 0;
                    if (peers != null && i < peers.Count)
                    {
                        var peerForSplit = peers[i];
                        // A peer without a split keeps both codes at 0, which hides any badge left
                        // over from an earlier split.
                        if (peerForSplit.HasSplit)
                        {
                            int cnt = peerForSplit.SplitHand.Cards.Count;
                            int total = peerForSplit.SplitHand.Total;
                            bool resolved = peerForSplit.SplitRoundResult != RoundResult.None;

                            if (cnt >= 2)
                            {
                                if (peerForSplit.SplitIsBust) roleBadgeSplit = 3;
                                else if (cnt >= 3 && total == 21) roleBadgeSplit = 4;

                                if (!resolved)
                                {
                                    if (peerForSplit.SplitIsBust || peerForSplit.SplitIsStanding) stateBadgeSplit = 2;
                                    else if (seatsInRound) stateBadgeSplit = 1;
                                }
                            }
                        }
                    }

                    // The split hand uses the same role*10+state encoding and the same comparison
                    // as the main-hand loop above.
                    int badgeSplit = roleBadgeSplit * 10 + stateBadgeSplit;
                    if (badgeSplit == _otherSeatSplitBadgeShown[i]) continue;
                    int prevSplit = _otherSeatSplitBadgeShown[i];
                    int prevSplitRole = prevSplit / 10;
                    int prevSplitState = prevSplit % 10;

                    if (roleBadgeSplit != prevSplitRole)
                    {
                        if (roleBadgeSplit == 3) svSplit.PlayBadge(BadgeType.Bust, "バースト", new Color(1f, 0.4f, 0.4f));
                        else if (roleBadgeSplit == 4) svSplit.PlayBadge(BadgeType.Nice21, "ナイス21", new Color(0.3f, 1f, 0.7f));
                        else svSplit.HideSlot(BadgeSlot.Role);
                    }
                    if (stateBadgeSplit != prevSplitState)
                    {
                        if (stateBadgeSplit == 1) svSplit.PlayBadge(BadgeType.Thinking);
                        else if (stateBadgeSplit == 2) svSplit.PlayBadge(BadgeType.TurnEnd);
                        else svSplit.HideSlot(BadgeSlot.State);
                    }

                    _otherSeatSplitBadgeShown[i] = badgeSplit;
                }
            }

            // inRound is true only in PlayerTurn, DealerTurn or Payout; in every other phase the
            // local turn-end badges are cleared.
            bool inRound = session.Phase == GamePhase.PlayerTurn
                        || session.Phase == GamePhase.DealerTurn
                        || session.Phase == GamePhase.Payout;

            // ============================================================
            // 自分ハンド (Player / Player2) の state バッジ。Idle / Thinking は設けない。
            // ============================================================
            // ラウンド中の hand は standing or bust が確定したら TurnEnd を 1 回だけ出す。
            bool selfInRound = (session.CurrentBet > 0 && session.Player != null) && inRound;
            // Local hands use only code 2, for standing or bust while unresolved; there is no
            // thinking state for them.
            int selfBadge = 0;  // 0=None / 2=TurnEnd

            if (selfInRound)
            {
                // Hand 0 needs a result of None plus either the session's standing flag for hand 0
                // or the player's bust flag.
                if (session.GetHandResult(0) == RoundResult.None
                    && (session.IsHandStanding(0) || session.Player.IsBust))
                    selfBadge = 2;
            }

            // This acts only on a change, so TurnEnd plays once when a hand stands or busts, and
            // hides when the result arrives or the round ends.
            if (selfBadge != _selfStateBadgeShown)
            {
                if (playerHand != null)
                {
                    if (selfBadge == 2) playerHand.PlayBadge(BadgeType.TurnEnd);
                    else playerHand.HideSlot(BadgeSlot.State);
                }
                // The code is recorded even when playerHand is null, so the badge is not retried
                // later.
                _selfStateBadgeShown = selfBadge;
            }

            int selfSplitBadge = 0;  // 0=None / 2=TurnEnd
            // A second hand exists only when HandCount is above 1; otherwise the split code stays
            // 0.
            bool hasSplit = session.HandCount > 1;
            if (selfInRound && hasSplit)
            {
                RoundResult r2 = session.GetHandResult(1);
                bool split2Resolved = r2 != RoundResult.None;
                // Hand 1 is read through GetHand(1) and is skipped if it is null, unlike hand 0
                // which reads Player.IsBust.
                Hand hand2 = session.GetHand(1);
                if (!split2Resolved && hand2 != null)
                {
                    bool bust2 = hand2.IsBust;
                    if (session.IsHandStanding(1) || bust2)
                        selfSplitBadge = 2;
                }
            }

            if (selfSplitBadge != _selfSplitStateBadgeShown)
            {
                // The code is recorded even while playerHand2 is hidden, so the badge plays only
                // on a later change of the code.
                if (playerHand2 != null && playerHand2.gameObject.activeSelf)
                {
                    if (selfSplitBadge == 2) playerHand2.PlayBadge(BadgeType.TurnEnd);
                    else playerHand2.HideSlot(BadgeSlot.State);
                }
                _selfSplitStateBadgeShown = selfSplitBadge;
            }

            // ベット金額表示も毎フレーム更新
            UpdatePlayerBetDisplay();

            // Total 表示も毎フレーム更新 (ヒット後 / スタンド後を即時反映)
            UpdateTotalDisplays();
        }

        /// <summary>
        /// Bets are read from the session each frame, so the labels follow any change without
        /// events; the second hand is updated only while active.
        /// </summary>
        private void UpdatePlayerBetDisplay()
        {
            // プレイヤー / プレイヤー2 のベット額を表示する。
            if (playerHand != null) playerHand.SetBet(BetForHand(0));
            if (playerHand2 != null && playerHand2.gameObject.activeSelf)
                playerHand2.SetBet(BetForHand(1));
        }

        /// <summary>全 HandView の Total ラベルを表向きカードだけのスコアで更新する。
        /// ホールカード未公開中は HandView.ComputeFaceUpTotal() で表向きスコアを見せ、
        /// 相手のホールを推測させない。
        /// プレイヤー / ディーラー / 他席 (メイン + Split) が対象。</summary>
        private void UpdateTotalDisplays()
        {
            // Every frame recomputes from the face-up cards in each view, so a dealer hole card
            // does not count toward the shown total until it is revealed.
            if (playerHand != null) playerHand.SetTotal(playerHand.ComputeFaceUpTotal());
            if (playerHand2 != null && playerHand2.gameObject.activeSelf)
                playerHand2.SetTotal(playerHand2.ComputeFaceUpTotal());
            // The dealer total is refreshed whenever the dealer view is assigned; there is no
            // active check.
            if (dealerHand != null) dealerHand.SetTotal(dealerHand.ComputeFaceUpTotal());
            if (otherSeatHands != null)
            {
                foreach (var hv in otherSeatHands)
                {
                    // Inactive seat views are skipped, so hidden seats keep their last total.
                    if (hv == null || !hv.gameObject.activeSelf) continue;
                    hv.SetTotal(hv.ComputeFaceUpTotal());
                }
            }
            if (otherSeatSplitHands != null)
            {
                foreach (var hv in otherSeatSplitHands)
                {
                    if (hv == null || !hv.gameObject.activeSelf) continue;
                    hv.SetTotal(hv.ComputeFaceUpTotal());
                }
            }
        }

        /// <summary>
        /// 手札 idx のベット額 (session.GetHandBet)。
        /// </summary>
        private int BetForHand(int idx) => session.GetHandBet(idx);

        /// <summary>IGameSession.OtherPlayers から差分検出、カード Clear + 再構築。</summary>
        private void UpdateOtherSeats()
        {
            // Without seat roots no seat is updated at all: no text, no cards and no split views.
            if (otherSeatRoots == null) return;
            var others = session.OtherPlayers;
            // The loop runs over every root. Roots with an index past the peer count are hidden,
            // and their views keep their cards until ClearAll.
            int rootCount = otherSeatRoots.Length;

            // ハンド数に合わせて tracking 配列を確保
            if (_otherSeatLastHandCounts == null && otherSeatHands != null)
                _otherSeatLastHandCounts = new int[otherSeatHands.Length];
            // Each tracking array is allocated once, with the length of its view array at the
            // first call.
            if (_otherSeatLastSplitCounts == null && otherSeatSplitHands != null)
                _otherSeatLastSplitCounts = new int[otherSeatSplitHands.Length];

            for (int i = 0; i < rootCount; i++)
            {
                // A seat is shown only while a peer exists at that index; for example, with two
                // peers, roots 0 and 1 are active and root 2 is hidden.
                bool shouldShow = i < others.Count;
                if (otherSeatRoots[i] != null)
                    otherSeatRoots[i].SetActive(shouldShow);

                if (!shouldShow) continue;

                // ---- 名前 / チップ / BET テキスト更新 ----
                var p = others[i];

                if (otherSeatNameTexts != null && i < otherSeatNameTexts.Length && otherSeatNameTexts[i] != null)
                    otherSeatNameTexts[i].text = p.Name;

                if (otherSeatChipsTexts != null && i < otherSeatChipsTexts.Length && otherSeatChipsTexts[i] != null)
                    otherSeatChipsTexts[i].text = $"{p.Chips}pt";

                // A zero or negative bet clears the label instead of showing "BET 0".
                if (otherSeatBetTexts != null && i < otherSeatBetTexts.Length && otherSeatBetTexts[i] != null)
                    otherSeatBetTexts[i].text = p.CurrentBet > 0 ? $"BET {p.CurrentBet}" : "";

                // ---- カード再構築 (handview) ----
                if (otherSeatHands != null && i < otherSeatHands.Length && otherSeatHands[i] != null)
                {
                    var hv = otherSeatHands[i];
                    int targetCount = p.Hand.Cards.Count;
                    // When the tracking array has no slot for this seat, -1 is used. Since -1
                    // never equals a real count, such a seat is rebuilt on every visit.
                    int lastCount = _otherSeatLastHandCounts != null && i < _otherSeatLastHandCounts.Length
                        ? _otherSeatLastHandCounts[i] : -1;

                    // Only a count change triggers a rebuild. For example, going from 2 to 3 cards
                    // clears the view and adds all three face up, so changes that keep the same
                    // count are not redrawn.
                    if (lastCount != targetCount)
                    {
                        Debug.Log($"[BJ/Diag] OtherSeat[{i}] count change: last={lastCount} target={targetCount}");
                        hv.Clear();
                        foreach (var card in p.Hand.Cards)
                            hv.AddCard(card, faceUp: true);
                        if (_otherSeatLastHandCounts != null && i < _otherSeatLastHandCounts.Length)
                            _otherSeatLastHandCounts[i] = targetCount;
                    }

                    // The bet is pushed every frame, whether or not the cards changed.
                    hv.SetBet(p.CurrentBet);
                }

                // ---- SPLIT ハンド描画 (otherSeatSplitHands) ----
                if (otherSeatSplitHands != null && i < otherSeatSplitHands.Length && otherSeatSplitHands[i] != null)
                {
                    var sv = otherSeatSplitHands[i];
                    // The split view is activated before drawing, so AddCard runs on an active
                    // object.
                    if (p.HasSplit)
                    {
                        if (!sv.gameObject.activeSelf) sv.gameObject.SetActive(true);

                        int splitTarget = p.SplitHand.Cards.Count;
                        int splitLast = _otherSeatLastSplitCounts != null && i < _otherSeatLastSplitCounts.Length
                            ? _otherSeatLastSplitCounts[i] : -1;

                        // This is the same count comparison as for the main hand, using the split
                        // count; -1 again forces a rebuild.
                        if (splitLast != splitTarget)
                        {
                            sv.Clear();
                            foreach (var card in p.SplitHand.Cards)
                                sv.AddCard(card, faceUp: true);
                            if (_otherSeatLastSplitCounts != null && i < _otherSeatLastSplitCounts.Length)
                                _otherSeatLastSplitCounts[i] = splitTarget;
                        }

                        // The split hand shows its own bet, SplitBet, rather than the seat's main
                        // bet.
                        sv.SetBet(p.SplitBet);
                    }
                    else if (sv.gameObject.activeSelf)
                    {
                        // Once the peer no longer has a split, the view is emptied, its bet is
                        // zeroed and it is hidden once. Resetting the count makes a later split
                        // rebuild from scratch.
                        sv.Clear();
                        sv.SetBet(0);
                        sv.gameObject.SetActive(false);
                        if (_otherSeatLastSplitCounts != null && i < _otherSeatLastSplitCounts.Length)
                            _otherSeatLastSplitCounts[i] = 0;
                    }
                }
            }
        }

        /// <summary>IGameSession を保持する。</summary>
        public void Bind(IGameSession session)
        {
            // Calling Unbind first keeps a single session reference when Bind is called again
            // without an Unbind in between.
            Unbind();
            this.session = session;
        }

        public void Unbind()
        {
            session = null;
        }

        /// <summary>
        /// Dropping the session on destroy makes Update-style polling stop using it.
        /// </summary>
        private void OnDestroy()
        {
            Unbind();
        }

        // ---- Split 処理 ----

        /// <summary>
        /// ハンドが 2 手に分割されたことを受けて呼ばれる。
        /// playerHand / playerHand2 をセッションのハンド 0 / 1 で再描画する。
        /// </summary>
        public void HandleHandSplit(int playerIdx)
        {
            // Only the local player is handled here; other seats' splits are drawn by
            // UpdateOtherSeats from the peer data.
            if (playerIdx == 0)
            {
                if (playerHand != null && session != null)
                {
                    playerHand.Clear();
                    // 現在 session のハンド 0 を再描画
                    var h0 = session.GetHand(0);
                    if (h0 != null)
                        foreach (var card in h0.Cards)
                            playerHand.AddCard(card, faceUp: true);
                }
                if (playerHand2 != null)
                {
                    // playerHand2 is activated before it is redrawn, so the routing methods start
                    // sending hand 1 to it from this point on.
                    playerHand2.gameObject.SetActive(true);
                    playerHand2.Clear();
                    var h1 = session.GetHand(1);
                    if (h1 != null)
                        foreach (var card in h1.Cards)
                            playerHand2.AddCard(card, faceUp: true);
                }
            }
        }

        /// <summary>
        /// The last active hand index the camera was synced to; -1 means none, which forces the
        /// next sync to act.
        /// </summary>
        private int lastFocusedActiveHand = -1;

        // ----------------------------------------------------------------
        // Sweep アニメパラメータ (inspector 調整可)
        // ----------------------------------------------------------------

        [Header("Card Sweep (決着後の右はけ演出, 2026-06-13)")]
        [Tooltip("決着後に全カードをはけさせる移動距離 (world 単位)。カメラの right 方向 = 画面右へ移動する。")]
        [SerializeField] private float cardSweepDistance = 1.2f;
        /// <summary>
        /// The last card's delay plus this duration gives the value returned by SweepAllCardsOut.
        /// </summary>
        [Tooltip("カード 1 枚の sweep 移動時間 (秒)。")]
        [SerializeField] private float cardSweepDuration = 0.45f;
        /// <summary>
        /// The delay grows with the card's position across all hands, not within each hand; for
        /// example, 10 cards at 0.04 gives the last card a delay of 0.36 s.
        /// </summary>
        [Tooltip("カード間の開始 stagger (秒)。0 で全カード一斉に動く。")]
        [SerializeField] private float cardSweepStagger = 0.04f;
        /// <summary>
        /// The same ease is applied to every card tween created by SweepHandCards.
        /// </summary>
        [Tooltip("sweep 移動の Ease (DOTween)。InQuad = 加速しながら退場。")]
        [SerializeField] private Ease cardSweepEase = Ease.InQuad;
    }
}
