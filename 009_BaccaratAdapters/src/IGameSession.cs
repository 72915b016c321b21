using System;
using System.Collections.Generic;
using Baccarat.Logic;

namespace Baccarat.Adapters
{
    /// <summary>
    /// 1 セッション終了の理由。
    /// </summary>
    public enum SessionEndReason
    {
        /// <summary>
        /// Zero is the default, so an unset reason reads as Unknown.
        /// </summary>
        Unknown = 0,
        SelfBustedOut,
        OpponentsAllBusted,
        Disconnected,
    }

    public interface IGameSession
    {
        // ── Game State ──
        GamePhase Phase { get; }
        RoundPhase CurrentPhase { get; }
        int RoundIndex { get; }
        int Chips { get; }
        int BetPlayer { get; }
        int BetBanker { get; }
        int BetTie { get; }
        int TotalWagered { get; }
        /// <summary>
        /// Chip change for the round just settled; negative when the player lost.
        /// </summary>
        int RoundDelta { get; }

        // ── Player / Session ──
        string SelfName { get; }

        /// <summary>
        /// 自分の座席 index。
        /// </summary>
        int MySeatIndex { get; }

        /// <summary>
        /// 同卓プレイヤー (自分を除く) の表示用一覧。
        /// </summary>
        IReadOnlyList<RemotePlayerView> OtherPlayers { get; }

        // ── Hand Data ──
        IReadOnlyList<Card> PlayerHand { get; }
        IReadOnlyList<Card> BankerHand { get; }
        int PlayerTotal { get; }
        int BankerTotal { get; }
        bool PlayerNatural { get; }
        bool BankerNatural { get; }
        WinningSide WinningSide { get; }
        int ShoeRemaining { get; }

        /// <summary>
        /// 現 phase の server-driven タイマー失効時刻 (エポック ms)。
        /// </summary>
        long TimerDeadlineMs { get; }

        /// <summary>
        /// ベット受付中なら true。
        /// </summary>
        bool IsBettingOpen { get; }

        /// <summary>
        /// 指定 side への追加 wager の上限。
        /// </summary>
        int MaxBetIncrement(BettingSide side);

        // ── Connectivity ──
        bool IsConnected { get; }
        bool IsReconnecting { get; }

        // ── EventBus (Adapter ↔ Display/Cut/Voice) ──
        BaccaratEventBus EventBus { get; }

        // ── Local Events ──
        event Action<bool, int, Card> PlayerCardDealt; // (isPlayer, idx, card)
        event Action<int> OnRoundStarted;
        event Action<SessionResult> OnSessionFinished;
        event Action<string> OnError;
        event Action<RoundPhase> OnPhaseEnter;
        event Action<RoundPhase> OnPhaseExit;

        // ── Session lifecycle ──
        void Start();
        void Dispose();

        // ── Player Input ──
        void RequestBetPlace(BettingSide side, int amount);
        /// <summary>
        /// The amount withdrawn from the side, not a new total.
        /// </summary>
        void RequestBetUndo(BettingSide side, int amount);
        void RequestExit();

        // ── Inner Ready / Commit 送信 ──
        void SendBettingReady();
        void SendBetCommit();
        void SendDealingReady();

        // ── AFK / Abandon ──
        float LastUserActionRealtime { get; }
        void AbandonSession();
    }
}
