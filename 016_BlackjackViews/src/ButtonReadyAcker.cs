using System;
using Blackjack.Adapters;

namespace Blackjack.Views
{
    /// <summary>
    /// Phase=1 (PlayerDecision) 演出完了 ack 送信ロジック。
    /// 純粋クラスで RoundOrchestrator MonoBehaviour から分離し、EditMode テスト可能にする。
    /// </summary>
    public sealed class ButtonReadyAcker
    {
        /// <summary>
        /// shown-eligible 到達後、fully shown にならないまま強制 ack 送信するまでの実時間 watchdog (秒)。
        /// </summary>
        public const float DefaultWatchdogSec = 6f;

        /// <summary>
        /// shown-eligible に到達しないまま経過した場合の絶対 cap (秒)。observed 起点で計測する安全網。
        /// </summary>
        public const float AbsoluteWatchdogSec = 13f;

        readonly float _watchdogSec;
        readonly float _absoluteWatchdogSec;

        public ButtonReadyAcker(float watchdogSec) : this(watchdogSec, AbsoluteWatchdogSec) { }

        public ButtonReadyAcker(float watchdogSec, float absoluteWatchdogSec)
        {
            _watchdogSec = watchdogSec;
            _absoluteWatchdogSec = absoluteWatchdogSec;
        }

        /// <summary>
        /// "" means nothing has been acked for the current decision.
        /// </summary>
        string _ackedDecisionId = "";
        string _observedDecisionId = "";         // 今観測中の decision_id ("" = 観測なし)
        /// <summary>
        /// -1 is the "not set" sentinel; the watchdog checks below require &gt;= 0.
        /// </summary>
        float _observedAtUnscaled = -1f;         // 観測開始時刻の absolute cap 算出用
        float _eligibleAtUnscaled = -1f;         // shown-eligible 到達時刻 (watchdog 起点)

        /// <summary>
        /// シーン再起動時等に状態クリアする。
        /// </summary>
        public void Reset()
        {
            _ackedDecisionId = "";
            _observedDecisionId = "";
            _observedAtUnscaled = -1f;
            _eligibleAtUnscaled = -1f;
        }

        /// <summary>
        /// per-frame 評価。Orchestrator から毎 Update 呼ばれる想定。
        /// ・クリア: decisionId="" or isHandledHere=false → state クリア
        /// ・startedAtMs != 0 (既に開始済み) → 送信せず ack 済み扱い
        /// ・fully shown → sendAck + ack 済みマーク
        /// ・shown-eligible 後 _watchdogSec 経過 または observed 後 _absoluteWatchdogSec 経過 → 強制 sendAck
        /// </summary>
        /// <param name="nowUnscaled">Time.unscaledTime 等の実時間。ゲームの Pause に依存しないよう Unscaled を使う。</param>
        /// <param name="decisionId">現 Phase=1 セグメントの decision_id (server から受信済み)</param>
        /// <param name="startedAtMs">decision の開始時刻。0 = 未開始。</param>
        /// <param name="isHandledHere">client 側 currentDecisionId と一致 = 自分が演出対象</param>
        /// <param name="targetEligible">SendButtonReady を送信してよいマイルストーンに到達したか。
        /// watchdog 起点 (= _eligibleAtUnscaled) の制御にのみ使う。
        /// </param>
        /// <param name="targetFullyShown">演出が見えている状態。true なら即 ack を送る。</param>
        /// <param name="sendAck">decision_id を引数に ack を送る callback。null なら送信スキップ（テスト時）</param>
        public void Tick(float nowUnscaled, string decisionId, long startedAtMs,
                         bool isHandledHere, bool targetEligible, bool targetFullyShown,
                         Action<string> sendAck)
        {
            // ── クリア: decisionId が空 or 自分担当外 → state クリア ──
            if (string.IsNullOrEmpty(decisionId) || !isHandledHere)
            {
                // Clearing forgets the acked id too, so if the same decision_id is handled here
                // again it will be acked again.
                _ackedDecisionId    = "";
                _observedDecisionId = "";
                _observedAtUnscaled = -1f;
                _eligibleAtUnscaled = -1f;
                return;
            }

            // 同セグメント既 ack 済み → skip
            if (decisionId == _ackedDecisionId) return;

            // ── 既に開始済みのセグメントは送信せず ack 済み扱い ──
            if (startedAtMs != 0L)
            {
                // The server has already started this decision, so no ack is sent; the id is only
                // marked as acked so later frames return early.
                _ackedDecisionId = decisionId;
                return;
            }

            // ── observed 開始 / 切り替え ──
            // 新しい decision_id を観測したら各 watchdog の起点をリセットする。
            if (decisionId != _observedDecisionId)
            {
                // A new id restarts both watchdogs; the eligible start is set again only once
                // targetEligible is true.
                _observedDecisionId = decisionId;
                _observedAtUnscaled = nowUnscaled;   // absolute cap 起点
                _eligibleAtUnscaled = -1f;            // shown-eligible 起点はリセット
            }

            // ── shown-eligible タイミングの記録 ──
            if (targetEligible && _eligibleAtUnscaled < 0f)
                _eligibleAtUnscaled = nowUnscaled;

            // ── fully shown or 両 watchdog 発火 ──
            if (targetFullyShown)
            {
                // Full visibility acks at once, even if the eligible milestone was never recorded.
                if (sendAck != null) sendAck(decisionId);
                _ackedDecisionId = decisionId;
                return;
            }

            // Example with defaults: observed at 9.5 s and eligible at 10.0 s gives a forced ack
            // at 16.0 s; if never eligible, the absolute cap fires at 9.5 + 13 = 22.5 s.
            bool shownEligibleWdTriggered =
                _eligibleAtUnscaled >= 0f &&
                (nowUnscaled - _eligibleAtUnscaled) >= _watchdogSec;
            bool absoluteWdTriggered =
                _observedAtUnscaled >= 0f &&
                (nowUnscaled - _observedAtUnscaled) >= _absoluteWatchdogSec;
            if (shownEligibleWdTriggered || absoluteWdTriggered)
            {
                string reason = shownEligibleWdTriggered
                    ? $"shown-eligible but not fully shown within {_watchdogSec}s — anim hang?"
                    : $"never became shown-eligible within {_absoluteWatchdogSec}s — orchestrator dead?";
                BlackjackLog.Log($"[ButtonReadyAcker] WATCHDOG force-ack id={Short(decisionId)} ({reason})");
                if (sendAck != null) sendAck(decisionId);
                // Marked only once per decision, so the watchdog fires a single forced ack.
                _ackedDecisionId = decisionId;
            }
        }

        /// <summary>
        /// Trims ids to at most 8 characters for log lines; null or empty prints "(empty)".
        /// </summary>
        static string Short(string id)
            => string.IsNullOrEmpty(id) ? "(empty)" : id.Substring(0, Math.Min(8, id.Length));
    }
}
