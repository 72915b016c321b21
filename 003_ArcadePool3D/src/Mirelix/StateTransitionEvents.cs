using System;
using UnityEngine;

namespace Mirelix {
    /// <summary>Payload for a slot state transition.</summary>
    public struct StateTransition {
        public readonly string From;
        public readonly string To;
        public StateTransition(string from, string to) { From = from; To = to; }
        public override string ToString() { return From + " -> " + To; }
    }

    /// <summary>
    /// Central broadcast of slot state transitions so feedback (MoreMountains) binds to events instead of having
    /// the flow call it — e.g. StateTransitionEvents.TransitionEnd += here.
    /// </summary>
    public static class StateTransitionEvents {
        /// <summary>
        /// These events are static and outlive scenes. Subscribers stay referenced until they
        /// remove their handlers.
        /// </summary>
        public static event Action<StateTransition> TransitionBegin;
        public static event Action<StateTransition> TransitionEnd;

        /// <summary>
        /// Nothing is raised when there are no listeners. Handlers run synchronously in
        /// subscription order.
        /// </summary>
        public static void RaiseBegin(string from, string to) { if (TransitionBegin != null) TransitionBegin(new StateTransition(from, to)); }
        public static void RaiseEnd(string from, string to) { if (TransitionEnd != null) TransitionEnd(new StateTransition(from, to)); }
    }
}
