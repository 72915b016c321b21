/*
 * Defines the keys the Baccarat event bus uses, grouped into outer phase boundaries, Begin/End
 * pairs, player intent, server broadcasts and deal-queue state. No member has an explicit value,
 * so each is numbered by its position, and inserting or reordering a key renumbers every key after
 * it.
 */
using FenmeLia.Shared.Views;
using Minigame.Shell.Boundary;

namespace Baccarat.Adapters
{
    /// <summary>
    /// Baccarat の EventBus で使うイベントキー。
    /// </summary>
    public enum BaccaratEventKey
    {
        // ── Outer phase boundaries ──
        RoundBegin,
        RoundEnd,
        PhaseEnter,
        PhaseExit,

        // ── Outer Begin/End pairs (paired policy) ──
        MatchingDisplayBegin,         MatchingDisplayEnd,
        /// <summary>
        /// Each line holds a Begin key followed by its End key, so the End of a pair is always
        /// numbered one above its Begin.
        /// </summary>
        BetTimeIntroBegin,            BetTimeIntroEnd,
        BetButtonRevealBegin,         BetButtonRevealEnd,
        BetAcceptingBegin,            BetAcceptingEnd,
        BetPlaceBegin,                BetPlaceEnd,
        BetUndoBegin,                 BetUndoEnd,
        ChipPlaceAnimBegin,           ChipPlaceAnimEnd,
        BetCloseBegin,                BetCloseEnd,
        BetSummaryBegin,              BetSummaryEnd,
        DealBegin,                    DealEnd,
        ShoeIntroBegin,               ShoeIntroEnd,
        DealCardBegin,                DealCardEnd,
        CardFlipBegin,                CardFlipEnd,
        DramaWaitBegin,               DramaWaitEnd,
        DuelBadgeBegin,               DuelBadgeEnd,
        CardRevealBegin,              CardRevealEnd,
        CardSettleBegin,              CardSettleEnd,
        NaturalCheckBegin,            NaturalCheckEnd,
        PlayerThirdCheckBegin,        PlayerThirdCheckEnd,
        PlayerThirdDealBegin,         PlayerThirdDealEnd,
        BankerThirdCheckBegin,        BankerThirdCheckEnd,
        BankerThirdDealBegin,         BankerThirdDealEnd,
        SettleBegin,                  SettleEnd,
        ShowdownBegin,                ShowdownEnd,
        TotalRevealBegin,             TotalRevealEnd,
        WinnerBadgeBegin,             WinnerBadgeEnd,
        CommissionCalcBegin,          CommissionCalcEnd,
        PayoutFlightBegin,            PayoutFlightEnd,
        CardExitBegin,                CardExitEnd,
        ChipFadeInBegin,              ChipFadeInEnd,
        ChipOnFieldBegin,             ChipOnFieldEnd,
        ChipFadeOutBegin,             ChipFadeOutEnd,
        BustOutBegin,                 BustOutEnd,
        ReconnectBegin,               ReconnectEnd,

        // ── Player Intent ──
        BetPlayerChanged,
        /// <summary>
        /// One changed key per betting side (Player, Banker, Tie), plus one for the slider preview.
        /// </summary>
        BetBankerChanged,
        BetTieChanged,
        BetSliderPreviewChanged,

        // ── Server-driven / broadcast ──
        CardDrawn,
        FinalCardLanded,
        PayoutAwarded,
        /// <summary>
        /// Reconnect outcomes are single keys, separate from the ReconnectBegin and ReconnectEnd
        /// pair.
        /// </summary>
        ReconnectSucceeded,
        ReconnectFailed,

        // ── Deal queue ──
        DealQueueBusy,
        /// <summary>
        /// Deal-queue state is a Busy/Drained pair rather than a Begin/End pair.
        /// </summary>
        DealQueueDrained,
    }
}
