using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Minigame.Shell.Fsm;
using Poker.Adapters;
using Poker.Logic;
using TMPro;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// プレイヤーまたは相手が手番を終えたとき、その player の 5-card センター位置の上に
    /// アクション badge (STAY / EXCHANGE N / CHECK / CALL / BET / FOLD / ALL-IN) を一時的に
    /// 浮かせて見せるクラス。 <b>Draw フェーズと Bet フェーズの両方</b>で動作する。
    ///
    /// <para><b>Draw フェーズ (逐次フロー)</b>:</para>
    /// <list type="number">
    /// <item>TURN END prefab (Badge_TurnEnd) を <b>単独で</b> spawn — action badge は出さない。</item>
    /// <item><see cref="TurnEndDisplayBegin"/> を publish。</item>
    /// <item><see cref="turnEndDisplaySec"/> 秒後に TURN END を破棄し <see cref="TurnEndDisplayEnd"/> を publish。</item>
    /// <item>続けて action badge (STAY / EXCHANGE N) を spawn (<see cref="PickPrefab"/> prefab or dynamic TMP3D fallback)。</item>
    /// </list>
    /// <para>
    /// seat ごとに <see cref="badgeFiredForSeat"/> で 1 ラウンド 1 回のみ発火する dedup を行う。
    /// </para>
    /// <para><b>Bet フェーズ</b>:</para>
    /// <para>
    /// action badge と並行して (<see cref="alsoSpawnTurnEndPrefab"/> = true の場合) <see cref="prefabTurnEnd"/> も
    /// 同じ seat・同じ anchor (HandView.CenterCardWrapper) の上に Instantiate する。 配置は prefab intrinsic の Transform そのまま。
    /// </para>
    /// <para>
    /// singleton-per-seat 安全策 (<see cref="SpawnBadge"/> 先頭の sweep destroy) は
    /// <see cref="activeBadges"/> (本体 badge) と <see cref="activeTurnEndBadges"/> (TurnEnd co-spawn 用) を
    /// **独立した Dictionary** で扱うため、 互いに他方を消さない設計。
    /// </para>
    /// </summary>
    public sealed class PokerTurnActionBadge : MonoBehaviour
    {
        /// <summary>
        /// TurnEnd has no dedicated prefab in PickPrefab and goes to the default branch.
        /// </summary>
        public enum ActionKind { Stay, Exchange, Check, Call, Bet, Fold, AllIn, TurnEnd }

        [Header("Seat anchors")]
        [Tooltip("seat 0..5 の HandView (中央カード位置取得用)。inspector 配線推奨だが、未設定でも Bind 時に Director から auto-resolve する。")]
        [SerializeField] private PokerHandView[] seats = new PokerHandView[6];

        [Header("Badge prefabs (optional — null なら動的 TMP3D 生成にフォールバック)")]
        [Tooltip("draw: 0 枚交換 (= 維持) 時の badge。\nヒント: 既存 Badge_Start 等を複製して「STAY」テキストに変更すると統一感が出る。")]
        [SerializeField] private GameObject prefabStay;
        [Tooltip("draw: 1〜4 枚交換時の badge (テキストは EXCHANGE N に動的書き換え)。")]
        [SerializeField] private GameObject prefabExchange;
        [Tooltip("bet: CHECK badge。")]
        [SerializeField] private GameObject prefabCheck;
        [Tooltip("bet: CALL badge (テキストは CALL +X に動的書き換え)。")]
        [SerializeField] private GameObject prefabCall;
        [Tooltip("bet: BET / RAISE badge (テキストは BET +X に動的書き換え)。")]
        [SerializeField] private GameObject prefabBet;
        [Tooltip("bet: FOLD badge (降りた瞬間)。")]
        [SerializeField] private GameObject prefabFold;
        [Tooltip("bet: ALL-IN badge (全掛け)。")]
        [SerializeField] private GameObject prefabAllIn;
        [Tooltip("汎用 fallback (action 種別不明 / 専用 prefab 未配線時)。null なら動的 TMP3D 生成。")]
        [SerializeField] private GameObject prefabTurnEnd;

        [Header("Dynamic TMP3D fallback (prefab 未配線時の動的生成パラメータ)")]
        [Tooltip("badge の表示時間 (秒)。fade-in 0.15s + 持続 + fade-out 0.3s の合計から計算。")]
        [SerializeField] private float lifetimeSec = 1.6f;
        [Tooltip("動的生成 badge のフォントサイズ (TMP units、3D 空間)。")]
        [SerializeField] private float fontSize = 0.18f;

        [Header("Prefab badge lifetime")]
        [Tooltip("prefab 経由 spawn 時の自動 Destroy 秒数 (0 以下なら prefab 側に寿命管理を任せる)。\nBadgeSpawner と同じく MMF_Player に寿命を委ねる prefab が多いはずなので、0 が default。")]
        [SerializeField] private float prefabLifetimeSec = 0f;

        [Header("Generic Badge_TurnEnd co-spawn (★ 2026-05-24 追加)")]
        [Tooltip("turn 終了時に action 別 badge (Badge_Stay/Check/...) と **並行して** 同じ seat の中央カード上に\n" +
                 "<see cref=\"prefabTurnEnd\"/> も spawn する。\n" +
                 "default=true: ユーザー要望「それぞれ自分のカードの上に turnEnd プレファブが出る」を実現。\n" +
                 "false にすると従来通り action 別 badge のみ。\n" +
                 "★ 2026-05-24 v4 注意: Draw phase では本 flag に関わらず **逐次フロー** (TURN END 1s → 破棄 → action badge) で動作。\n" +
                 "  本 flag は Bet phase の co-spawn にだけ効く。")]
        [SerializeField] private bool alsoSpawnTurnEndPrefab = true;

        [Header("Draw phase sequential flow (★ 2026-05-24 追加)")]
        [Tooltip("Draw phase で「カード配り終わり」観測時に TURN END badge をまず単独で出し、N 秒後に\n" +
                 "破棄 → action badge (STAY/EXCHANGE N) を出す逐次フローの秒数。\n" +
                 "ユーザー仕様 (2026-05-24): 「turnエンドは１秒間表示したらいったん終了のイベントを投げてください」。\n" +
                 "TurnEndDisplayBegin(seat, DurationSec) → DurationSec 秒後 → TurnEndDisplayEnd(seat) を publish。")]
        [SerializeField] private float turnEndDisplaySec = 1.0f;

        [Tooltip("Bet action badge (Bet/Raise/Check/Fold/AllIn) の表示時間 (秒)。\n" +
                 "spawn 時に BetActionBadgeBegin、DurationSec 秒後に BetActionBadgeEnd を publish。\n" +
                 "Sequencer は全 seat End 観測まで DuelBadgeBegin を保留 (= 「badge 表示終了 → 勝負演出」を gate)。")]
        [SerializeField] private float betActionBadgeDisplaySec = 1.5f;

        [Tooltip("badge spawn からカメラシェイク発火までのディレイ秒数。0 なら即時発火 (推奨 0.15-0.3)。")]
        [SerializeField] private float actionBadgeCameraShakeDelaySec = 0.2f;
        [Tooltip("TURN END badge (Draw sequential + Bet co-spawn) でもカメラを揺らすか。\nデフォルト true。false にすると action badge spawn のみ揺らす。")]
        [SerializeField] private bool shakeOnTurnEndBadge = true;
        [Tooltip("Bet phase の action badge (CALL/RAISE/BET/CHECK/FOLD/ALLIN) spawn 時に揺らすか。デフォルト true。")]
        [SerializeField] private bool shakeOnBetActionBadge = true;
        [Tooltip("Draw phase の action badge (STAY/EXCHANGE) spawn 時に揺らすか。デフォルト true。")]
        [SerializeField] private bool shakeOnDrawActionBadge = true;
        [Header("Camera Shake (badge spawn 時)")]
        [Tooltip("action / TurnEnd badge spawn 時に振らせるカメラ。未割当時は Camera.main から auto-find。")]
        [SerializeField] private SimpleCameraShake actionBadgeCameraShake;

        private IGameSession session;
        private PokerEventBus eventBus;
        private PokerRoundDirector director;
        /// <summary>
        /// TURN END badges are kept apart from action badges, so a sweep of one kind never destroys
        /// the other. Both use null values for "none".
        /// </summary>
        private readonly Dictionary<int, GameObject> activeTurnEndBadges = new Dictionary<int, GameObject>(6);
        private readonly Dictionary<int, GameObject> activeBadges = new Dictionary<int, GameObject>(6);
        private readonly List<IDisposable> subs = new List<IDisposable>(4);
        /// <summary>
        /// Bet dedup works per turn. Draw dedup (badgeFiredForSeat) works per phase.
        /// </summary>
        private readonly HashSet<int> betBadgeFiredForSeat = new HashSet<int>();
        private readonly HashSet<int> betChipAnimInFlightSeats = new HashSet<int>();
        private readonly HashSet<int> badgeFiredForSeat = new HashSet<int>();
        private readonly HashSet<int> drawAnimInFlightSeats = new HashSet<int>();
        /// <summary>
        /// At most one pending TURN END delay per seat. Its callback spawns the Draw action badge.
        /// </summary>
        private readonly Dictionary<int, Tween> pendingTurnEndCalls = new Dictionary<int, Tween>(6);
        /// <summary>
        /// Raise count seen at the last sweep. It is compared with RaisesThisRound to spot a new
        /// raise.
        /// </summary>
        private int prevRaisesThisRound;
        private readonly Dictionary<int, int> tableBetAtTurnBegin = new Dictionary<int, int>(6);

        /// <summary>
        /// Bet フェーズの 1 ターンぶんの遅延安全策。 1 フレーム (<c>yield return null</c>) 待ってから
        /// chip 投入 in-flight (= <see cref="betChipAnimInFlightSeats"/>) を確認する。
        ///
        /// <para><b>重要</b>: CALL/RAISE で chip drop が in-flight (<see cref="betChipAnimInFlightSeats"/> に入っている) の場合、
        /// この coroutine は **即時 fire をスキップ** する。 この場合は後続の <see cref="ChipPlaceAnimEnd"/>
        /// → <see cref="TryFireBetBadge"/> 経由で badge 発火し、 chip landed 後に BetActionBadge を出す。
        /// CHECK/FOLD では chip が無いので即時発火する。</para>
        /// </summary>
        private IEnumerator DeferredBetTurnEndSafetyCheck(int seat)
        {
            // Waiting one frame lets a ChipPlaceAnimBegin published in the same frame as
            // BetTurnEnd reach the in-flight set first. Without the wait, a CALL or RAISE would
            // fire its badge before its chips land.
            yield return null;
            if (betChipAnimInFlightSeats.Contains(seat))
            {
                UnityEngine.Debug.Log(
                    $"[TurnActionBadge] BetTurnEnd seat={seat} deferred safety: chip drop in flight (CALL/RAISE) — skip immediate, wait for ChipPlaceAnimEnd");
                yield break;
            }
            UnityEngine.Debug.Log(
                $"[TurnActionBadge] BetTurnEnd seat={seat} deferred safety: no chip drop (CHECK/FOLD) — fire badge now");
            TryFireBetBadge(seat);
        }

        /// <summary>
        /// Bet badge 発火の最終チェック。 <see cref="ChipPlaceAnimEnd"/> 経由 /
        /// <see cref="DeferredBetTurnEndSafetyCheck"/> のいずれからも呼ばれる。
        /// <para><b>phase ガード</b>: <c>session.CurrentPhase != Bet</c> ならば何もせず早期リターンして、
        /// Bet phase 外に遅れて届いた chip landed cue で badge が出ないようにする。</para>
        /// </summary>
        private void TryFireBetBadge(int seat)
        {
            // phase ガード — Bet phase 外で TryFireBetBadge が呼ばれた場合は無視。
            if (session != null && session.CurrentPhase != RoundPhase.Bet)
            {
                UnityEngine.Debug.Log(
                    $"[TurnActionBadge] TryFireBetBadge skip: phase={session.CurrentPhase} (not Bet, late event ignored) seat={seat}");
                return;
            }
            // Dedup per seat. The flag is released on BetTurnBegin and cleared on PhaseEnter(Bet),
            // so one badge fires per seat per turn.
            if (betBadgeFiredForSeat.Contains(seat))
            {
                UnityEngine.Debug.Log(
                    $"[TurnActionBadge] TryFireBetBadge skip: seat {seat} already fired this round (dedup blocked)");
                return;
            }
            betBadgeFiredForSeat.Add(seat);
            OnBetTurnEnd(seat);
        }

        /// <summary>
        /// Bet フェーズの turn 終了（CHECK / CALL / BET / FOLD / ALLIN）時に action badge を出す。
        /// folded → FOLD、all-in → ALL-IN、CurrentBet と TableCurrentBet が共に 0 → CHECK、
        /// CurrentBet == TableCurrentBet → CALL、それ以外 → BET。
        /// <para><see cref="TryFireBetBadge"/> 経由の seat 別 dedup で 1 ターン 1 回のみ発火する。</para>
        /// </summary>
        private void OnBetTurnEnd(int seat)
        {
            if (session == null) return;
            // Fold is tested before all-in, so a seat reporting both shows FOLD.
            bool folded = ResolveFolded(seat);
            bool allIn = ResolveAllIn(seat);
            int currentBet = ResolveCurrentBet(seat);
            int tableBet = session.TableCurrentBet;

            ActionKind kind;
            string text;
            Color color;
            if (folded)
            {
                kind = ActionKind.Fold;
                text = L10n.T("action_fold");
                color = new Color(0.85f, 0.35f, 0.30f);
            }
            else if (allIn)
            {
                kind = ActionKind.AllIn;
                text = L10n.T("action_all_in");
                color = new Color(1f, 0.45f, 0.15f);
            }
            else if (currentBet == 0 && tableBet == 0)
            {
                kind = ActionKind.Check;
                text = L10n.T("action_check");
                color = new Color(0.55f, 0.85f, 0.85f);
            }
            else if (currentBet == tableBet
                     && !(tableBetAtTurnBegin.TryGetValue(seat, out int tableBetBefore) && tableBet > tableBetBefore))
            {
                kind = ActionKind.Call;
                text = string.Format(L10n.T("action_call_amount"), currentBet);
                color = new Color(0.95f, 0.78f, 0.2f);
            }
            else
            {
                kind = ActionKind.Bet;
                text = string.Format(L10n.T("action_bet_amount"), currentBet);
                color = new Color(0.95f, 0.78f, 0.2f);
            }
            UnityEngine.Debug.Log(
                $"[TurnActionBadge] BetTurnEnd seat={seat} folded={folded} allIn={allIn} curBet={currentBet} " +
                $"tableBet={tableBet} → \"{text}\" kind={kind}");
            SpawnBadge(seat, kind, text, color);

            // RAISE 発生時、 他プレイヤーの Check / Call / Bet badge は無効になる。
            // 今 spawn した seat で raisesThisRound が増加していたら、 raiser 以外の非 fold seat の
            // badge を sweep して「最終残存 = raiser の badge」を確定する。
            int currentRaises = session.RaisesThisRound;
            // A raise is detected only by the session's RaisesThisRound growing past the baseline
            // taken at PhaseEnter(Bet). The seat that just spawned is treated as the raiser, so it
            // is the one badge left standing after the sweep.
            if (currentRaises > prevRaisesThisRound)
            {
                UnityEngine.Debug.Log(
                    $"[TurnActionBadge] raisesThisRound {prevRaisesThisRound} → {currentRaises} (raiser=seat {seat}) — sweeping other non-fold bet badges");
                SweepOtherSeatsOnRaise(seat);
                prevRaisesThisRound = currentRaises;
            }
        }

        /// <summary>
        /// RAISE 発生時点で他プレイヤーの非 fold 状態 bet badge (= CHECK / CALL / BET) は無効になる。
        /// 本 method は raiser seat 以外の全 seat (folded は保護) の <see cref="activeBadges"/> を破棄し、
        /// 同じ seat の <see cref="pendingBetActionBadgeEndCalls"/> を Kill して <see cref="BetActionBadgeEnd"/> を
        /// 合成 publish する。
        /// </summary>
        private void SweepOtherSeatsOnRaise(int raiserSeat)
        {
            if (session == null) return;
            int destroyedActiveBadges = 0;
            int keptFolded = 0;
            int publishedBetEnds = 0;

            // Takes a snapshot of the keys because the loop writes activeBadges[seat]. Writing to
            // a dictionary while enumerating its live key collection breaks the enumeration.
            IReadOnlyList<int> activeSeats = new List<int>(activeBadges.Keys);
            for (int i = 0; i < activeSeats.Count; i++)
            {
                int seat = activeSeats[i];
                if (seat == raiserSeat) continue;
                bool folded = ResolveFolded(seat);
                if (folded)
                {
                    keptFolded++;
                    continue;
                }
                if (activeBadges.TryGetValue(seat, out GameObject go) && go != null)
                {
                    // Destroy only takes effect at the end of the frame, so SetActive(false) hides
                    // the badge at once and avoids one frame where the old and new badges overlap.
                    go.SetActive(false);
                    Destroy(go);
                    // The entry is set to null rather than removed, so the seat key stays in
                    // activeBadges. Later sweeps and spawns treat a null value as "nothing to
                    // destroy".
                    activeBadges[seat] = null;
                    destroyedActiveBadges++;
                }
                // 同じ seat の pending End call もまとめて処理
                if (pendingBetActionBadgeEndCalls.TryGetValue(seat, out var pendingPair))
                {
                    if (pendingPair.Tween != null && pendingPair.Tween.IsActive())
                    {
                        pendingPair.Tween.Kill();
                    }
                    // The pending End is published here by hand because killing its tween means
                    // the natural BetActionBadgeEnd will never come. A listener waiting for every
                    // seat's End would otherwise stall.
                    if (session.EventBus != null)
                    {
                        session.EventBus.Publish(new BetActionBadgeEnd(seat, pendingPair.Action));
                        publishedBetEnds++;
                    }
                    pendingBetActionBadgeEndCalls.Remove(seat);
                }
            }

            UnityEngine.Debug.Log(
                $"[TurnActionBadge] SWEEP on new raise raiser=seat {raiserSeat}: destroyed={destroyedActiveBadges} keptFolded={keptFolded} syntheticEnds={publishedBetEnds}");
        }

        private void TryFireDrawBadge(int seat)
        {
            // phase ガード — Draw / Bet phase 以外で TryFireDrawBadge が呼ばれた場合は無視。
            if (session != null && session.CurrentPhase != RoundPhase.Draw && session.CurrentPhase != RoundPhase.Bet)
            {
                UnityEngine.Debug.Log(
                    $"[TurnActionBadge] TryFireDrawBadge skip: phase={session.CurrentPhase} (not Draw/Bet, late event ignored) seat={seat}");
                return;
            }
            // Dedup for one badge per seat per Draw phase. It is cleared only on PhaseEnter(Draw)
            // and by SweepAllDrawBadges.
            if (badgeFiredForSeat.Contains(seat))
            {
                UnityEngine.Debug.Log(
                    $"[TurnActionBadge] TryFireDrawBadge skip: seat {seat} already fired this round (dedup blocked)");
                return;
            }
            badgeFiredForSeat.Add(seat);
            OnDrawTurnEnd(seat);
        }

        private void OnDrawTurnEnd(int seat)
        {
            if (session == null) return;
            byte mask = ResolveDiscardMask(seat);
            int count = CountBits(mask);
            ActionKind kind;
            string text;
            Color color;
            if (count == 0)
            {
                kind = ActionKind.Stay;
                text = L10n.T("badge_stay");
                color = new Color(0.65f, 0.85f, 0.55f);
            }
            else
            {
                kind = ActionKind.Exchange;
                text = string.Format(L10n.T("badge_exchange_count"), count);
                color = new Color(0.95f, 0.78f, 0.2f);
            }
            UnityEngine.Debug.Log(
                $"[TurnActionBadge] DrawTurnEnd seat={seat} mask=0b{System.Convert.ToString(mask, 2).PadLeft(5, '0')} → \"{text}\" kind={kind} (sequential flow)");
            // 逐次フロー発火: TURN END prefab を先に spawn → turnEndDisplaySec 秒後に TURN END を破棄し
            // TurnEndDisplayEnd を publish → action badge (STAY/EXCHANGE N) を spawn。
            SpawnTurnEndThenActionBadge(seat, kind, text, color);
        }

        /// <summary>
        /// Draw phase の TURN END 逐次発火。
        ///
        /// <para><b>発火順序</b>:</para>
        /// 1. 該当 seat の既存 TurnEnd badge / action badge / pending delayed call を sweep
        /// 2. TURN END prefab (Badge_TurnEnd) を seat の CenterCardWrapper に spawn
        /// 3. <see cref="TurnEndDisplayBegin"/> を publish
        /// 4. <see cref="turnEndDisplaySec"/> 秒後に DelayedCall 発火
        /// 5. activeTurnEndBadges を sweep して破棄
        /// 6. <see cref="TurnEndDisplayEnd"/> を publish
        /// 7. action badge (STAY/EXCHANGE N) をここから spawn (<see cref="SpawnActionBadgeOnly"/>)
        /// </summary>
        private void SpawnTurnEndThenActionBadge(int seat, ActionKind kind, string text, Color color)
        {
            // Negative seats are dropped before any lookup.
            if (seat < 0) return;
            PokerHandView seatView = ResolveSeatView(seat);
            if (seatView == null)
            {
                UnityEngine.Debug.LogWarning(
                    $"[TurnActionBadge] SpawnTurnEndThenActionBadge skip: ResolveSeatView({seat}) null");
                return;
            }
            Transform anchor = seatView.CenterCardWrapper ?? seatView.AnchorTransform;
            if (anchor == null)
            {
                UnityEngine.Debug.LogWarning(
                    $"[TurnActionBadge] SpawnTurnEndThenActionBadge skip: seat {seat} anchor is null");
                return;
            }

            // 既存の TURN END / action badge / pending tween を安全にクリーンアップ
            SafeKillBadge(activeTurnEndBadges, seat, "prev TurnEnd");
            SafeKillBadge(activeBadges, seat, "stale action badge");
            SafeKillTween(seat, "stale DelayedCall");

            // TURN END prefab を spawn
            string teText = L10n.T("badge_turn_end");
            GameObject teResult = null;
            if (prefabTurnEnd != null)
            {
                teResult = SpawnFromPrefab(prefabTurnEnd, anchor, teText);
                if (teResult != null) activeTurnEndBadges[seat] = teResult;
            }
            else
            {
                teResult = SpawnDynamicTmp(anchor, teText, new Color(0.85f, 0.85f, 0.85f));
                if (teResult != null) activeTurnEndBadges[seat] = teResult;
            }

            // TURN END 表示開始のシグナルを publish
            eventBus?.Publish(new TurnEndDisplayBegin(seat, turnEndDisplaySec));
            UnityEngine.Debug.Log(
                $"[TurnActionBadge] TurnEndDisplayBegin seat={seat} duration={turnEndDisplaySec:F2}s prefab='{(prefabTurnEnd != null ? prefabTurnEnd.name : "dynamic")}'");

            // spawn と同時にカメラシェイク (TURN END badge にも視覚フィードバックを当てる)
            if (teResult != null) TryShakeActionBadgeCamera(shakeOnTurnEndBadge);

            // turnEndDisplaySec 秒後に TURN END を破棄 + End publish + action badge を spawn
            Tween t = DOVirtual.DelayedCall(turnEndDisplaySec, () =>
            {
                SafeKillBadge(activeTurnEndBadges, seat,
                    $"TURN END (after {turnEndDisplaySec:F2}s)");
                eventBus?.Publish(new TurnEndDisplayEnd(seat));
                UnityEngine.Debug.Log(
                    $"[TurnActionBadge] TurnEndDisplayEnd seat={seat}");
                // 表示満了後に action badge (STAY / EXCHANGE N) を spawn
                SpawnActionBadgeOnly(seat, kind, text, color);
                // Removed inside the callback so the entry only stays in pendingTurnEndCalls while
                // the delay is still pending.
                pendingTurnEndCalls.Remove(seat);
            }, false);
            // A re-entry for the same seat kills this tween first in SafeKillTween. That stops a
            // stale callback from spawning an action badge over a newer TURN END.
            pendingTurnEndCalls[seat] = t;
        }

        /// <summary>
        /// TURN END 破棄後に action badge (STAY/EXCHANGE N) のみ spawn (co-spawn なし)。
        /// 呼出元 = <see cref="SpawnTurnEndThenActionBadge"/> の DelayedCall 内。
        /// </summary>
        private void SpawnActionBadgeOnly(int seat, ActionKind kind, string text, Color color)
        {
            if (seat < 0) return;
            PokerHandView seatView = ResolveSeatView(seat);
            if (seatView == null) return;
            Transform anchor = seatView.CenterCardWrapper ?? seatView.AnchorTransform;
            if (anchor == null) return;

            // A badge spawned during the TURN END delay is replaced, so each seat keeps a single
            // action badge.
            SafeKillBadge(activeBadges, seat, "prev action badge");
            GameObject prefab = PickPrefab(kind);
            GameObject result;
            if (prefab != null)
            {
                result = SpawnFromPrefab(prefab, anchor, text);
            }
            else
            {
                result = SpawnDynamicTmp(anchor, text, color);
            }
            if (result == null) return;
            activeBadges[seat] = result;
            UnityEngine.Debug.Log(
                $"[TurnActionBadge] action badge spawned seat={seat} kind={kind} text='{text}' prefab='{(prefab != null ? prefab.name : "dynamic")}'");
            // Only the Draw shake flag applies here, because this path only carries STAY or
            // EXCHANGE.
            TryShakeActionBadgeCamera(shakeOnDrawActionBadge);
        }

        private byte ResolveDiscardMask(int seat)
        {
            if (session == null) return 0;
            if (seat == session.MySeatIndex) return session.DiscardMask;
            if (session.OtherPlayers != null)
            {
                foreach (var p in session.OtherPlayers)
                    if (p.SeatIndex == seat) return p.DiscardMask;
            }
            return 0;
        }

        private bool ResolveFolded(int seat)
        {
            if (session == null) return false;
            if (seat == session.MySeatIndex) return session.Folded;
            if (session.OtherPlayers != null)
            {
                foreach (var p in session.OtherPlayers)
                    if (p.SeatIndex == seat) return p.Folded;
            }
            return false;
        }

        private bool ResolveAllIn(int seat)
        {
            if (session == null) return false;
            if (seat == session.MySeatIndex) return session.AllIn;
            if (session.OtherPlayers != null)
            {
                foreach (var p in session.OtherPlayers)
                    if (p.SeatIndex == seat) return p.AllIn;
            }
            return false;
        }

        private int ResolveCurrentBet(int seat)
        {
            if (session == null) return 0;
            if (seat == session.MySeatIndex) return session.CurrentBet;
            if (session.OtherPlayers != null)
            {
                foreach (var p in session.OtherPlayers)
                    if (p.SeatIndex == seat) return p.CurrentBet;
            }
            return 0;
        }

        /// <summary>
        /// Counts the set bits. Example: 0b10110 gives 3, so EXCHANGE 3. A mask of 0 gives 0 and
        /// STAY.
        /// </summary>
        private static int CountBits(byte v)
        {
            int n = 0;
            while (v != 0) { n += v & 1; v >>= 1; }
            return n;
        }

        /// <summary>
        /// Each kind falls back to prefabTurnEnd when its own prefab is not wired. A null result
        /// means the dynamic text badge is used instead.
        /// </summary>
        private GameObject PickPrefab(ActionKind kind)
        {
            switch (kind)
            {
                case ActionKind.Stay:     return prefabStay     ?? prefabTurnEnd;
                case ActionKind.Exchange: return prefabExchange ?? prefabTurnEnd;
                case ActionKind.Check:    return prefabCheck    ?? prefabTurnEnd;
                case ActionKind.Call:     return prefabCall     ?? prefabTurnEnd;
                case ActionKind.Bet:      return prefabBet      ?? prefabTurnEnd;
                case ActionKind.Fold:     return prefabFold     ?? prefabTurnEnd;
                case ActionKind.AllIn:    return prefabAllIn    ?? prefabTurnEnd;
                default:                  return prefabTurnEnd;
            }
        }

        private void SpawnBadge(int seat, ActionKind kind, string text, Color color)
        {
            if (seat < 0)
            {
                return;
            }
            PokerHandView seatView = ResolveSeatView(seat);
            if (seatView == null)
            {
                UnityEngine.Debug.LogWarning(
                    $"[TurnActionBadge] SpawnBadge skip: ResolveSeatView({seat}) null (Director 未解決)");
                return;
            }

            // CenterCardWrapper が null の場合は AnchorTransform に fallback して spawn する (ログで区別)。
            Transform anchor = seatView.CenterCardWrapper ?? seatView.AnchorTransform;
            if (anchor == null)
            {
                UnityEngine.Debug.LogWarning(
                    $"[TurnActionBadge] SpawnBadge skip: seat {seat} both CenterCardWrapper and AnchorTransform are null");
                return;
            }
            if (seatView.CenterCardWrapper == null)
            {
                UnityEngine.Debug.Log(
                    $"[TurnActionBadge] seat {seat} CenterCardWrapper unavailable, falling back to AnchorTransform ({anchor.name})");
            }

            // singleton per seat — TMP outline が複製されて重なるバグ対策。
            if (activeBadges.TryGetValue(seat, out GameObject prev) && prev != null)
            {
                UnityEngine.Debug.Log(
                    $"[TurnActionBadge] seat {seat} SWEEP DESTROY: {prev.name} (singleton-per-seat)");
                Destroy(prev);
                activeBadges[seat] = null;
            }

            GameObject prefab = PickPrefab(kind);
            GameObject result;
            if (prefab != null)
            {
                result = SpawnFromPrefab(prefab, anchor, text);
            }
            else
            {
                result = SpawnDynamicTmp(anchor, text, color);
            }
            if (result == null)
            {
                return;
            }
            activeBadges[seat] = result;
            // バッジ spawn 時にカメラを振動させて視覚フィードバックを強化。
            // kind から Bet / Draw の場面を判定して on/off 切替を制御。
            bool isBetKind = kind == ActionKind.Bet || kind == ActionKind.Call || kind == ActionKind.Check
                          || kind == ActionKind.Fold || kind == ActionKind.AllIn;
            TryShakeActionBadgeCamera(isBetKind ? shakeOnBetActionBadge : shakeOnDrawActionBadge);

            // action badge (CHECK / CALL / BET / FOLD / ALLIN) の表示時間に合わせて
            // BetActionBadgeBegin を publish し、 表示時間経過後に BetActionBadgeEnd を publish する。
            if (kind == ActionKind.Bet || kind == ActionKind.Call || kind == ActionKind.Check
                || kind == ActionKind.Fold || kind == ActionKind.AllIn)
            {
                if (session != null && session.EventBus != null)
                {
                    string actionStr = kind.ToString();
                    // 同 seat の delayed call 重複ガード: 古い End の delayed call を停止する。
                    if (pendingBetActionBadgeEndCalls.TryGetValue(seat, out var oldPair))
                    {
                        // The old End tween is killed without publishing its End. Begin is
                        // published again just below for the same seat, so a listener sees one
                        // open Begin per seat.
                        if (oldPair.Tween != null && oldPair.Tween.IsActive()) oldPair.Tween.Kill();
                    }
                    session.EventBus.Publish(new BetActionBadgeBegin(seat, actionStr, betActionBadgeDisplaySec));
                    UnityEngine.Debug.Log(
                        $"[TurnActionBadge] BetActionBadgeBegin seat={seat} action={actionStr} duration={betActionBadgeDisplaySec:F2}s");
                    int capturedSeat = seat;
                    string capturedAction = actionStr;
                    Tween t = DOVirtual.DelayedCall(betActionBadgeDisplaySec, () =>
                    {
                        pendingBetActionBadgeEndCalls.Remove(capturedSeat);
                        if (session != null && session.EventBus != null)
                        {
                            session.EventBus.Publish(new BetActionBadgeEnd(capturedSeat, capturedAction));
                            UnityEngine.Debug.Log(
                                $"[TurnActionBadge] BetActionBadgeEnd seat={capturedSeat} action={capturedAction} (natural expiration)");
                        }
                    }, true); // timeScale 非依存
                    // The action name is stored with the tween so a sweep can publish the matching
                    // BetActionBadgeEnd without waiting for the timer.
                    pendingBetActionBadgeEndCalls[seat] = (t, actionStr);
                }
            }

            // Badge_TurnEnd を各 seat のカード上にも co-spawn する。
            // activeBadges には触れない (singleton-per-seat 安全策を TurnEnd 用に汚染しない)。
            // 直前の TurnEnd co-spawn (キー : activeTurnEndBadges) もクリーンアップして
            // 二重表示を防ぐ。 すでに上の action prefab が Badge_TurnEnd だった場合は co-spawn を skip。
            if (alsoSpawnTurnEndPrefab
                && prefabTurnEnd != null
                && prefabTurnEnd != prefab)
            {
                if (activeTurnEndBadges.TryGetValue(seat, out GameObject prevTurnEnd)
                    && prevTurnEnd != null)
                {
                    UnityEngine.Debug.Log(
                        $"[TurnActionBadge] seat {seat} SWEEP DESTROY TurnEnd: {prevTurnEnd.name} (singleton-per-seat)");
                    Destroy(prevTurnEnd);
                    activeTurnEndBadges[seat] = null;
                }

                // The co-spawn always uses SpawnFromPrefab, never the dynamic text, because
                // prefabTurnEnd is checked non-null above.
                GameObject turnEndSpawn = SpawnFromPrefab(prefabTurnEnd, anchor, L10n.T("badge_turn_end"));
                if (turnEndSpawn != null)
                {
                    activeTurnEndBadges[seat] = turnEndSpawn;
                    UnityEngine.Debug.Log(
                        $"[TurnActionBadge] co-spawn TurnEnd badge for seat={seat} (prefab intrinsic transform; alongside action badge '{(prefab != null ? prefab.name : "dynamic")}')");
                    TryShakeActionBadgeCamera(shakeOnTurnEndBadge);
                }
            }
        }

        /// <summary>
        /// vendor Badge_* prefab を anchor の子として <b>prefab intrinsic な Transform で</b> spawn する。
        /// TMP_Text に text を代入し、 寿命管理は prefab 側に任せる（<see cref="prefabLifetimeSec"/> &gt; 0 の
        /// 場合のみ Destroy を予約する）。
        ///
        /// <para>prefab 自身の Transform は**一切触らない**。 <c>Instantiate(prefab, anchor, false)</c> で
        /// そのまま受け取る (anchor は HandView.CenterCardWrapper Transform)。</para>
        /// </summary>
        private GameObject SpawnFromPrefab(GameObject prefab, Transform anchor, string text)
        {
            // worldPositionStays false keeps the prefab's own local position, rotation and scale
            // relative to the anchor. The badge placement comes entirely from the prefab.
            GameObject go = Instantiate(prefab, anchor, false);
            UnityEngine.Debug.Log(
                $"[TurnActionBadge] PREFAB INSTANTIATE: prefab='{prefab.name}' anchor='{anchor.name}' " +
                $"text='{text}' (no transform overrides — prefab intrinsic only)");
            // TMP コンポーネントを子 hierarchy から探して text 注入。プレハブ標準は TextMeshPro 3D。
            TextMeshPro tmp = go.GetComponentInChildren<TextMeshPro>(true);
            if (tmp != null)
            {
                tmp.text = text;
            }
            else
            {
                TextMeshProUGUI tmpUi = go.GetComponentInChildren<TextMeshProUGUI>(true);
                if (tmpUi != null) tmpUi.text = text;
            }
            // At 0 or below nothing here destroys the object. It lives until the prefab removes
            // itself or a sweep or singleton replacement destroys it.
            if (prefabLifetimeSec > 0f)
            {
                Destroy(go, prefabLifetimeSec);
                UnityEngine.Debug.Log(
                    $"[TurnActionBadge] AUTO-DESTROY scheduled in {prefabLifetimeSec:F2}s: {go.name}");
            }
            else
            {
                UnityEngine.Debug.Log(
                    $"[TurnActionBadge] NO auto-destroy (lifetime=0): {go.name} — relies on prefab MMF lifetime");
            }
            return go;
        }

        private GameObject SpawnDynamicTmp(Transform anchor, string text, Color color)
        {
            GameObject go = new GameObject("TurnActionBadge_dyn");
            go.transform.SetParent(anchor, false);
            TextMeshPro tmp = go.AddComponent<TextMeshPro>();
            tmp.text = text;
            tmp.color = color;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.fontSize = fontSize;
            tmp.fontStyle = FontStyles.Bold;
            tmp.outlineWidth = 0.2f;
            tmp.outlineColor = new Color(0f, 0f, 0f, 0.8f);
            RectTransform rt = go.GetComponent<RectTransform>();
            if (rt != null) rt.sizeDelta = new Vector2(2.0f, 0.5f);

            tmp.alpha = 0f;
            // fade-in 0.15s + 持続 + fade-out 0.3s を lifetimeSec に収める配分
            float fadeIn = 0.15f;
            float fadeOut = 0.3f;
            // Example: lifetimeSec 1.6 gives a hold of 1.6 - 0.15 - 0.3 = 1.15 s. Any lifetimeSec
            // below 0.45 clamps the hold to 0, so the badge still lives the full 0.45 s of fades.
            float holdSec = Mathf.Max(0f, lifetimeSec - fadeIn - fadeOut);
            var capturedTmp = tmp;
            var capturedGo = go;
            int seatKey = -1;
            Sequence seq = DOTween.Sequence();
            seq.Append(DOTween.To(() => capturedTmp.alpha, a => capturedTmp.alpha = a, 1.0f, fadeIn).SetEase(Ease.OutQuad));
            seq.AppendInterval(holdSec);
            seq.Append(DOTween.To(() => capturedTmp.alpha, a => capturedTmp.alpha = a, 0.0f, fadeOut).SetEase(Ease.InQuad));
            // The seat is looked up at completion time because activeBadges may no longer point at
            // this object. It is cleared only if this object is still the one registered, so a
            // newer badge on the same seat is never wiped.
            seq.OnComplete(() =>
            {
                // 破棄時に activeBadges から該当エントリを除去（古い GameObject 参照を残さない）
                foreach (var kv in activeBadges)
                {
                    if (kv.Value == capturedGo) { seatKey = kv.Key; break; }
                }
                // seatKey stays -1 when a sweep already replaced or cleared the entry, and then
                // the dictionary is left alone.
                if (seatKey >= 0) activeBadges[seatKey] = null;
                // A sweep may have destroyed the object already. Unity's == reports a destroyed
                // object as null, so Destroy is not repeated.
                if (capturedGo != null) Destroy(capturedGo);
            });
            return go;
        }

        public void Bind(IGameSession s)
        {
            // Bind can be called again. Dropping the old subscriptions first keeps handlers from
            // running twice per event.
            UnsubscribeAll();
            session = s;
            eventBus = s != null ? s.EventBus : null;
            // inspector 未配線時は Director から seat view を取得（reference 漏れで badge が出ないのを防ぐ）
            TryAutoResolveSeats();
            if (eventBus == null) return;

            // Draw phase: 手交換アニメが完了した seat (DrawReplaceEnd) または交換なしの seat
            // (DrawDiscardEnd / DrawTurnEnd) で TryFireDrawBadge → OnDrawTurnEnd →
            // SpawnTurnEndThenActionBadge の逐次フローを発火する。

            // (a) DrawDiscardBegin を見た時点で seat を in-flight に登録する。
            //     これにより DrawReplaceEnd より前に DrawTurnEnd が来ても TryFireDrawBadge を遅延できる。
            subs.Add(eventBus.Subscribe<DrawDiscardBegin>(ev =>
            {
                drawAnimInFlightSeats.Add(ev.Seat);
            }));

            // (b) DrawReplaceEnd: seat の Replace anim が完了した瞬間。
            //     in-flight から seat を除去し、 TryFireDrawBadge を呼ぶ。
            subs.Add(eventBus.Subscribe<DrawReplaceEnd>(ev =>
            {
                drawAnimInFlightSeats.Remove(ev.Seat);
                TryFireDrawBadge(ev.Seat);
            }));

            // (c) DrawDiscardEnd: seat の discard mask が 0 (= 交換なし) の場合のみ発火する。
            //     mask > 0 の seat は DrawReplaceEnd で発火する。
            subs.Add(eventBus.Subscribe<DrawDiscardEnd>(ev =>
            {
                // A seat with a non-zero mask is ignored here because its badge waits for
                // DrawReplaceEnd. If both paths do fire, badgeFiredForSeat keeps it to one badge.
                if (ResolveDiscardMask(ev.Seat) == 0)
                {
                    TryFireDrawBadge(ev.Seat);
                }
            }));

            // (d) DrawTurnEnd: Draw turn 完了 cue。 in-flight 中は DrawReplaceEnd に任せ、
            //     それ以外は即発火する。
            subs.Add(eventBus.Subscribe<DrawTurnEnd>(ev =>
            {
                if (drawAnimInFlightSeats.Contains(ev.Seat))
                {
                    UnityEngine.Debug.Log(
                        $"[TurnActionBadge] DrawTurnEnd seat={ev.Seat} deferred: anim in-flight (DrawReplaceEnd will fire badge)");
                    return;
                }
                TryFireDrawBadge(ev.Seat);
            }));

            // 新ラウンドの Draw phase 入り時に seat 別発火状態を reset する。
            subs.Add(eventBus.Subscribe<PhaseEnter>(ev =>
            {
                // There are two PhaseEnter subscriptions, one per phase. This one resets only the
                // Draw state, and the Bet state is reset in (h).
                if (ev.Phase != RoundPhase.Draw) return;
                badgeFiredForSeat.Clear();
                drawAnimInFlightSeats.Clear();
                UnityEngine.Debug.Log("[TurnActionBadge] PhaseEnter(Draw): badgeFiredForSeat / drawAnimInFlightSeats cleared (new round)");
            }));

            // (e) ChipPlaceAnimBegin (= chip 飛翔開始) → in-flight seats に seat を追加
            subs.Add(eventBus.Subscribe<ChipPlaceAnimBegin>(ev =>
            {
                betChipAnimInFlightSeats.Add(ev.Seat);
            }));

            // (f) ChipPlaceAnimEnd → chip 飛翔完了 → TryFireBetBadge 発火
            subs.Add(eventBus.Subscribe<ChipPlaceAnimEnd>(ev =>
            {
                betChipAnimInFlightSeats.Remove(ev.Seat);
                TryFireBetBadge(ev.Seat);
            }));

            // (g) BetTurnEnd observer — CHECK / FOLD では ChipPlaceAnim が走らないため本 observer で発火する。
            //     CALL / RAISE などで chip が in-flight なら即時発火を skip し ChipPlaceAnimEnd 待ちに回す。
            subs.Add(eventBus.Subscribe<BetTurnEnd>(ev =>
            {
                // 1 frame 遅延チェック — TryFireBetBadge は dedup 経由。
                StartCoroutine(DeferredBetTurnEndSafetyCheck(ev.Seat));
            }));

            // (h) Bet phase 入り時に発火状態を片付ける。
            subs.Add(eventBus.Subscribe<PhaseEnter>(ev =>
            {
                if (ev.Phase != RoundPhase.Bet) return;
                betBadgeFiredForSeat.Clear();
                betChipAnimInFlightSeats.Clear();
                tableBetAtTurnBegin.Clear();
                // Raise 検知用に prevRaisesThisRound を現在値で初期化。
                prevRaisesThisRound = session?.RaisesThisRound ?? 0;
                UnityEngine.Debug.Log(
                    $"[TurnActionBadge] PhaseEnter(Bet): betBadgeFiredForSeat / betChipAnimInFlightSeats cleared, raise baseline={prevRaisesThisRound}");
            }));

            // 各 Bet turn 開始時に seat 単位の発火 flag を解放し、 次の TryFireBetBadge に新規発火を許可する。
            subs.Add(eventBus.Subscribe<BetTurnBegin>(ev =>
            {
                tableBetAtTurnBegin[ev.Seat] = session?.TableCurrentBet ?? 0;
                // Remove returns false when the seat had not fired, so the log only appears when a
                // flag was really released. This lets the same seat get a new badge on each Bet
                // turn.
                if (betBadgeFiredForSeat.Remove(ev.Seat))
                {
                    UnityEngine.Debug.Log(
                        $"[TurnActionBadge] BetTurnBegin seat={ev.Seat}: betBadgeFiredForSeat cleared (new turn)");
                }
            }));

            // Bet 開始演出の前に残った Draw バッジを一括 destroy する。
            subs.Add(eventBus.Subscribe<BetTimeIntroBegin>(_ =>
            {
                // This sweeps both Draw and Bet badges and all pending delays, not only the Draw
                // ones.
                SweepAllDrawBadges("BetTimeIntroBegin");
            }));

            // 勝負演出 (DuelBadgeBegin) 開始時に残った badge と pending delayed call を一括 sweep する。
            subs.Add(eventBus.Subscribe<DuelBadgeBegin>(_ =>
            {
                SweepAllDrawBadges("DuelBadgeBegin");
            }));
        }

        /// <summary>
        /// Seat 別の View を解決する。 行動バッジは Badge_TurnEnd と同じ seat card
        /// (HandView.CenterCardWrapper) に配置する。
        /// 1. <c>director.GetSeatViewByPhysical(physicalSeat)</c> — 第一優先
        /// 2. <see cref="seats"/> 静的配列 fallback — Director 未解決時 / view が null の場合
        /// </summary>
        private PokerHandView ResolveSeatView(int physicalSeat)
        {
            if (physicalSeat < 0) return null;

            // 第一優先: Director 経由で per-player card resolution。
            if (director == null)
            {
                // The found director is cached. The search only runs again after the cached one is
                // gone.
                director = UnityEngine.Object.FindAnyObjectByType<PokerRoundDirector>();
            }
            if (director != null)
            {
                PokerHandView seatView = director.GetSeatViewByPhysical(physicalSeat);
                if (seatView != null)
                {
                    return seatView;
                }
            }

            // フォールバック: 静的 seats[] 配列
            if (seats == null || physicalSeat >= seats.Length) return null;
            return seats[physicalSeat];
        }

        /// <summary>
        /// inspector 未配線 (seats[i] null) が残っていれば Director から seat view を auto-resolve する。
        /// reference 漏れで badge が一切出ないのを防ぐ最終防衛線。
        /// </summary>
        private void TryAutoResolveSeats()
        {
            if (director == null)
            {
                director = UnityEngine.Object.FindAnyObjectByType<PokerRoundDirector>();
            }
            if (director == null) return;
            // badge 用に AI seat までカバーする Director.GetSeatViewByPhysical(idx) を使う。
            // 返値が null のエントリは既存配列の値を fallback として継続使用。
            if (seats == null || seats.Length < 6)
            {
                var n = new PokerHandView[6];
                if (seats != null)
                {
                    for (int i = 0; i < seats.Length && i < n.Length; i++) n[i] = seats[i];
                }
                seats = n;
            }
            for (int i = 0; i < 6; i++)
            {
                // Entries set in the inspector are kept, and only empty slots are filled from the
                // director.
                if (seats[i] != null) continue;
                var hv = director.GetSeatViewByPhysical(i);
                if (hv != null) seats[i] = hv;
            }
        }

        private void UnsubscribeAll()
        {
            for (int i = 0; i < subs.Count; i++) subs[i]?.Dispose();
            subs.Clear();
        }

        private void OnDestroy()
        {
            // Unsubscribing first stops new spawns. The pending delays are then killed so their
            // callbacks never touch this destroyed component.
            UnsubscribeAll();
            // 残っている pending TURN END delayed call を Kill して destroy 後の発火を防ぐ
            foreach (var kv in pendingTurnEndCalls)
            {
                if (kv.Value != null && kv.Value.IsActive()) kv.Value.Kill();
            }
            pendingTurnEndCalls.Clear();

            // 残っている pending Bet action badge end call を Kill
            foreach (var kv in pendingBetActionBadgeEndCalls)
            {
                if (kv.Value.Tween != null && kv.Value.Tween.IsActive()) kv.Value.Tween.Kill();
            }
            pendingBetActionBadgeEndCalls.Clear();
        }

        /// <summary>
        /// 呼出時点で生き残っている全 seat の pending DelayedCall + 全 active badge を
        /// 強制 Kill / destroy する強制 sweep。
        ///
        /// <para>Sweep 対象:
        /// 1. <see cref="pendingTurnEndCalls"/> (Draw 逐次 TURN END DelayedCall) — 全 seat Kill
        /// 2. <see cref="pendingBetActionBadgeEndCalls"/> (Bet End DelayedCall) — 全 seat Kill + <see cref="BetActionBadgeEnd"/> を合成 publish
        /// 3. <see cref="activeBadges"/> (action badge GameObject) — 全件 SetActive(false) + Destroy
        /// 4. <see cref="activeTurnEndBadges"/> (Badge_TurnEnd) — 全件 SetActive(false) + Destroy</para>
        /// Dictionary と <see cref="badgeFiredForSeat"/> は全 clear。
        /// </summary>
        private void SweepAllDrawBadges(string trigger)
        {
            int destroyedBadges = 0;
            int killedDelayedCalls = 0;

            // 1. Draw 逐次 TURN END delayed call
            foreach (var kv in pendingTurnEndCalls)
            {
                if (kv.Value != null && kv.Value.IsActive())
                {
                    kv.Value.Kill();
                    killedDelayedCalls++;
                }
            }
            pendingTurnEndCalls.Clear();

            // 2. Bet End delayed call — Kill して End を合成 publish
            int syntheticEnds = 0;
            if (pendingBetActionBadgeEndCalls.Count > 0)
            {
                // A copy is iterated so the dictionary is never walked live while
                // BetActionBadgeEnd is published to subscribers.
                foreach (var kv in new List<KeyValuePair<int, (Tween Tween, string Action)>>(pendingBetActionBadgeEndCalls))
                {
                    if (kv.Value.Tween != null && kv.Value.Tween.IsActive())
                    {
                        kv.Value.Tween.Kill();
                        killedDelayedCalls++;
                    }
                    if (session != null && session.EventBus != null)
                    {
                        session.EventBus.Publish(new BetActionBadgeEnd(kv.Key, kv.Value.Action));
                        syntheticEnds++;
                    }
                }
                pendingBetActionBadgeEndCalls.Clear();
                if (syntheticEnds > 0)
                {
                    UnityEngine.Debug.Log(
                        $"[TurnActionBadge] sweep synthetic BetActionBadgeEnd publish: {syntheticEnds} seat(s) — trigger={trigger}");
                }
            }

            // 3. action badge
            foreach (var kv in activeBadges)
            {
                if (kv.Value != null)
                {
                    kv.Value.SetActive(false);
                    Destroy(kv.Value);
                    destroyedBadges++;
                }
            }
            // Clear here, unlike the null assignments elsewhere, drops every seat key once all
            // badges are gone.
            activeBadges.Clear();

            // 4. Badge_TurnEnd
            foreach (var kv in activeTurnEndBadges)
            {
                if (kv.Value != null)
                {
                    kv.Value.SetActive(false);
                    Destroy(kv.Value);
                    destroyedBadges++;
                }
            }
            activeTurnEndBadges.Clear();
            // Only the Draw dedup is reset. The Bet dedup keeps its state until BetTurnBegin or
            // PhaseEnter(Bet).
            badgeFiredForSeat.Clear();

            if (destroyedBadges > 0 || killedDelayedCalls > 0)
            {
                UnityEngine.Debug.Log(
                    $"[TurnActionBadge] SWEEP DESTROY all draw badges (trigger={trigger}, destroyed={destroyedBadges}, killedTweens={killedDelayedCalls})");
            }
        }

        /// <summary>
        /// seat 別の Bet action badge End の delayed call と、 その action 名。
        /// 表示時間経過後に <see cref="BetActionBadgeEnd"/> を publish する。
        /// </summary>
        private readonly Dictionary<int, (Tween Tween, string Action)> pendingBetActionBadgeEndCalls = new Dictionary<int, (Tween Tween, string Action)>(6);

        /// <summary>
        /// badge を出してから N 秒後にカメラシェイクを発火する <see cref="DOVirtual.DelayedCall"/> を仕掛ける。
        /// 配線欠落時は <see cref="global::SimpleCameraShake"/> を <see cref="Camera.main"/> から探す。
        /// </summary>
        private void TryShakeActionBadgeCamera(bool enabled)
        {
            if (!enabled)
            {
                return;
            }
            if (actionBadgeCameraShake == null)
            {
                Camera c = Camera.main;
                if (c != null) actionBadgeCameraShake = c.GetComponent<SimpleCameraShake>();
            }
            if (actionBadgeCameraShake == null) return;

            if (actionBadgeCameraShakeDelaySec > 0f)
            {
                // The shake reference is captured now. Unity's == in the callback skips the shake
                // if the component is destroyed before the delay ends.
                SimpleCameraShake shake = actionBadgeCameraShake;
                // This delay is not stored, so sweeps and OnDestroy do not cancel a pending shake.
                DOVirtual.DelayedCall(actionBadgeCameraShakeDelaySec, () =>
                {
                    if (shake != null) shake.Shake();
                }, false);
            }
            else
            {
                actionBadgeCameraShake.Shake();
            }
        }

        /// <summary>
        /// seat の store から badge GameObject を取り出して非表示にし destroy する。
        /// SpawnTurnEndThenActionBadge などで既存 badge をクリーンアップするメソッド。
        /// label は log 用の文脈文字列。
        /// </summary>
        private void SafeKillBadge(Dictionary<int, GameObject> store, int seat, string label)
        {
            if (store == null) return;
            if (!store.TryGetValue(seat, out GameObject go) || go == null) return;
            go.SetActive(false);
            Destroy(go);
            store[seat] = null;
            UnityEngine.Debug.Log(
                $"[TurnActionBadge] seat {seat} SafeKillBadge: {label} ('{go.name}')");
        }

        /// <summary>
        /// <see cref="pendingTurnEndCalls"/> から指定 seat の Tween を取り出して停止し、 エントリを null にする。
        /// SpawnTurnEndThenActionBadge の冒頭で呼ばれる。
        /// </summary>
        private void SafeKillTween(int seat, string label)
        {
            if (!pendingTurnEndCalls.TryGetValue(seat, out Tween t)) return;
            if (t == null || !t.IsActive()) return;
            t.Kill();
            // The entry is nulled rather than removed. SpawnTurnEndThenActionBadge stores the new
            // tween under the same key right after.
            pendingTurnEndCalls[seat] = null;
            UnityEngine.Debug.Log(
                $"[TurnActionBadge] seat {seat} SafeKillTween: {label}");
        }
    }
}
