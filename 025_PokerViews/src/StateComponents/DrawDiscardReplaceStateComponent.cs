/*
 * Covers three steps of a player's draw: selecting cards, discarding them, and receiving
 * replacements. Each step has a Begin/End MMF pair, six slots in all. Every event carries the
 * seat. The discard and replace Begin events also carry the chosen card indices, and the select
 * End event carries the final selection mask, but these values reach only the log.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    [AddComponentMenu("Poker/State Components/Draw/Draw DiscardReplace State")]
    public sealed class DrawDiscardReplaceStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks — Discard")]
        [SerializeField] private MMF_Player mmfOnDrawDiscardBegin;
        [SerializeField] private MMF_Player mmfOnDrawDiscardEnd;

        [Header("MMF Feedbacks — Replace")]
        [SerializeField] private MMF_Player mmfOnDrawReplaceBegin;
        [SerializeField] private MMF_Player mmfOnDrawReplaceEnd;

        [Header("MMF Feedbacks — Select")]
        [SerializeField] private MMF_Player mmfOnDrawSelectBegin;
        [SerializeField] private MMF_Player mmfOnDrawSelectEnd;

        protected override void SubscribeAll()
        {
            Subscribe<DrawDiscardBegin>(ev =>
            {
                // Indices may be null; the ?? 0 makes the log show n=0 rather than throw.
                Log($"DrawDiscardBegin s{ev.Seat} n={ev.Indices?.Length ?? 0}");
                SafePlay(mmfOnDrawDiscardBegin);
            });
            Subscribe<DrawDiscardEnd>(ev =>
            {
                Log($"DrawDiscardEnd s{ev.Seat}");
                SafePlay(mmfOnDrawDiscardEnd);
            });
            Subscribe<DrawReplaceBegin>(ev =>
            {
                Log($"DrawReplaceBegin s{ev.Seat} n={ev.Indices?.Length ?? 0}");
                SafePlay(mmfOnDrawReplaceBegin);
            });
            Subscribe<DrawReplaceEnd>(ev =>
            {
                Log($"DrawReplaceEnd s{ev.Seat}");
                SafePlay(mmfOnDrawReplaceEnd);
            });
            Subscribe<DrawSelectBegin>(ev =>
            {
                Log($"DrawSelectBegin s{ev.Seat}");
                SafePlay(mmfOnDrawSelectBegin);
            });
            Subscribe<DrawSelectEnd>(ev =>
            {
                // X2 prints the mask as at least two uppercase hex digits, so a mask of 5 logs
                // mask=0x05.
                Log($"DrawSelectEnd s{ev.Seat} mask=0x{ev.FinalMask:X2}");
                SafePlay(mmfOnDrawSelectEnd);
            });
        }
    }
}
