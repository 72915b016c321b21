/*
 * Connects the slot's state objects to the graph and to the global transition broadcast. When
 * enabled, it waits for the controller and its states to exist. It then subscribes a pair of
 * closures to each state, each closure carrying that state's graph key, and records them so they
 * can be removed on disable. An exit event marks the leaving node as transitioning and raises a
 * begin event. The next enter event makes the new node the only active one and raises an end
 * event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirelix {
    /// <summary>
    /// Drives SlotStateGraph visualization from the SlotController state machine. It subscribes to each
    /// state's enter/exit events (EnterFromEvent / ExitToEvent) and sets node Active / Transitioning on the
    /// graph if one is assigned; it also raises StateTransitionEvents.
    /// </summary>
    [DisallowMultipleComponent]
    public class SlotStateMachineBridge : MonoBehaviour {
        [SerializeField] SlotController slot;
        [SerializeField] SlotStateGraph graph;
        [SerializeField] bool logTransitions;

        public string ActiveKey { get { return activeKey; } }
        public SlotStateGraph Graph { get { return graph; } }

        /// <summary>
        /// Maps each state object to its graph key so the other side of a transition can be named.
        /// Only Map fills it.
        /// </summary>
        readonly Dictionary<State<SlotController>, string> keyByState = new Dictionary<State<SlotController>, string>();
        /// <summary>
        /// Keeps the exact delegate instances added to each state's events, because removing a
        /// newly built lambda would not detach the original.
        /// </summary>
        readonly List<Hook> hooks = new List<Hook>();
        string activeKey;

        struct Hook { public State<SlotController> State; public Action<State<SlotController>> Enter; public Action<State<SlotController>> Exit; }

        void Awake() {
            if (slot == null) slot = GetComponent<SlotController>();
            if (slot == null) slot = GetComponentInParent<SlotController>();
        }

        void OnEnable() { StartCoroutine(WireWhenReady()); }
        void OnDisable() { Unwire(); }

        // Wait for the slot singleton and for the machine's states to be built before wiring.
        System.Collections.IEnumerator WireWhenReady() {
            // Polls once per frame until a controller is found; a slot set in the inspector or
            // found in Awake skips this loop.
            while (slot == null) { slot = SlotController.CurrentSlot; yield return null; }
            while (slot.iddleState == null) yield return null;
            Wire();
            SetActive(SlotStateGraph.Iddle);
        }

        void Wire() {
            // Prevents a second subscription if wiring runs again while hooks are still
            // registered.
            if (hooks.Count > 0) return;
            Map(slot.iddleState, SlotStateGraph.Iddle);
            Map(slot.preSpinState, SlotStateGraph.PreSpin);
            Map(slot.spinState, SlotStateGraph.Spin);
            Map(slot.winState, SlotStateGraph.Win);
            Map(slot.looseState, SlotStateGraph.Loose);
            Map(slot.freeInputWinState, SlotStateGraph.FreeInputWin);
        }

        void Map(State<SlotController> st, string key) {
            if (st == null) return;
            keyByState[st] = key;
            // Each closure captures its own key, so the same two handlers serve all six states.
            Action<State<SlotController>> enter = (State<SlotController> old) => HandleEnter(key, old);
            Action<State<SlotController>> exit = (State<SlotController> next) => HandleExit(key, next);
            st.EnterFromEvent += enter;
            st.ExitToEvent += exit;
            hooks.Add(new Hook { State = st, Enter = enter, Exit = exit });
        }

        void Unwire() {
            foreach (Hook h in hooks) {
                if (h.State != null) { h.State.EnterFromEvent -= h.Enter; h.State.ExitToEvent -= h.Exit; }
            }
            hooks.Clear();
            keyByState.Clear();
        }

        /// <summary>
        /// Runs while the old state is leaving. The node stays active and also shows as
        /// transitioning until the enter handler clears both flags.
        /// </summary>
        void HandleExit(string fromKey, State<SlotController> next) {
            string toKey = KeyOf(next);
            if (graph != null) { SlotStateNode fn = graph.FindNode(fromKey); if (fn != null) fn.Transitioning = true; }
            if (logTransitions) Debug.Log("[FSM] begin  " + fromKey + " -> " + toKey);
            StateTransitionEvents.RaiseBegin(fromKey, toKey);
        }

        void HandleEnter(string toKey, State<SlotController> old) {
            string fromKey = KeyOf(old);
            SetActive(toKey);
            if (logTransitions) Debug.Log("[FSM] end    " + fromKey + " -> " + toKey);
            StateTransitionEvents.RaiseEnd(fromKey, toKey);
        }

        void SetActive(string toKey) {
            activeKey = toKey;
            if (graph == null) return;
            graph.ClearActive();
            SlotStateNode n = graph.FindNode(toKey);
            if (n != null) n.Active = true;
        }

        string KeyOf(State<SlotController> st) {
            // A null neighbour state is reported as "(start)", and an unmapped state falls back to
            // its ToString text.
            if (st == null) return "(start)";
            string k;
            return keyByState.TryGetValue(st, out k) ? k : st.ToString();
        }
    }
}
