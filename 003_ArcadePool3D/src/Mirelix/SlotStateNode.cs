/*
 * Defines the graph node for one slot state. It has enter and exit ports of an empty flow type, a
 * key matched against the bridge's state names, an editor note, and two runtime flags that are not
 * serialized.
 */
using System;
using UnityEngine;
using XNode;

namespace Mirelix {
    [NodeWidth(220), NodeTint(0.18f, 0.20f, 0.26f), CreateNodeMenu("Slot/State Node")]
    public class SlotStateNode : Node {
        public StateFlow enter;
        public StateFlow exit;
        [Tooltip("Must match a SlotController state key: Iddle / PreSpin / Spin / Win / Loose / FreeInputWin")]
        public string stateKey;
        [TextArea(1, 3)] public string note;

        [NonSerialized] public bool Active;
        [NonSerialized] public bool Transitioning;

        public override object GetValue(NodePort port) { return null; }
    }

    [Serializable]
    public class StateFlow { }
}
