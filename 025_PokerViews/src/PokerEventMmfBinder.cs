/*
 * Plays MMF_Player feedbacks when poker events are published on a PokerEventBus, using a table
 * filled in the inspector that pairs event keys with players. Bind switches to a new bus in three
 * steps. It disposes the old subscriptions, rebuilds the key-to-players dictionary from the table,
 * and then subscribes once for each event type whose key has at least one player. Each
 * subscription ignores the event payload and calls Fire with a fixed key, and Fire plays every
 * player listed under that key through FeedbackGate. The subscription list and the map are the
 * state these steps share, and OnDestroy disposes whatever subscriptions are still held.
 */
using System;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// Component that needs an outside caller to hand it a bus through Bind; until then it holds no
    /// subscriptions and plays nothing.
    /// </summary>
    public sealed class PokerEventMmfBinder : MonoBehaviour
    {
        /// <summary>
        /// One row of the inspector table. Rows are read in array order, so for a shared key the
        /// order of rows sets the order in which their players are played.
        /// </summary>
        [Serializable]
        public struct Binding
        {
            [Tooltip("発火対象イベント (PokerEventKey enum)。")]
            public PokerEventKey eventKey;

            [Tooltip("発火時に再生する MMF_Player。null なら no-op。")]
            public MMF_Player mmf;
        }

        /// <summary>
        /// Read only when RebuildMap runs, which happens on the first Bind to a given bus or lazily
        /// from Fire. Edits made after that are not seen until Bind is called with a different bus.
        /// </summary>
        [Tooltip("event → MMF の対応表。同じ event に複数 binding 可 (重ね掛け)。")]
        [SerializeField]
        private Binding[] bindings;

        /// <summary>
        /// The bus the current subscriptions were made on. Bind compares against it to skip a
        /// repeat call with the same instance.
        /// </summary>
        private PokerEventBus bus;
        /// <summary>
        /// Holds one handle per successful Subscribe call, in subscription order. UnsubscribeAll
        /// empties it.
        /// </summary>
        private readonly List<IDisposable> subs = new List<IDisposable>(32);
        /// <summary>
        /// Null until the first RebuildMap. After that it is never null, though it may be empty.
        /// Keys appear only when at least one non-null player is bound to them, so ContainsKey in
        /// SubscribeAll means the event has something to play.
        /// </summary>
        private Dictionary<PokerEventKey, List<MMF_Player>> map;

        /// <summary>
        /// Entry point for wiring. Order matters: old subscriptions are disposed before the field
        /// changes, and the map is rebuilt before SubscribeAll reads it to decide which events to
        /// subscribe.
        /// </summary>
        public void Bind(PokerEventBus eventBus)
        {
            // A null bus is ignored outright, so the existing subscriptions and the old bus stay
            // active rather than being torn down.
            if (eventBus == null) return;
            // Makes repeated Bind calls with the same bus harmless. Without it, every call would
            // add a second handler per event and each feedback would play more than once.
            if (bus == eventBus) return;
            // Must run before bus is overwritten, so that handles from the previous bus are
            // disposed and not leaked alongside the new ones.
            UnsubscribeAll();
            bus = eventBus;
            // Rebuilding here picks up any changes made to bindings since the last bind.
            RebuildMap();
            SubscribeAll();
        }

        /// <summary>
        /// Unity callback. Disposing here releases the bus handlers tied to this component when it
        /// is destroyed.
        /// </summary>
        void OnDestroy()
        {
            UnsubscribeAll();
        }

        /// <summary>
        /// Groups the table by key. Example: rows {RoundBegin, A}, {RoundBegin, B}, {DealBegin,
        /// null} give {RoundBegin: [A, B]}. DealBegin is left out, so SubscribeAll never subscribes
        /// to it.
        /// </summary>
        void RebuildMap()
        {
            // The capacity is the row count, or 0 when the array is null. That is an upper bound
            // on the number of distinct keys.
            map = new Dictionary<PokerEventKey, List<MMF_Player>>(bindings?.Length ?? 0);
            // With no table, the map stays empty but non-null, so callers can rely on it existing
            // after this call.
            if (bindings == null) return;
            for (int i = 0; i < bindings.Length; i++)
            {
                Binding b = bindings[i];
                // Uses Unity's overloaded null check on MMF_Player, so unassigned slots and
                // destroyed references are both skipped.
                if (b.mmf == null) continue;
                // The first row for a key creates its list, and later rows with the same key
                // append to it. Duplicates are not removed: listing one player twice makes it play
                // twice.
                if (!map.TryGetValue(b.eventKey, out List<MMF_Player> list))
                {
                    list = new List<MMF_Player>(2);
                    map[b.eventKey] = list;
                }
                list.Add(b.mmf);
            }
        }

        /// <summary>
        /// Runs inside the bus callbacks. It looks up the key and plays its players one after
        /// another in table order.
        /// </summary>
        void Fire(PokerEventKey key)
        {
            // Guards against a call before any map exists. After RebuildMap the map is non-null.
            if (map == null) RebuildMap();
            // A key with no players returns without doing anything. This can happen for an event
            // that is subscribed but whose map entry is missing.
            if (!map.TryGetValue(key, out List<MMF_Player> list)) return;
            // Each player goes through FeedbackGate.Play rather than being played directly, so any
            // gating it applies is shared by every binding.
            for (int i = 0; i < list.Count; i++)
                FeedbackGate.Play(list[i]);
        }

        /// <summary>
        /// Called from Bind after bus is set, so bus is non-null here. An event with no branch
        /// below is never subscribed, even if it has a binding in the table.
        /// </summary>
        void SubscribeAll()
        {
            // Builds the map lazily if it has never been built.
            if (map == null) RebuildMap();
            if (map == null) return;
            // Every branch follows the same pattern. It subscribes to the event type only when its
            // key is in the map, and it passes the matching enum value to Fire. To support a new
            // event, add a branch here with a matching type and key.
            if (map.ContainsKey(PokerEventKey.RoundBegin))
                subs.Add(bus.Subscribe<RoundBegin>(_ => Fire(PokerEventKey.RoundBegin)));
            if (map.ContainsKey(PokerEventKey.RoundEnd))
                subs.Add(bus.Subscribe<RoundEnd>(_ => Fire(PokerEventKey.RoundEnd)));
            if (map.ContainsKey(PokerEventKey.PhaseEnter))
                subs.Add(bus.Subscribe<PhaseEnter>(_ => Fire(PokerEventKey.PhaseEnter)));
            if (map.ContainsKey(PokerEventKey.PhaseExit))
                subs.Add(bus.Subscribe<PhaseExit>(_ => Fire(PokerEventKey.PhaseExit)));
            if (map.ContainsKey(PokerEventKey.AnteCollectBegin))
                subs.Add(bus.Subscribe<AnteCollectBegin>(_ => Fire(PokerEventKey.AnteCollectBegin)));
            if (map.ContainsKey(PokerEventKey.AntePlayerCharged))
                subs.Add(bus.Subscribe<AntePlayerCharged>(_ => Fire(PokerEventKey.AntePlayerCharged)));
            if (map.ContainsKey(PokerEventKey.AnteCollectEnd))
                subs.Add(bus.Subscribe<AnteCollectEnd>(_ => Fire(PokerEventKey.AnteCollectEnd)));
            if (map.ContainsKey(PokerEventKey.DealBegin))
                subs.Add(bus.Subscribe<DealBegin>(_ => Fire(PokerEventKey.DealBegin)));
            if (map.ContainsKey(PokerEventKey.DealCardBegin))
                subs.Add(bus.Subscribe<DealCardBegin>(_ => Fire(PokerEventKey.DealCardBegin)));
            if (map.ContainsKey(PokerEventKey.DealCardEnd))
                subs.Add(bus.Subscribe<DealCardEnd>(_ => Fire(PokerEventKey.DealCardEnd)));
            if (map.ContainsKey(PokerEventKey.DealEnd))
                subs.Add(bus.Subscribe<DealEnd>(_ => Fire(PokerEventKey.DealEnd)));
            if (map.ContainsKey(PokerEventKey.TurnBegin))
                subs.Add(bus.Subscribe<TurnBegin>(_ => Fire(PokerEventKey.TurnBegin)));
            if (map.ContainsKey(PokerEventKey.TurnEnd))
                subs.Add(bus.Subscribe<TurnEnd>(_ => Fire(PokerEventKey.TurnEnd)));
            if (map.ContainsKey(PokerEventKey.BetPlaceBegin))
                subs.Add(bus.Subscribe<BetPlaceBegin>(_ => Fire(PokerEventKey.BetPlaceBegin)));
            if (map.ContainsKey(PokerEventKey.BetPlaceEnd))
                subs.Add(bus.Subscribe<BetPlaceEnd>(_ => Fire(PokerEventKey.BetPlaceEnd)));
            if (map.ContainsKey(PokerEventKey.BetSliderPreviewChanged))
                subs.Add(bus.Subscribe<BetSliderPreviewChanged>(_ => Fire(PokerEventKey.BetSliderPreviewChanged)));
            if (map.ContainsKey(PokerEventKey.DrawSelectBegin))
                subs.Add(bus.Subscribe<DrawSelectBegin>(_ => Fire(PokerEventKey.DrawSelectBegin)));
            if (map.ContainsKey(PokerEventKey.DrawSelectionChanged))
                subs.Add(bus.Subscribe<DrawSelectionChanged>(_ => Fire(PokerEventKey.DrawSelectionChanged)));
            if (map.ContainsKey(PokerEventKey.DrawSelectEnd))
                subs.Add(bus.Subscribe<DrawSelectEnd>(_ => Fire(PokerEventKey.DrawSelectEnd)));
            if (map.ContainsKey(PokerEventKey.DrawDiscardBegin))
                subs.Add(bus.Subscribe<DrawDiscardBegin>(_ => Fire(PokerEventKey.DrawDiscardBegin)));
            if (map.ContainsKey(PokerEventKey.DrawDiscardCard))
                subs.Add(bus.Subscribe<DrawDiscardCard>(_ => Fire(PokerEventKey.DrawDiscardCard)));
            if (map.ContainsKey(PokerEventKey.DrawDiscardEnd))
                subs.Add(bus.Subscribe<DrawDiscardEnd>(_ => Fire(PokerEventKey.DrawDiscardEnd)));
            if (map.ContainsKey(PokerEventKey.DrawReplaceBegin))
                subs.Add(bus.Subscribe<DrawReplaceBegin>(_ => Fire(PokerEventKey.DrawReplaceBegin)));
            if (map.ContainsKey(PokerEventKey.DrawReplaceCard))
                subs.Add(bus.Subscribe<DrawReplaceCard>(_ => Fire(PokerEventKey.DrawReplaceCard)));
            if (map.ContainsKey(PokerEventKey.DrawReplaceEnd))
                subs.Add(bus.Subscribe<DrawReplaceEnd>(_ => Fire(PokerEventKey.DrawReplaceEnd)));
            if (map.ContainsKey(PokerEventKey.ShowdownBegin))
                subs.Add(bus.Subscribe<ShowdownBegin>(_ => Fire(PokerEventKey.ShowdownBegin)));
            if (map.ContainsKey(PokerEventKey.RevealBegin))
                subs.Add(bus.Subscribe<RevealBegin>(_ => Fire(PokerEventKey.RevealBegin)));
            if (map.ContainsKey(PokerEventKey.RevealEnd))
                subs.Add(bus.Subscribe<RevealEnd>(_ => Fire(PokerEventKey.RevealEnd)));
            if (map.ContainsKey(PokerEventKey.ShowdownEnd))
                subs.Add(bus.Subscribe<ShowdownEnd>(_ => Fire(PokerEventKey.ShowdownEnd)));
            if (map.ContainsKey(PokerEventKey.PotDistributeBegin))
                subs.Add(bus.Subscribe<PotDistributeBegin>(_ => Fire(PokerEventKey.PotDistributeBegin)));
            if (map.ContainsKey(PokerEventKey.PotAwarded))
                subs.Add(bus.Subscribe<PotAwarded>(_ => Fire(PokerEventKey.PotAwarded)));
            if (map.ContainsKey(PokerEventKey.PotDistributeEnd))
                subs.Add(bus.Subscribe<PotDistributeEnd>(_ => Fire(PokerEventKey.PotDistributeEnd)));
            if (map.ContainsKey(PokerEventKey.BustOutBegin))
                subs.Add(bus.Subscribe<BustOutBegin>(_ => Fire(PokerEventKey.BustOutBegin)));
            if (map.ContainsKey(PokerEventKey.BustOutEnd))
                subs.Add(bus.Subscribe<BustOutEnd>(_ => Fire(PokerEventKey.BustOutEnd)));
            if (map.ContainsKey(PokerEventKey.ReconnectBegin))
                subs.Add(bus.Subscribe<ReconnectBegin>(_ => Fire(PokerEventKey.ReconnectBegin)));
            if (map.ContainsKey(PokerEventKey.ReconnectSucceeded))
                subs.Add(bus.Subscribe<ReconnectSucceeded>(_ => Fire(PokerEventKey.ReconnectSucceeded)));
            if (map.ContainsKey(PokerEventKey.ReconnectFailed))
                subs.Add(bus.Subscribe<ReconnectFailed>(_ => Fire(PokerEventKey.ReconnectFailed)));
            if (map.ContainsKey(PokerEventKey.ReconnectEnd))
                subs.Add(bus.Subscribe<ReconnectEnd>(_ => Fire(PokerEventKey.ReconnectEnd)));
            if (map.ContainsKey(PokerEventKey.ChipPlaceAnimBegin))
                subs.Add(bus.Subscribe<ChipPlaceAnimBegin>(_ => Fire(PokerEventKey.ChipPlaceAnimBegin)));
            if (map.ContainsKey(PokerEventKey.ChipPlaceAnimEnd))
                subs.Add(bus.Subscribe<ChipPlaceAnimEnd>(_ => Fire(PokerEventKey.ChipPlaceAnimEnd)));
            if (map.ContainsKey(PokerEventKey.ChipsToWinnerBegin))
                subs.Add(bus.Subscribe<ChipsToWinnerBegin>(_ => Fire(PokerEventKey.ChipsToWinnerBegin)));
            if (map.ContainsKey(PokerEventKey.ChipsToWinnerEnd))
                subs.Add(bus.Subscribe<ChipsToWinnerEnd>(_ => Fire(PokerEventKey.ChipsToWinnerEnd)));
            if (map.ContainsKey(PokerEventKey.MatchingDisplayBegin))
                subs.Add(bus.Subscribe<MatchingDisplayBegin>(_ => Fire(PokerEventKey.MatchingDisplayBegin)));
            if (map.ContainsKey(PokerEventKey.MatchingDisplayEnd))
                subs.Add(bus.Subscribe<MatchingDisplayEnd>(_ => Fire(PokerEventKey.MatchingDisplayEnd)));
            if (map.ContainsKey(PokerEventKey.PostMatchingDelayBegin))
                subs.Add(bus.Subscribe<PostMatchingDelayBegin>(_ => Fire(PokerEventKey.PostMatchingDelayBegin)));
            if (map.ContainsKey(PokerEventKey.PostMatchingDelayEnd))
                subs.Add(bus.Subscribe<PostMatchingDelayEnd>(_ => Fire(PokerEventKey.PostMatchingDelayEnd)));
            if (map.ContainsKey(PokerEventKey.StartIntroBegin))
                subs.Add(bus.Subscribe<StartIntroBegin>(_ => Fire(PokerEventKey.StartIntroBegin)));
            if (map.ContainsKey(PokerEventKey.StartIntroEnd))
                subs.Add(bus.Subscribe<StartIntroEnd>(_ => Fire(PokerEventKey.StartIntroEnd)));
            if (map.ContainsKey(PokerEventKey.PreDealDelayBegin))
                subs.Add(bus.Subscribe<PreDealDelayBegin>(_ => Fire(PokerEventKey.PreDealDelayBegin)));
            if (map.ContainsKey(PokerEventKey.PreDealDelayEnd))
                subs.Add(bus.Subscribe<PreDealDelayEnd>(_ => Fire(PokerEventKey.PreDealDelayEnd)));
            if (map.ContainsKey(PokerEventKey.PostDealDelayBegin))
                subs.Add(bus.Subscribe<PostDealDelayBegin>(_ => Fire(PokerEventKey.PostDealDelayBegin)));
            if (map.ContainsKey(PokerEventKey.PostDealDelayEnd))
                subs.Add(bus.Subscribe<PostDealDelayEnd>(_ => Fire(PokerEventKey.PostDealDelayEnd)));
            if (map.ContainsKey(PokerEventKey.CardSelectIntroBegin))
                subs.Add(bus.Subscribe<CardSelectIntroBegin>(_ => Fire(PokerEventKey.CardSelectIntroBegin)));
            if (map.ContainsKey(PokerEventKey.CardSelectIntroEnd))
                subs.Add(bus.Subscribe<CardSelectIntroEnd>(_ => Fire(PokerEventKey.CardSelectIntroEnd)));
            if (map.ContainsKey(PokerEventKey.DrawButtonRevealBegin))
                subs.Add(bus.Subscribe<DrawButtonRevealBegin>(_ => Fire(PokerEventKey.DrawButtonRevealBegin)));
            if (map.ContainsKey(PokerEventKey.DrawButtonRevealEnd))
                subs.Add(bus.Subscribe<DrawButtonRevealEnd>(_ => Fire(PokerEventKey.DrawButtonRevealEnd)));
            if (map.ContainsKey(PokerEventKey.BetTimeIntroBegin))
                subs.Add(bus.Subscribe<BetTimeIntroBegin>(_ => Fire(PokerEventKey.BetTimeIntroBegin)));
            if (map.ContainsKey(PokerEventKey.BetTimeIntroEnd))
                subs.Add(bus.Subscribe<BetTimeIntroEnd>(_ => Fire(PokerEventKey.BetTimeIntroEnd)));
            if (map.ContainsKey(PokerEventKey.BetButtonRevealBegin))
                subs.Add(bus.Subscribe<BetButtonRevealBegin>(_ => Fire(PokerEventKey.BetButtonRevealBegin)));
            if (map.ContainsKey(PokerEventKey.BetButtonRevealEnd))
                subs.Add(bus.Subscribe<BetButtonRevealEnd>(_ => Fire(PokerEventKey.BetButtonRevealEnd)));
            if (map.ContainsKey(PokerEventKey.DuelBadgeBegin))
                subs.Add(bus.Subscribe<DuelBadgeBegin>(_ => Fire(PokerEventKey.DuelBadgeBegin)));
            if (map.ContainsKey(PokerEventKey.DuelBadgeEnd))
                subs.Add(bus.Subscribe<DuelBadgeEnd>(_ => Fire(PokerEventKey.DuelBadgeEnd)));
            if (map.ContainsKey(PokerEventKey.PreHandRankDelayBegin))
                subs.Add(bus.Subscribe<PreHandRankDelayBegin>(_ => Fire(PokerEventKey.PreHandRankDelayBegin)));
            if (map.ContainsKey(PokerEventKey.PreHandRankDelayEnd))
                subs.Add(bus.Subscribe<PreHandRankDelayEnd>(_ => Fire(PokerEventKey.PreHandRankDelayEnd)));
            if (map.ContainsKey(PokerEventKey.HandRankRevealBegin))
                subs.Add(bus.Subscribe<HandRankRevealBegin>(_ => Fire(PokerEventKey.HandRankRevealBegin)));
            if (map.ContainsKey(PokerEventKey.HandRankRevealEnd))
                subs.Add(bus.Subscribe<HandRankRevealEnd>(_ => Fire(PokerEventKey.HandRankRevealEnd)));
            if (map.ContainsKey(PokerEventKey.PreWinLoseDelayBegin))
                subs.Add(bus.Subscribe<PreWinLoseDelayBegin>(_ => Fire(PokerEventKey.PreWinLoseDelayBegin)));
            if (map.ContainsKey(PokerEventKey.PreWinLoseDelayEnd))
                subs.Add(bus.Subscribe<PreWinLoseDelayEnd>(_ => Fire(PokerEventKey.PreWinLoseDelayEnd)));
            if (map.ContainsKey(PokerEventKey.WinLoseRevealBegin))
                subs.Add(bus.Subscribe<WinLoseRevealBegin>(_ => Fire(PokerEventKey.WinLoseRevealBegin)));
            if (map.ContainsKey(PokerEventKey.WinLoseRevealEnd))
                subs.Add(bus.Subscribe<WinLoseRevealEnd>(_ => Fire(PokerEventKey.WinLoseRevealEnd)));
            if (map.ContainsKey(PokerEventKey.PreChipMoveDelayBegin))
                subs.Add(bus.Subscribe<PreChipMoveDelayBegin>(_ => Fire(PokerEventKey.PreChipMoveDelayBegin)));
            if (map.ContainsKey(PokerEventKey.PreChipMoveDelayEnd))
                subs.Add(bus.Subscribe<PreChipMoveDelayEnd>(_ => Fire(PokerEventKey.PreChipMoveDelayEnd)));
            if (map.ContainsKey(PokerEventKey.TurnEndDisplayBegin))
                subs.Add(bus.Subscribe<TurnEndDisplayBegin>(_ => Fire(PokerEventKey.TurnEndDisplayBegin)));
            if (map.ContainsKey(PokerEventKey.TurnEndDisplayEnd))
                subs.Add(bus.Subscribe<TurnEndDisplayEnd>(_ => Fire(PokerEventKey.TurnEndDisplayEnd)));
            if (map.ContainsKey(PokerEventKey.DrawTurnBegin))
                subs.Add(bus.Subscribe<DrawTurnBegin>(_ => Fire(PokerEventKey.DrawTurnBegin)));
            if (map.ContainsKey(PokerEventKey.DrawTurnEnd))
                subs.Add(bus.Subscribe<DrawTurnEnd>(_ => Fire(PokerEventKey.DrawTurnEnd)));
            if (map.ContainsKey(PokerEventKey.BetTurnBegin))
                subs.Add(bus.Subscribe<BetTurnBegin>(_ => Fire(PokerEventKey.BetTurnBegin)));
            if (map.ContainsKey(PokerEventKey.BetTurnEnd))
                subs.Add(bus.Subscribe<BetTurnEnd>(_ => Fire(PokerEventKey.BetTurnEnd)));
            // The handlers discard the event instance. Even NPC think events carry no data to Fire
            // beyond their key.
            if (map.ContainsKey(PokerEventKey.NpcThinkBegin))
                subs.Add(bus.Subscribe<NpcThinkBegin>(_ => Fire(PokerEventKey.NpcThinkBegin)));
            if (map.ContainsKey(PokerEventKey.NpcThinkEnd))
                subs.Add(bus.Subscribe<NpcThinkEnd>(_ => Fire(PokerEventKey.NpcThinkEnd)));
        }

        /// <summary>
        /// Disposes handles in the order they were made. Null entries are skipped.
        /// </summary>
        void UnsubscribeAll()
        {
            for (int i = 0; i < subs.Count; i++)
                subs[i]?.Dispose();
            // Clearing keeps old handles from being disposed a second time by a later Bind or
            // OnDestroy, and lets SubscribeAll start from an empty list.
            subs.Clear();
        }
    }
}
