/*
 * Decides when to send a single acknowledgement for a decision id from facts the caller passes in
 * each frame. Tick gets unscaled time plus flags for whether the id is handled here, eligible, and
 * fully shown. Its state holds the id already acked, the id being watched, and when that id was
 * first seen and first became eligible. An ack goes out once the target is fully shown, or is
 * forced when either timer runs out. Reset clears the same state that Tick clears for an empty or
 * unhandled id.
 */
using System;
using Poker.Adapters;

namespace Poker.Views
{
    /// <summary>
    /// client 側の ButtonReady ACK 投下器。
    /// 毎フレーム Tick を呼び、ボタン群が完全表示状態に到達したら ACK を送る。
    /// 壊れた state に永久に乗らないよう watchdog を 2 段併設する:
    /// 表示可能になってから完全表示されない場合 (watchdogSec) と、
    /// 判断を観測してから表示可能にならない場合 (absoluteWatchdogSec)。
    /// ネットワーク送出は callback で受け、本クラスは純粋ロジック (UnityEngine非依存) に留める。
    /// </summary>
    public sealed class ButtonReadyAcker
    {
        /// <summary>
        /// Seconds allowed between first eligibility and full display before an ack is forced.
        /// </summary>
        public const float DefaultWatchdogSec = 6f;
        /// <summary>
        /// Seconds allowed from first seeing an id, used by the one-argument constructor.
        /// </summary>
        public const float AbsoluteWatchdogSec = 13f;

        private readonly float _watchdogSec;
        private readonly float _absoluteWatchdogSec;
        public ButtonReadyAcker(float watchdogSec) : this(watchdogSec, AbsoluteWatchdogSec) { }

        public ButtonReadyAcker(float watchdogSec, float absoluteWatchdogSec)
        {
            _watchdogSec = watchdogSec;
            _absoluteWatchdogSec = absoluteWatchdogSec;
        }

        private string _ackedDecisionId = "";   // 送信済みの判断ID (重複送信防止)
        private string _observedDecisionId = "";
        /// <summary>
        /// -1 means not recorded yet; the timer checks in Tick treat only values of 0 or more as
        /// set.
        /// </summary>
        private float _observedAtUnscaled = -1f;
        private float _eligibleAtUnscaled = -1f;

        /// <summary>decision 切替時に内部状態を初期化する。</summary>
        public void Reset()
        {
            _ackedDecisionId = "";
            _observedDecisionId = "";
            _observedAtUnscaled = -1f;
            _eligibleAtUnscaled = -1f;
        }

        /// <param name="sendAck">ACK 送信 callback (引数=判断ID)。nullあり。</param>
        public void Tick(float nowUnscaled, string decisionId, long startedAtMs,
                         bool isHandledHere, bool targetEligible, bool targetFullyShown, Action<string> sendAck)
        {
            // Clearing here means an id that comes back later counts as new, and both timers start
            // over.
            if (string.IsNullOrEmpty(decisionId) || !isHandledHere)
            {
                _ackedDecisionId = "";
                _observedDecisionId = "";
                _observedAtUnscaled = -1f;
                _eligibleAtUnscaled = -1f;
                return;
            }

            // Once an id is acked, later ticks for it do nothing until the id changes or the state
            // is cleared.
            if (decisionId == _ackedDecisionId) return;

            // A nonzero start time marks the id as acked without calling sendAck, so no ack is
            // ever sent for it.
            if (startedAtMs != 0L)
            {
                _ackedDecisionId = decisionId;
                return;
            }

            // A new id restarts the absolute timer and drops any eligibility time recorded for the
            // previous id.
            if (decisionId != _observedDecisionId)
            {
                _observedDecisionId = decisionId;
                _observedAtUnscaled = nowUnscaled;
                _eligibleAtUnscaled = -1f;
            }

            // Only the first eligible tick is recorded; falling back to not eligible does not
            // restart the timer.
            if (targetEligible && _eligibleAtUnscaled < 0f)
            {
                _eligibleAtUnscaled = nowUnscaled;
            }

            // A fully shown target is acked at once, even if it was never reported as eligible.
            if (targetFullyShown)
            {
                sendAck?.Invoke(decisionId);
                _ackedDecisionId = decisionId;
                return;
            }

            // With the defaults, an id eligible at t=10 is forced at t>=16; an id first seen at
            // t=10 and never eligible is forced at t>=23.
            bool eligibleExpired = _eligibleAtUnscaled >= 0f && nowUnscaled - _eligibleAtUnscaled >= _watchdogSec;
            bool absoluteExpired = _observedAtUnscaled >= 0f && nowUnscaled - _observedAtUnscaled >= _absoluteWatchdogSec;
            if (eligibleExpired || absoluteExpired)
            {
                // When both timers have expired, the eligibility reason is the one logged.
                string reason = eligibleExpired
                    ? $"shown-eligible but not fully shown within {_watchdogSec}s — anim hang?"
                    : $"never became shown-eligible within {_absoluteWatchdogSec}s — orchestrator dead?";
                PokerLog.Warn("[ButtonReadyAcker] WATCHDOG force-ack id=" + Short(decisionId) + " (" + reason + ")");
                sendAck?.Invoke(decisionId);
                _ackedDecisionId = decisionId;
            }
        }

        /// <summary>
        /// Logs at most the first 8 characters, so ids shorter than 8 are shown whole.
        /// </summary>
        private static string Short(string id) => string.IsNullOrEmpty(id) ? "(empty)" : id.Substring(0, Math.Min(8, id.Length));
    }
}
