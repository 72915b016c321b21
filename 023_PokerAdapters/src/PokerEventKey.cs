using Poker.Logic;

namespace Poker.Adapters
{
    /// <summary>
    /// ゲーム固有イベントキー。
    /// </summary>
    public enum PokerEventKey
    {
        // ===== 上流系 =====

        /// <summary>round 全体開始。</summary>
        RoundBegin,
        /// <summary>round 全体終了。</summary>
        RoundEnd,
        /// <summary>phase enter (= 切替後の新 phase で発火)。</summary>
        PhaseEnter,
        /// <summary>phase exit (= 切替直前の旧 phase で発火)。</summary>
        PhaseExit,

        // ===== DealingPhase 全体軸 =====

        AnteCollectBegin,
        /// <summary>
        /// Keys are grouped by phase axis; Begin/End pairs should keep both members.
        /// </summary>
        AntePlayerCharged,
        AnteCollectEnd,

        // ===== DealingPhase 子軸 =====

        DealBegin,
        /// <summary>
        /// The per-card pair sits inside the DealBegin/DealEnd pair.
        /// </summary>
        DealCardBegin,
        DealCardEnd,
        DealEnd,

        // ===== BetPhase 全体軸 =====

        TurnBegin,
        TurnEnd,
        BetPlaceBegin,
        BetPlaceEnd,

        // ===== BetPhase 子軸 =====

        BetSliderPreviewChanged,

        // ===== DrawPhase 全体軸 =====

        DrawSelectBegin,
        /// <summary>
        /// Sent each time the selection toggles, before DrawSelectEnd sends the final mask.
        /// </summary>
        DrawSelectionChanged,
        DrawSelectEnd,
        DrawDiscardBegin,
        DrawDiscardCard,
        DrawDiscardEnd,
        DrawReplaceBegin,
        DrawReplaceCard,
        DrawReplaceEnd,

        // ===== ShowdownPhase 子軸 =====

        ShowdownBegin,
        /// <summary>
        /// RevealBegin/End repeat once per seat inside ShowdownBegin/End.
        /// </summary>
        RevealBegin,
        RevealEnd,
        ShowdownEnd,

        // ===== Winning 子軸 =====

        PotDistributeBegin,
        /// <summary>
        /// Can fire once per award between PotDistributeBegin and PotDistributeEnd.
        /// </summary>
        PotAwarded,
        PotDistributeEnd,

        // ===== BustOut 演出 軸 =====

        BustOutBegin,
        BustOutEnd,

        // ===== Reconnect 子軸 =====

        ReconnectBegin,
        /// <summary>
        /// Only one of Succeeded or Failed follows ReconnectBegin; ReconnectEnd is defined further
        /// down.
        /// </summary>
        ReconnectSucceeded,
        ReconnectFailed,

        // ===== 拡張: ChipsToWinner 軸 =====

        ChipsToWinnerBegin,
        ChipsToWinnerEnd,

        // ===== 拡張: Matching 表示軸 =====

        MatchingDisplayBegin,
        MatchingDisplayEnd,
        PostMatchingDelayBegin,
        PostMatchingDelayEnd,

        // ===== 拡張軸 =====

        // 配札演出前の導入演出
        StartIntroBegin,
        /// <summary>
        /// The extension keys are appended after the earlier ones, so existing values keep their
        /// place.
        /// </summary>
        StartIntroEnd,

        // 導入演出後〜配札直前の静的待機
        PreDealDelayBegin,
        PreDealDelayEnd,

        // 配札直後の静的待機
        PostDealDelayBegin,
        PostDealDelayEnd,

        // draw-adjust 導入演出
        CardSelectIntroBegin,
        CardSelectIntroEnd,

        // button reveal 演出 (= draw-adjust 入口直後)
        DrawButtonRevealBegin,
        DrawButtonRevealEnd,

        // bet phase 導入演出
        BetTimeIntroBegin,
        BetTimeIntroEnd,

        // button reveal 演出 (= bet phase 入口直後)
        BetButtonRevealBegin,
        BetButtonRevealEnd,

        // showdown 演出
        DuelBadgeBegin,
        DuelBadgeEnd,
        PreHandRankDelayBegin,
        PreHandRankDelayEnd,
        HandRankRevealBegin,
        HandRankRevealEnd,
        PreWinLoseDelayBegin,
        PreWinLoseDelayEnd,
        WinLoseRevealBegin,
        WinLoseRevealEnd,

        // chip 移動前の待機
        PreChipMoveDelayBegin,
        PreChipMoveDelayEnd,

        // Reconnect 終了
        ReconnectEnd,

        // 机上 chip 配置 anim
        ChipPlaceAnimBegin,
        ChipPlaceAnimEnd,

        // turn 終了時 label 演出
        TurnEndDisplayBegin,
        TurnEndDisplayEnd,

        // turn 種別ごとの pair
        DrawTurnBegin,
        DrawTurnEnd,
        BetTurnBegin,
        BetTurnEnd,

        // NPC 思考表示 pair
        NpcThinkBegin,
        NpcThinkEnd,
    }
}
