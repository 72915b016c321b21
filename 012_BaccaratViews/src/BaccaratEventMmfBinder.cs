/*
 * Bridges events from a BaccaratEventBus to MMF_Player feedbacks, using a table edited in the
 * Inspector. Bind is the entry point: it drops any earlier subscriptions, groups the bindings
 * array into a list of players per key, and then subscribes only to event types whose key has at
 * least one player. Each subscription ignores the event payload and calls Fire with its captured
 * key. Fire plays every player listed for that key through FeedbackGate. All subscription handles
 * are kept in one list, so both rebinding and OnDestroy can dispose them.
 */
using System;
using System.Collections.Generic;
using Baccarat.Adapters;
using Baccarat.Shell;
using MoreMountains.Feedbacks;
using Minigame.Shell.Fsm;
using UnityEngine;

namespace Baccarat.Views
{
    /// <summary>
    /// ゲーム共通演出レイヤ (Adapters/Runtime/Presentation)。
    /// <see cref="BaccaratEventBus"/> の Enter/Exit イベントを、Inspector 上の
    /// event ⇔ MMF_Player 対応表に従って自動で MMF に釣り電ける薄いブリッジ。
    ///
    /// <para>設計方針:</para>
    /// <list type="bullet">
    /// <item>logic / session には一切触らない。</item>
    /// <item>対応表は Inspector で配列編集 (演出担当がコードを触らず編集可能)。</item>
    /// <item>1 event に複数 MMF を紐づけられる (音 / 光 / 振動 / shake 等を重ね掛け)。</item>
    /// <item>MMF 未設定の binding は no-op。</item>
    /// </list>
    ///
    /// <para>演出担当の編集領域 (貼付・設定用テンプレ):</para>
    /// <code>
    /// // BaccaratEventMmfBinder_Staging に再生用 MMF_Player child を作る。
    /// // Inspector → Binder.bindings に
    /// //   { eventKey = RoundBegin,     mmf = MMF_RoundStartFlash }         // 毎ラウンド
    /// //   { eventKey = DealBegin,      mmf = MMF_DealSting }              // ディール開始
    /// //   { eventKey = DealCardBegin,  mmf = MMF_CardFlyWhoosh }          // カード飛行音
    /// //   { eventKey = CardFlipBegin,  mmf = MMF_CardFlipChime }          // カードめくり音
    /// //   { eventKey = DuelBadgeBegin,  mmf = MMF_DuelImpact }             // 優劣バッジ音
    /// //   { eventKey = WinnerBadgeBegin, mmf = MMF_WinFanfare }            // 勝敗バッジ音
    /// //   { eventKey = CardExitBegin,   mmf = MMF_SweepSlide }             // 役払いカード撤去演出
    /// //   { eventKey = PayoutFlightBegin, mmf = MMF_ChipRain }             // 配当チップ飛行演出
    /// //   { eventKey = ChipFadeOutBegin, mmf = MMF_ChipsVanish }           // フェードアウト演出
    /// //   { eventKey = BustOutEnd,       mmf = MMF_BustFade }              // 破産フェードアウト
    /// // として追加し、Bind で EventBus を渡すと動く。
    /// </code>
    /// <para>注意: Enter→Exit の 2 event を MMF 1 個が触る構成は避け、
    /// 個別に MMF_Player child を並べて重ね掛けで対応する (MMF は event 専用 MonoBehaviour)。</para>
    /// </summary>
    public sealed class BaccaratEventMmfBinder : MonoBehaviour
    {
        /// <summary>
        /// This is one row of the table. Several rows may share an eventKey, and a row whose mmf is
        /// null is dropped when the map is built.
        /// </summary>
        [Serializable]
        public struct Binding
        {
            [Tooltip("発火対象イベント (BaccaratEventKey enum)。")]
            public BaccaratEventKey eventKey;

            [Tooltip("発火時に再生する MMF_Player。null なら no-op。")]
            public MMF_Player mmf;
        }

        /// <summary>
        /// This array is read only inside RebuildMap. Edits made after Bind are not picked up while
        /// the same bus stays bound, because Bind returns early when given that bus again.
        /// </summary>
        [Tooltip("event → MMF の対応表。同じ event に複数 binding 可 (重ね掛け)。\n演出担当が編集する領域: key と MMF_Player を対応付ける。")]
        [SerializeField] private Binding[] bindings;

        /// <summary>
        /// Holds the bus currently subscribed to, so Bind can skip rebinding to the same instance.
        /// </summary>
        private BaccaratEventBus bus;
        /// <summary>
        /// Stores the disposable handles returned by bus.Subscribe, one per subscribed event type.
        /// Disposing them detaches this binder from the bus.
        /// </summary>
        private readonly List<IDisposable> subs = new List<IDisposable>(32);

        // 構築時に eventKey 単位の MMF リストへ変換。
        private Dictionary<BaccaratEventKey, List<MMF_Player>> map;

        /// <summary>BindGame から session.Context.EventBus を渡す正規経路。</summary>
        public void Bind(BaccaratEventBus eventBus)
        {
            // A null bus is ignored, and the current subscriptions stay in place.
            if (eventBus == null) return;
            // Rebinding to the same bus returns before anything is torn down, so subscriptions are
            // never duplicated.
            if (bus == eventBus) return;
            // Old handles must be disposed before bus is replaced; otherwise the previous bus
            // would keep calling Fire.
            UnsubscribeAll();
            bus = eventBus;
            // The map must exist before SubscribeAll runs, because Sub checks it to decide which
            // event types to subscribe to.
            RebuildMap();
            SubscribeAll();
        }

        /// <summary>
        /// Disposes the subscriptions so the bus keeps no handlers pointing at a destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            UnsubscribeAll();
        }

        // ===== 内部 =====

        private void RebuildMap()
        {
            // The capacity is the row count, which is an upper bound on distinct keys. A null
            // array gives an empty map, so Fire and Sub do nothing.
            map = new Dictionary<BaccaratEventKey, List<MMF_Player>>(bindings?.Length ?? 0);
            if (bindings == null) return;
            for (int i = 0; i < bindings.Length; i++)
            {
                var b = bindings[i];
                // Rows without a player are skipped entirely. A key whose rows all lack an MMF
                // never enters the map and is never subscribed.
                if (b.mmf == null) continue;
                // Rows are grouped by key in array order. For example, rows {DealBegin, A},
                // {RoundEnd, null}, {DealBegin, B} give DealBegin → [A, B] and no RoundEnd entry.
                if (!map.TryGetValue(b.eventKey, out var list))
                {
                    list = new List<MMF_Player>(2);
                    map[b.eventKey] = list;
                }
                // Duplicate rows are not merged, so a player listed twice for one key is added,
                // and played, twice.
                list.Add(b.mmf);
            }
        }

        /// <summary>
        /// Every subscription handler calls this, passing the key that was captured when its event
        /// type was subscribed.
        /// </summary>
        private void Fire(BaccaratEventKey key)
        {
            if (map == null) RebuildMap();
            // A key with no list ends here silently.
            if (!map.TryGetValue(key, out var list)) return;
            // Players run in the order their rows appear in bindings.
            for (int i = 0; i < list.Count; i++)
                FeedbackGate.Play(list[i]);
        }

        /// <summary>
        /// Subscribes event types one by one, pairing each with the BaccaratEventKey member of the
        /// same name. Adding a new event needs both a new Sub line here and a matching enum member.
        /// </summary>
        private void SubscribeAll()
        {
            if (map == null) RebuildMap();
            if (map == null) return;

            // Enter/Exit イベントを BaccaratEventKey で結線。
            Sub<RoundBegin>(BaccaratEventKey.RoundBegin);
            Sub<RoundEnd>(BaccaratEventKey.RoundEnd);

            Sub<PhaseEnter>(BaccaratEventKey.PhaseEnter);
            Sub<PhaseExit>(BaccaratEventKey.PhaseExit);

            Sub<MatchingDisplayBegin>(BaccaratEventKey.MatchingDisplayBegin);
            Sub<MatchingDisplayEnd>(BaccaratEventKey.MatchingDisplayEnd);

            Sub<BetTimeIntroBegin>(BaccaratEventKey.BetTimeIntroBegin);
            Sub<BetTimeIntroEnd>(BaccaratEventKey.BetTimeIntroEnd);

            Sub<BetButtonRevealBegin>(BaccaratEventKey.BetButtonRevealBegin);
            Sub<BetButtonRevealEnd>(BaccaratEventKey.BetButtonRevealEnd);

            Sub<BetAcceptingBegin>(BaccaratEventKey.BetAcceptingBegin);
            Sub<BetAcceptingEnd>(BaccaratEventKey.BetAcceptingEnd);

            Sub<BetPlaceBegin>(BaccaratEventKey.BetPlaceBegin);
            Sub<BetPlaceEnd>(BaccaratEventKey.BetPlaceEnd);

            // 取消し
            Sub<BetUndoBegin>(BaccaratEventKey.BetUndoBegin);
            Sub<BetUndoEnd>(BaccaratEventKey.BetUndoEnd);

            // チップ飛行演出
            Sub<ChipPlaceAnimBegin>(BaccaratEventKey.ChipPlaceAnimBegin);
            Sub<ChipPlaceAnimEnd>(BaccaratEventKey.ChipPlaceAnimEnd);

            Sub<BetCloseBegin>(BaccaratEventKey.BetCloseBegin);
            Sub<BetCloseEnd>(BaccaratEventKey.BetCloseEnd);

            Sub<BetSummaryBegin>(BaccaratEventKey.BetSummaryBegin);
            Sub<BetSummaryEnd>(BaccaratEventKey.BetSummaryEnd);

            Sub<DealBegin>(BaccaratEventKey.DealBegin);
            Sub<DealEnd>(BaccaratEventKey.DealEnd);

            Sub<ShoeIntroBegin>(BaccaratEventKey.ShoeIntroBegin);
            Sub<ShoeIntroEnd>(BaccaratEventKey.ShoeIntroEnd);

            Sub<DealCardBegin>(BaccaratEventKey.DealCardBegin);
            Sub<DealCardEnd>(BaccaratEventKey.DealCardEnd);

            Sub<CardFlipBegin>(BaccaratEventKey.CardFlipBegin);
            Sub<CardFlipEnd>(BaccaratEventKey.CardFlipEnd);

            Sub<DramaWaitBegin>(BaccaratEventKey.DramaWaitBegin);
            Sub<DramaWaitEnd>(BaccaratEventKey.DramaWaitEnd);

            Sub<DuelBadgeBegin>(BaccaratEventKey.DuelBadgeBegin);
            Sub<DuelBadgeEnd>(BaccaratEventKey.DuelBadgeEnd);

            Sub<CardRevealBegin>(BaccaratEventKey.CardRevealBegin);
            Sub<CardRevealEnd>(BaccaratEventKey.CardRevealEnd);

            Sub<CardSettleBegin>(BaccaratEventKey.CardSettleBegin);
            Sub<CardSettleEnd>(BaccaratEventKey.CardSettleEnd);

            Sub<NaturalCheckBegin>(BaccaratEventKey.NaturalCheckBegin);
            Sub<NaturalCheckEnd>(BaccaratEventKey.NaturalCheckEnd);

            Sub<PlayerThirdCheckBegin>(BaccaratEventKey.PlayerThirdCheckBegin);
            Sub<PlayerThirdCheckEnd>(BaccaratEventKey.PlayerThirdCheckEnd);
            Sub<PlayerThirdDealBegin>(BaccaratEventKey.PlayerThirdDealBegin);
            Sub<PlayerThirdDealEnd>(BaccaratEventKey.PlayerThirdDealEnd);

            Sub<BankerThirdCheckBegin>(BaccaratEventKey.BankerThirdCheckBegin);
            Sub<BankerThirdCheckEnd>(BaccaratEventKey.BankerThirdCheckEnd);
            Sub<BankerThirdDealBegin>(BaccaratEventKey.BankerThirdDealBegin);
            Sub<BankerThirdDealEnd>(BaccaratEventKey.BankerThirdDealEnd);

            Sub<SettleBegin>(BaccaratEventKey.SettleBegin);
            Sub<SettleEnd>(BaccaratEventKey.SettleEnd);

            Sub<ShowdownBegin>(BaccaratEventKey.ShowdownBegin);
            Sub<ShowdownEnd>(BaccaratEventKey.ShowdownEnd);

            Sub<TotalRevealBegin>(BaccaratEventKey.TotalRevealBegin);
            Sub<TotalRevealEnd>(BaccaratEventKey.TotalRevealEnd);

            Sub<WinnerBadgeBegin>(BaccaratEventKey.WinnerBadgeBegin);
            Sub<WinnerBadgeEnd>(BaccaratEventKey.WinnerBadgeEnd);

            Sub<CommissionCalcBegin>(BaccaratEventKey.CommissionCalcBegin);
            Sub<CommissionCalcEnd>(BaccaratEventKey.CommissionCalcEnd);

            Sub<PayoutFlightBegin>(BaccaratEventKey.PayoutFlightBegin);
            Sub<PayoutFlightEnd>(BaccaratEventKey.PayoutFlightEnd);

            Sub<CardExitBegin>(BaccaratEventKey.CardExitBegin);
            Sub<CardExitEnd>(BaccaratEventKey.CardExitEnd);

            Sub<ChipFadeInBegin>(BaccaratEventKey.ChipFadeInBegin);
            Sub<ChipFadeInEnd>(BaccaratEventKey.ChipFadeInEnd);

            Sub<ChipOnFieldBegin>(BaccaratEventKey.ChipOnFieldBegin);
            Sub<ChipOnFieldEnd>(BaccaratEventKey.ChipOnFieldEnd);

            Sub<ChipFadeOutBegin>(BaccaratEventKey.ChipFadeOutBegin);
            Sub<ChipFadeOutEnd>(BaccaratEventKey.ChipFadeOutEnd);

            Sub<BustOutBegin>(BaccaratEventKey.BustOutBegin);
            Sub<BustOutEnd>(BaccaratEventKey.BustOutEnd);

            Sub<ReconnectBegin>(BaccaratEventKey.ReconnectBegin);
            Sub<ReconnectEnd>(BaccaratEventKey.ReconnectEnd);

            // Value events (一発)
            Sub<BetPlayerChanged>(BaccaratEventKey.BetPlayerChanged);
            Sub<BetBankerChanged>(BaccaratEventKey.BetBankerChanged);
            Sub<BetTieChanged>(BaccaratEventKey.BetTieChanged);
            Sub<BetSliderPreviewChanged>(BaccaratEventKey.BetSliderPreviewChanged);

            Sub<CardDrawn>(BaccaratEventKey.CardDrawn);
            Sub<FinalCardLanded>(BaccaratEventKey.FinalCardLanded);
            Sub<PayoutAwarded>(BaccaratEventKey.PayoutAwarded);

            Sub<ReconnectSucceeded>(BaccaratEventKey.ReconnectSucceeded);
            Sub<ReconnectFailed>(BaccaratEventKey.ReconnectFailed);

            Sub<DealQueueBusy>(BaccaratEventKey.DealQueueBusy);
            Sub<DealQueueDrained>(BaccaratEventKey.DealQueueDrained);
        }

        /// <summary>
        /// Subscribes to T only when its key has at least one player, so events nobody has bound
        /// get no handler at all.
        /// </summary>
        private void Sub<T>(BaccaratEventKey key) where T : struct
        {
            if (!map.ContainsKey(key)) return;
            // The payload is discarded. The lambda carries only key, so values inside the event
            // never change which players run.
            subs.Add(bus.Subscribe<T>(_ => Fire(key)));
        }

        /// <summary>
        /// Runs both before switching buses and on destroy. Null handles are skipped.
        /// </summary>
        private void UnsubscribeAll()
        {
            for (int i = 0; i < subs.Count; i++)
                subs[i]?.Dispose();
            // Clearing the list lets the next SubscribeAll refill it without keeping disposed
            // handles.
            subs.Clear();
        }
    }
}
