/*
 * Holds presentation timings in seconds as an editable asset with inspector defaults; it has no
 * logic.
 */
using UnityEngine;

namespace Blackjack.Views
{
    /// <summary>
    /// Inspector で演出タイミング（秒）を編集し、RoundOrchestrator や HandsView 等に
    /// 渡すための ScriptableObject。
    /// 本クラスは Inspector から値を保持するデータ提供のみ。
    /// </summary>
    [CreateAssetMenu(
        fileName = "BlackjackTimingProfile",
        menuName = "Blackjack/Timing Profile",
        order = 100)]
    public sealed class BlackjackTimingProfile : ScriptableObject
    {
        /// <summary>
        /// No Range attribute or validation is applied to any field, so zero or negative values are
        /// stored exactly as entered.
        /// </summary>
        [Header("Object Appear (legacy)")]
        [Tooltip("シーン入場後、オブジェクト出現演出を再生するまでの待機")]
        public float onEnterAppearDelay = 0f;

        [Header("Round Start")]
        [Tooltip("ベット確定 → 最初のカード配布までの「スタート演出」時間 (= Round Start バッジ表示時間)")]
        public float betLockToDealDelay = 2f;

        [Header("Initial Deal")]
        [Tooltip("(legacy) 旧: 初期 4 枚を 1 枚ずつ配る間隔。新コードは initialDealStaggerInterval を使用")]
        public float initialCardDealInterval = 0.1f;
        /// <summary>
        /// With the four initial cards and the default 0.1 s, the last card starts 0.3 s after the
        /// first.
        /// </summary>
        [Tooltip("初期 4 枚配布の per-card stagger (秒)")]
        public float initialDealStaggerInterval = 0.1f;

        [Header("Player Action")]
        [Tooltip("初期配布完了 → ボタン出現演出までの待機")]
        public float hitStandAppearDelay = 0.4f;
        [Tooltip("Hit/Stand ボタン出現 MMF アニメ所要時間。\n★ 2026-05-12 ack 方式: この演出完了時点で SendButtonReady を server に送信し、\n  10s decision timer が ack 受信側で開始される。値を増減しても server timer 長さは変化しない。")]
        public float buttonAppearAnimDuration = 0.5f;
        [Tooltip("Hit ボタン押下 → 追加カードが見えるまでの待機")]
        public float hitCardRevealDelay = 0.3f;
        [Tooltip("カードアニメ完了 → 合計値テキスト更新 → バーストバッジ表示までの猶予")]
        public float bustBadgeAppearDelay = 0.3f;
        [Tooltip("バーストバッジ MMF 演出が出終わるまでの推定時間")]
        public float bustBadgeAnimationDuration = 0.6f;

        /// <summary>
        /// Per the tooltips, a bust on a split hand with defaults holds 1 s and then moves the
        /// camera for 0.4 s, so the next hand is framed 1.4 s later.
        /// </summary>
        [Header("Hand Advance (Split)")]
        [Tooltip("Split 中バースト後 → camera 遷移までの最終 hold 時間")]
        public float splitBustHoldDuration = 1f;
        [Tooltip("Split 中 Double 後 → 次ハンド camera 遷移までの hold 時間")]
        public float splitDoubleHoldDuration = 1f;
        [Tooltip("ハンド/プレイヤー切替時のカメラ移動アニメ時間")]
        public float advancingHandDuration = 0.4f;

        [Header("Dealer")]
        [Tooltip("Stand → ホールカードめくりまでの待機")]
        public float standToHoleRevealDelay = 1f;
        [Tooltip("ホールカードめくり後、ディーラー追加カードまでの保持時間")]
        public float holeRevealHoldDuration = 0.5f;
        [Tooltip("ディーラー追加カード間隔")]
        public float dealerDrawInterval = 0.7f;

        [Header("Resolve")]
        [Tooltip("ディーラー最終カード描画 → WIN/LOSE 表示までの待機")]
        public float dealerEndToResultDelay = 2f;
        /// <summary>
        /// Nothing in this asset ties this value to the view constant named in the tooltip, so both
        /// must be edited together.
        /// </summary>
        [Tooltip("Win/Lose/Push/Blackjack バッジの最低表示保証時間。HandView の RESULT_BADGE_MIN_VISIBLE_SEC と同値推奨")]
        public float resultBadgeMinVisibleSec = 2f;
        [Tooltip("BUST/BLACKJACK 即時オーバーレイの自動非表示時間")]
        public float instantOverlayHoldDuration = 1.2f;
        [Tooltip("SHOWDOWN! 自動非表示時間")]
        public float showdownHoldDuration = 1f;

        [Header("Chip Animation")]
        [Tooltip("WIN/LOSE 文字演出 → bet chip 移動アニメ開始までの待機")]
        public float betAnimationStartDelay = 0.5f;
        /// <summary>
        /// Likewise, the value is not linked to the view's own betSinkDuration; keep the two in
        /// step by hand.
        /// </summary>
        [Tooltip("bet chip 移動アニメ所要時間 (HandView.betSinkDuration と同値推奨)")]
        public float betSinkDuration = 0.6f;

        /// <summary>
        /// Chained with the chip fields and their defaults, the sweep starts 0.5 + 0.6 + 0.4 = 1.5
        /// s after the WIN/LOSE text.
        /// </summary>
        [Header("Card Sweep (決着後の右はけ演出, 2026-06-13)")]
        [Tooltip("chip 移動アニメ完了 → カード右はけ sweep 開始までの待機 (秒)。\n距離 / 移動時間 / stagger の見た目パラメータは HandsView 側 Inspector で調整する。")]
        public float cardSweepStartDelay = 0.4f;
    }
}
