/*
 * Contract through which presentation code reads one poker session's state, sends player requests
 * and listens for session events. The properties expose round, hand, chip, betting, turn and
 * connection state. The Request* methods send the local player's actions, and the events report
 * dealt cards, round start and resolution, session end, errors and phase enter and exit.
 * PokerPresentationFsm keeps an instance through BindSession so its states can read from it. The
 * session also exposes a PokerEventBus, the bus type the fsm is built on.
 */
using System;
using System.Collections.Generic;
using Poker.Logic;
using Minigame.Shell.Boundary;

namespace Poker.Adapters
{
    /// <summary>外部から見た 1 ゲームセッション。</summary>
    public interface IGameSession
    {
        // Read-only state
        GamePhase Phase { get; }
        /// <summary>1 ラウンド内の現在 phase。</summary>
        RoundPhase CurrentPhase { get; }
        int RoundIndex { get; }
        Hand Player { get; }  // read-only view of local player's hand
        int Chips { get; }
        int CurrentBet { get; }
        int TotalBet { get; }
        bool Folded { get; }
        bool AllIn { get; }
        HandRanking HandRank { get; }
        string HandDescription { get; }
        /// <summary>自分の Draw 状態の discardMask。</summary>
        byte DiscardMask { get; }
        /// <summary>自分が Draw で決定済みか。</summary>
        bool DrawDecided { get; }
        /// <summary>自分の username (HUD 表示用)。空文字で未取得。</summary>
        string SelfName { get; }
        /// <summary>自分自身の座席 index。</summary>
        int MySeatIndex { get; }
        /// <summary>相手の座席情報一覧。</summary>
        IReadOnlyList<RemotePlayerView> OtherPlayers { get; }
        int Pot { get; }
        int TableCurrentBet { get; }
        int RaisesThisRound { get; }
        int DealerButton { get; }
        int CurrentActor { get; }
        bool IsMyTurn { get; }
        string CurrentTurnDisplayName { get; }
        /// <summary>
        /// WinnerSeats and WinnerAmounts are separate lists, and nothing in this contract ties
        /// their lengths, so code that pairs them by index should check both counts.
        /// </summary>
        IReadOnlyList<int> WinnerSeats { get; }
        IReadOnlyList<int> WinnerAmounts { get; }
        string WinningHandDescription { get; }
        /// <summary>
        /// Held as a long, like MyDecisionStartedAtMs; that one is epoch milliseconds, which exceed
        /// the int range.
        /// </summary>
        long TimerDeadlineMs { get; }
        string MyDecisionType { get; }
        int MyDecisionDurationMs { get; }
        /// <summary>自分の turn 開始時刻 (ms epoch)。</summary>
        long MyDecisionStartedAtMs { get; }
        /// <summary>現在の自分 turn 識別子。</summary>
        string MyDecisionId { get; }

        /// <summary>ボタン操作の準備完了を通知する。</summary>
        void SendButtonReady(string decisionId);

        bool CanBet { get; }
        bool CanFold { get; }
        int MaxBetIncrement { get; }
        int ToCallAmount { get; }

        bool IsConnected { get; }
        bool IsReconnecting { get; }

        /// <summary>自分にカードが配られた時に発火する。</summary>
        event Action<Card, int, int> PlayerCardDealt;

        /// <summary>ラウンド開始通知。</summary>
        event Action<int> OnRoundStarted;
        /// <summary>ラウンド結果通知。</summary>
        event Action<RoundResult, int> OnRoundResolved;
        /// <summary>セッション終了通知。</summary>
        event Action<SessionResult> OnSessionFinished;
        /// <summary>エラー通知。</summary>
        event Action<string> OnError;

        /// <summary>Phase enter / exit 通知。</summary>
        event Action<RoundPhase> OnPhaseEnter;
        /// <summary>
        /// Enter and exit each carry a single RoundPhase, so a subscriber that needs the previous
        /// and next phase together must pair the two notifications itself.
        /// </summary>
        event Action<RoundPhase> OnPhaseExit;

        /// <summary>ゲーム内 event bus。</summary>
        PokerEventBus EventBus { get; }

        void Start();
        void RequestBet(int amount);
        void RequestFold();
        /// <summary>
        /// The mask is a byte, the same type as DiscardMask and the FinalMask the fsm forwards, so
        /// it has room for eight card flags.
        /// </summary>
        void RequestDiscard(byte mask);
        /// <summary>退出要求。</summary>
        void RequestExit();
        /// <summary>セッションを破棄する。</summary>
        void Dispose();

        /// <summary>最後のユーザ操作時刻 (<c>Time.realtimeSinceStartup</c>)。</summary>
        float LastUserActionRealtime { get; }

        /// <summary>セッションを放棄する。</summary>
        void AbandonSession();
    }
}
