/*
 * Plays configured feedback players when any slot state transition begins or ends. For each phase,
 * the global player runs first if it is assigned. Then the override whose destination key equals
 * the transition's To runs, if one exists. Handlers are attached only while the component is
 * enabled.
 */
using System;
using System.Collections.Generic;
using FenmeLia.Shared.Views;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace Mirelix {
    /// <summary>
    /// Attach to the slot root; on a global transition event, runs the matching MoreMountains feedback player.
    /// </summary>
    public class StateMMFBinding : MonoBehaviour {
        [Serializable]
        public class StateFeedback {
            [Tooltip("Destination state key, e.g. Spin / Win / Loose / FreeInputWin")]
            public string toStateKey;
            public MMF_Player onBegin;
            public MMF_Player onEnd;
        }

        [Header("Global feedbacks (any transition)")]
        [SerializeField] MMF_Player globalBegin;
        [SerializeField] MMF_Player globalEnd;
        [Header("Per-destination overrides")]
        [SerializeField] List<StateFeedback> overrides = new List<StateFeedback>();

        void OnEnable() {
            StateTransitionEvents.TransitionBegin += OnBegin;
            StateTransitionEvents.TransitionEnd += OnEnd;
        }

        /// <summary>
        /// The events are static, so without this unsubscribe they would keep calling a disabled or
        /// destroyed component.
        /// </summary>
        void OnDisable() {
            StateTransitionEvents.TransitionBegin -= OnBegin;
            StateTransitionEvents.TransitionEnd -= OnEnd;
        }

        void OnBegin(StateTransition t) {
            Play(globalBegin);
            StateFeedback sf = Find(t.To);
            if (sf != null) Play(sf.onBegin);
        }

        void OnEnd(StateTransition t) {
            Play(globalEnd);
            StateFeedback sf = Find(t.To);
            if (sf != null) Play(sf.onEnd);
        }

        /// <summary>
        /// The first matching entry wins and later duplicates are ignored; null entries are
        /// skipped.
        /// </summary>
        StateFeedback Find(string toKey) {
            for (int i = 0; i < overrides.Count; i++) {
                StateFeedback f = overrides[i];
                if (f != null && f.toStateKey == toKey) return f;
            }
            return null;
        }

        /// <summary>
        /// Unassigned players are skipped so that empty inspector fields do nothing. Playback
        /// itself goes through FeedbackGate.
        /// </summary>
        static void Play(MMF_Player player) {
            if (player != null) FeedbackGate.Play(player);
        }
    }
}
