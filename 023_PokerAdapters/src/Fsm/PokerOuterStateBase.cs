/*
 * Defines the handlers every Poker outer state can override; PokerPresentationFsm calls them on
 * whichever outer is current and passes itself as fsm. Each handler is an empty virtual, so a
 * derived outer overrides only the events it cares about and the rest are dropped without effect.
 * Most handlers mirror an event struct on the bus, often as Begin/End pairs. DealStart,
 * DealSeatComplete, RevealComplete, BustOutComplete, PotChainStart and the pot, actor and bet
 * changes are instead reached through the fsm's public OnRaw* and Notify* methods.
 */
using Minigame.Shell.Fsm;
using Poker.Logic;

namespace Poker.Adapters.Fsm
{
    /// <summary>
    /// Poker 用 Outer 基底 (<see cref="OuterStateBase{TFsm, TPhase}"/> 派生)。
    /// 各 handler の default は何もしない。
    /// </summary>
    public abstract class PokerOuterStateBase : OuterStateBase<PokerPresentationFsm, RoundPhase>
    {
        /// <summary>配札 1 枚の演出終了直後。</summary>
        public virtual void OnDealCardEnd(PokerPresentationFsm fsm, int seat, int handIdx) { }
        /// <summary>配札フェーズ全体終了。</summary>
        public virtual void OnDealEnd(PokerPresentationFsm fsm) { }

        // ★配線追加: カード animation state machine 系
        public virtual void OnDealStart(PokerPresentationFsm fsm, int[] activeSeats) { }
        /// <summary>
        /// Reached only through NotifyDealSeatComplete, once for each call the caller makes with a
        /// seat, not from a bus subscription.
        /// </summary>
        public virtual void OnDealSeatComplete(PokerPresentationFsm fsm, int seat) { }

        // Draw クエリ応答 (入力 stream)
        public virtual void OnDrawSelectEnd(PokerPresentationFsm fsm, int seat, byte finalMask) { }
        /// <summary>
        /// The discard and replace end events carry only the seat; the chosen card mask arrives
        /// earlier with OnDrawSelectEnd as finalMask.
        /// </summary>
        public virtual void OnDrawDiscardEnd(PokerPresentationFsm fsm, int seat) { }
        public virtual void OnDrawReplaceEnd(PokerPresentationFsm fsm, int seat) { }

        // 派生通知 (入力 stream)
        public virtual void OnPotChanged(PokerPresentationFsm fsm, int pot) { }
        /// <summary>
        /// prev and next are actor seat indices and mySeat is the local seat; the fsm replaces a
        /// null decision id or type with an empty string before calling, so overrides receive
        /// non-null strings.
        /// </summary>
        public virtual void OnCurrentActorChange(PokerPresentationFsm fsm, int prev, int next, int mySeat, string newActorDecisionId, string newActorDecisionType) { }
        public virtual void OnTableCurrentBetChange(PokerPresentationFsm fsm, int prev, int next) { }
        public virtual void OnPlayerCurrentBetChange(PokerPresentationFsm fsm, int seat, int prev, int next) { }

        // Phase atom query 応答 (入力 stream)
        public virtual void OnRevealEnd(PokerPresentationFsm fsm, int seat) { }
        /// <summary>手役 reveal 完了。desc は手役の説明文。</summary>
        public virtual void OnRevealComplete(PokerPresentationFsm fsm, int seat, HandRanking rank, string desc) { }
        public virtual void OnShowdownEnd(PokerPresentationFsm fsm) { }

        // Winning 子軸 (入力 stream)
        public virtual void OnChipsToWinnerBegin(PokerPresentationFsm fsm) { }
        /// <summary>
        /// Both ChipsToWinner handlers take no payload beyond fsm, since the bus events are
        /// forwarded without reading their fields.
        /// </summary>
        public virtual void OnChipsToWinnerEnd(PokerPresentationFsm fsm) { }

        // ★配線追加: pot 切り分け chain (入力 stream)
        public virtual void OnPotChainStart(PokerPresentationFsm fsm) { }

        // ★配線追加: bust-out 演出全体軸
        public virtual void OnBustOutBegin(PokerPresentationFsm fsm, int seat) { }
        /// <summary>
        /// OnBustOutEnd is driven by the BustOutEnd bus event, while OnBustOutComplete is reached
        /// only through NotifyBustOutComplete, so the two are separate paths for one seat.
        /// </summary>
        public virtual void OnBustOutEnd(PokerPresentationFsm fsm, int seat) { }
        public virtual void OnBustOutComplete(PokerPresentationFsm fsm, int seat) { }

        // ★配線追加: 詳細 phase atomic event (入力 stream)
        public virtual void OnStartIntroBegin(PokerPresentationFsm fsm) { }
        /// <summary>
        /// From here on, each handler is forwarded one to one from the bus event of the same name.
        /// The fsm forwards each event as it arrives and does not pair a Begin with its End, so an
        /// override that tracks pairs must cope with an End arriving on its own.
        /// </summary>
        public virtual void OnStartIntroEnd(PokerPresentationFsm fsm) { }
        public virtual void OnPreDealDelayBegin(PokerPresentationFsm fsm) { }
        public virtual void OnPreDealDelayEnd(PokerPresentationFsm fsm) { }
        public virtual void OnDealBegin(PokerPresentationFsm fsm) { }
        public virtual void OnPostDealDelayBegin(PokerPresentationFsm fsm) { }
        public virtual void OnPostDealDelayEnd(PokerPresentationFsm fsm) { }
        public virtual void OnCardSelectIntroBegin(PokerPresentationFsm fsm) { }
        public virtual void OnCardSelectIntroEnd(PokerPresentationFsm fsm) { }
        public virtual void OnDrawButtonRevealBegin(PokerPresentationFsm fsm) { }
        public virtual void OnDrawButtonRevealEnd(PokerPresentationFsm fsm) { }
        public virtual void OnDrawSelectBegin(PokerPresentationFsm fsm, int seat) { }
        public virtual void OnDrawDiscardBegin(PokerPresentationFsm fsm, int seat) { }
        public virtual void OnDrawReplaceBegin(PokerPresentationFsm fsm, int seat) { }
        public virtual void OnBetTimeIntroBegin(PokerPresentationFsm fsm) { }
        public virtual void OnBetTimeIntroEnd(PokerPresentationFsm fsm) { }
        public virtual void OnBetButtonRevealBegin(PokerPresentationFsm fsm) { }
        public virtual void OnBetButtonRevealEnd(PokerPresentationFsm fsm) { }
        /// <summary>
        /// seat and amount are passed unchanged from the ChipPlaceAnim event, on both Begin and
        /// End.
        /// </summary>
        public virtual void OnChipPlaceAnimBegin(PokerPresentationFsm fsm, int seat, int amount) { }
        public virtual void OnChipPlaceAnimEnd(PokerPresentationFsm fsm, int seat, int amount) { }
        public virtual void OnDuelBadgeBegin(PokerPresentationFsm fsm) { }
        public virtual void OnDuelBadgeEnd(PokerPresentationFsm fsm) { }
        public virtual void OnPreHandRankDelayBegin(PokerPresentationFsm fsm) { }
        public virtual void OnPreHandRankDelayEnd(PokerPresentationFsm fsm) { }
        public virtual void OnHandRankRevealBegin(PokerPresentationFsm fsm) { }
        public virtual void OnHandRankRevealEnd(PokerPresentationFsm fsm) { }
        public virtual void OnPreWinLoseDelayBegin(PokerPresentationFsm fsm) { }
        public virtual void OnPreWinLoseDelayEnd(PokerPresentationFsm fsm) { }
        public virtual void OnWinLoseRevealBegin(PokerPresentationFsm fsm) { }
        public virtual void OnWinLoseRevealEnd(PokerPresentationFsm fsm) { }
        public virtual void OnPreChipMoveDelayBegin(PokerPresentationFsm fsm) { }
        public virtual void OnPreChipMoveDelayEnd(PokerPresentationFsm fsm) { }
    }
}
