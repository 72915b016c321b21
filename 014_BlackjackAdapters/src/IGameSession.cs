using System;
using System.Collections.Generic;
using Blackjack.Logic;

namespace Blackjack.Adapters
{
    /// <summary>
    /// Contract between the client UI and the session. Phase and timers treat the server's values
    /// as the source of truth.
    /// </summary>
    public interface IGameSession
    {
        // --- ゲーム状態 ---
        GamePhase Phase { get; }
        /// <summary>
        /// round の現在 phase。サーバ支配の player.phase を信頼源とした値を返す。
        /// </summary>
        RoundPhase CurrentPhase { get; }
        BlackjackEventBus EventBus { get; }
        Hand Player { get; }
        Hand Dealer { get; }
        IReadOnlyList<RemotePlayerView> OtherPlayers { get; }  // 自分以外の参加者
        int Chips { get; }
        int CurrentBet { get; }
        bool BetLocked { get; }
        int RoundIndex { get; }

        // --- サーバー時間同期 (FenmeLia.Shared 共通パターン) ---
        int PhaseSecondsLeft { get; }      // 整数秒の残時間 (真値源)
        /// <summary>
        /// Use PhaseSecondsLeft for display; the ms values are only auxiliary for smoothing and
        /// logs.
        /// </summary>
        long TimerDeadlineMs { get; }      // 補助: timer の deadline (ms)
        long TimerStartedAtMs { get; }     // 補助: timer の started_at (ms)

        // --- アクションボタン表示の step/buffer 同期 ---
        // 各プレイヤーのターン開始時に Server.player.decision から一度 snapshot する。
        string MyDecisionType { get; }        // "hit" / "stand" / "double" など。未受信は空
        /// <summary>
        /// Only meaningful when MyDecisionType is non-empty; it is taken once at the start of the
        /// turn and is not updated afterwards.
        /// </summary>
        int MyDecisionDurationMs { get; }     // 待機 duration (per decisionType)
        int MyDecisionBufferMs { get; }       // buffer (ms)
        long MyDecisionStartedAtMs { get; }   // UI 秒同期用 (log / 補助)
        /// <summary>
        /// Pass this ID to SendButtonReady to identify which decision the ready refers to.
        /// </summary>
        string MyDecisionId { get; }          // activeDecisionId の snapshot 識別子
        /// <summary>ボタン表示を受けた直後にサーバへ ready を通知する。</summary>
        void SendButtonReady(string decisionId);

        // --- ディーラー表示 (完全カードは公開データ) ---
        bool DealerHoleRevealed { get; }
        int DealerVisibleTotal { get; }

        // --- 同卓マルチプレイ用 ---
        bool IsMyTurn { get; }
        string CurrentTurnDisplayName { get; }
        string SelfName { get; }
        bool IsConnected { get; }

        // --- イベント ---
        event Action<Card, int, int> PlayerCardDealt;
        /// <summary>
        /// The bool indicates whether the card is dealt face up or face down (the hole card).
        /// </summary>
        event Action<Card, bool> DealerCardDealt;
        event Action OnDealerHoleRevealed;
        event Action<int> OnRoundStarted;
        event Action<RoundResult, int> OnRoundResolved;
        event Action<SessionResult> OnSessionFinished;
        event Action<string> OnError;
        event Action<int> OnHandSplit;
        event Action<int> OnActiveHandChanged;
        event Action<int> OnPlayerChanged;
        // round phase の変化通知 (Exit → Enter)。
        event Action<RoundPhase> OnPhaseEnter;
        event Action<RoundPhase> OnPhaseExit;

        // --- メソッド ---
        void Start();  // 1 ハンドセッション開始 (賭けフェーズから)

        // 初期 Bet
        void PlaceBet(int amount);
        void ClearBet();
        void ConfirmBet();

        // プレイヤーアクション
        void RequestHit();
        void RequestStand();
        void RequestDouble();
        void RequestInsurance(bool accept);
        void RequestSplit();
        /// <summary>分割実行確認の応答 (= 「分割実行しますか?」YesNo の final caller)。</summary>
        void RequestSplitDecision(bool accept);

        // UI で使う
        bool CanDouble { get; }
        bool CanSplit { get; }
        bool InsurancePending { get; }
        /// <summary>分割確認 prompt 待機中。確認応答前の RequestHit / RequestStand は UI で gate する。</summary>
        bool SplitPending { get; }
        int ActiveHandIndex { get; }
        int HandCount { get; }
        /// <summary>
        /// The index is a hand number from 0 to below HandCount, changing with splits;
        /// ActiveHandIndex is within the same range.
        /// </summary>
        Hand GetHand(int index);
        RoundResult GetHandResult(int index);
        int GetHandDelta(int index);             // 当該 hand の chip 増減
        int GetHandBet(int index);               // 当該 hand の Bet 額
        bool IsHandStanding(int index);          // 当該 hand が standing か

        /// <summary>lobby へ戻る要求。</summary>
        void RequestExit();

        /// <summary>
        /// AbandonSession is a separate operation that gives up the session, whereas Dispose
        /// handles resource release.
        /// </summary>
        void Dispose();

        /// <summary>最後の自プレイヤー操作の Time.realtimeSinceStartup。</summary>
        float LastUserActionRealtime { get; }

        /// <summary>本 session を放棄する。</summary>
        void AbandonSession();
    }
}
