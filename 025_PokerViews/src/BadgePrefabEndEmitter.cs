/*
 * Turns the end of a prefab's animation into a typed end event on the poker event bus. Each
 * component is set in the Inspector to one EndType. When EmitEnd runs, it finds the bus through
 * the scene's PokerGame session and publishes the event for that type. Seat and action are plain
 * fields that a spawner may overwrite with SetSeat and SetAction, so they must be set before
 * EmitEnd fires to reach the event. Without a bus nothing is published and only a warning is
 * logged.
 */
using System;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// prefab End event 発火 component。
    /// 各 badge / intro / reveal prefab の MMF_Player.Events.OnComplete から
    /// EmitEnd() を呼ぶと、紐づく per-type End event を publish する。
    /// seat / action は <c>SetSeat</c> / <c>SetAction</c> 経由で per-call 注入できる。
    /// </summary>
    public sealed class BadgePrefabEndEmitter : MonoBehaviour
    {
        /// <summary>
        /// None is the field's default value, so a component nobody configured falls to the default
        /// branch of EmitEnd and publishes nothing.
        /// </summary>
        public enum EndType
        {
            None,
            TurnEndDisplay,
            BetActionBadge,
            WinLoseReveal,
            HandRankReveal,
            StartIntro,
            CardSelectIntro,
            BetTimeIntro,
            DuelBadge,
            DrawButtonReveal,
            BetButtonReveal,
        }

        [Tooltip("Publish する End event の種類。MMF_Player.Events.OnComplete からこの component の EmitEnd() を呼ぶ。")]
        [SerializeField] private EndType endType;

        /// <summary>
        /// Only TurnEndDisplay and BetActionBadge read this value; if no spawner sets it, -1 is
        /// published as is.
        /// </summary>
        [Tooltip("Per-seat event (TurnEndDisplay / BetActionBadge) の seat index。-1 = 無関係 (WinLoseReveal 等)。\nspawner (PokerTurnActionBadge 等) から <see cref=\"SetSeat\"/> で動的に設定可能。")]
        [SerializeField] private int seat = -1;

        /// <summary>
        /// Read only by the BetActionBadge case and passed into the event without any check against
        /// the listed words.
        /// </summary>
        [Tooltip("BetActionBadge 用 action 文字列 (Bet / Call / Check / Fold / AllIn)。\nspawner から <see cref=\"SetAction\"/> で動的に設定可能。")]
        [SerializeField] private string action = "";

        /// <summary>
        /// Defaults to on, so every emit is logged unless it is switched off per prefab.
        /// </summary>
        [Tooltip("debug ログを出すか。On にすると EmitEnd 呼出時に Console に出力する。")]
        [SerializeField] private bool verbose = true;

        /// <summary>Spawner から per-show seat を注入する。</summary>
        public void SetSeat(int s)
        {
            seat = s;
        }

        /// <summary>Spawner から per-show action を注入する。</summary>
        public void SetAction(string a)
        {
            // Null becomes empty, so this setter never leaves a null in the log line or in the
            // BetActionBadgeEnd payload.
            action = a ?? string.Empty;
        }

        public void EmitEnd()
        {
            // The bus is resolved again on every call rather than cached, so it follows whatever
            // session PokerGame holds at that moment, at the cost of a scene search per emit.
            var bus = ResolveBus();
            if (bus == null)
            {
                Debug.LogWarning($"[BadgePrefabEndEmitter] {name}: EventBus unresolved (PokerGame.Session not ready?) — End publish skipped");
                return;
            }
            if (verbose) Debug.Log($"[BadgePrefabEndEmitter] {name}: EmitEnd endType={endType} seat={seat} action='{action}'");
            // Each case maps one EndType to one event type; only the two per-seat cases carry
            // payload.
            switch (endType)
            {
                case EndType.TurnEndDisplay:
                    bus.Publish(new TurnEndDisplayEnd(seat));
                    break;
                case EndType.BetActionBadge:
                    bus.Publish(new BetActionBadgeEnd(seat, action));
                    break;
                case EndType.WinLoseReveal:
                    bus.Publish(new WinLoseRevealEnd());
                    break;
                case EndType.HandRankReveal:
                    bus.Publish(new HandRankRevealEnd());
                    break;
                case EndType.StartIntro:
                    bus.Publish(new StartIntroEnd());
                    break;
                case EndType.CardSelectIntro:
                    bus.Publish(new CardSelectIntroEnd());
                    break;
                case EndType.BetTimeIntro:
                    bus.Publish(new BetTimeIntroEnd());
                    break;
                case EndType.DuelBadge:
                    bus.Publish(new DuelBadgeEnd());
                    break;
                case EndType.DrawButtonReveal:
                    bus.Publish(new DrawButtonRevealEnd());
                    break;
                case EndType.BetButtonReveal:
                    bus.Publish(new BetButtonRevealEnd());
                    break;
                // Reached for None and also for any stored integer that matches no listed member.
                default:
                    Debug.LogWarning($"[BadgePrefabEndEmitter] {name}: endType=None — no event published (Inspector 未設定)");
                    break;
            }
        }

        private PokerEventBus ResolveBus()
        {
            var pg = UnityEngine.Object.FindAnyObjectByType<global::Poker.Views.PokerGame>();
            // The null-conditional chain gives null when no PokerGame exists, or when its Session
            // or EventBus is null; EmitEnd treats all of these the same way.
            return pg?.Session?.EventBus;
        }
    }
}
