/*
 * Holds the node graph that mirrors the slot state machine, with one string key per state. Callers
 * look up a node by key, or reset every node's highlight flags before marking a new one.
 */
using UnityEngine;
using XNode;

namespace Mirelix {
    /// <summary>
    /// Visual graph of the slot state machine. Node keys use the SlotController state names.
    /// </summary>
    [CreateAssetMenu(fileName = "SlotStateGraph", menuName = "Slot/Slot State Graph")]
    public class SlotStateGraph : NodeGraph {
        public const string Iddle = "Iddle";
        public const string PreSpin = "PreSpin";
        public const string Spin = "Spin";
        public const string Win = "Win";
        public const string Loose = "Loose";
        public const string FreeInputWin = "FreeInputWin";
        public static readonly string[] DefaultKeys = { Iddle, PreSpin, Spin, Win, Loose, FreeInputWin };

        /// <summary>
        /// Scans the nodes in order and returns the first SlotStateNode whose stateKey matches,
        /// skipping nodes of other types. A null or empty key, or no match, yields null.
        /// </summary>
        public SlotStateNode FindNode(string stateKey) {
            if (string.IsNullOrEmpty(stateKey)) return null;
            for (int i = 0; i < nodes.Count; i++) {
                SlotStateNode n = nodes[i] as SlotStateNode;
                if (n != null && n.stateKey == stateKey) return n;
            }
            return null;
        }

        /// <summary>
        /// Clears both flags on every state node, so that only the node marked afterwards shows as
        /// active.
        /// </summary>
        public void ClearActive() {
            for (int i = 0; i < nodes.Count; i++) {
                SlotStateNode n = nodes[i] as SlotStateNode;
                if (n != null) { n.Active = false; n.Transitioning = false; }
            }
        }
    }
}
