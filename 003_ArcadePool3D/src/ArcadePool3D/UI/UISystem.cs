/*
 * Shows and hides named UI panels through static calls routed to the most recently awakened
 * UISystem, which looks the name up in its serialized list and toggles that panel; with no
 * instance or no match nothing happens.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ArcadePool3D.UI
{
    /// <summary>
    /// 名前付き UI パネルの表示/撤去。ShowUI で有効化 (Awake が走る)、RemoveUI で無効化する。
    /// </summary>
    public class UISystem : MonoBehaviour
    {
        [System.Serializable]
        public struct Entry
        {
            public string name;
            public GameObject panel;
        }

        [SerializeField] private List<Entry> m_Panels = new List<Entry>();

        private static UISystem m_Current;

        void Awake() { m_Current = this; }

        public static void ShowUI(string name) => Find(name)?.SetActive(true);

        public static void RemoveUI(string name) => Find(name)?.SetActive(false);

        private static GameObject Find(string name)
        {
            if (m_Current == null) return null;
            // The first entry with this name and a non-null panel wins, so later duplicates are
            // never reached.
            foreach (var e in m_Current.m_Panels)
                if (e.name == name && e.panel != null) return e.panel;
            return null;
        }
    }
}
