/*
 * Keeps a static registry of enabled anchors, added in OnEnable and removed in OnDisable. Find
 * returns the first enabled anchor whose seatId matches exactly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FenmeLia.Shared.Views
{
    /// <summary>
    /// クイックチャットの吹き出しを「誰の上に出すか」を座席 ID で引くためのアンカー。
    /// 自分のアバター(badge)などに付けて seatId を教える。受信側は seatId で引いてその上に吹き出しを出す。
    /// 該当するアンカーがなければ <see cref="Find"/> は null を返す。
    /// </summary>
    public sealed class QuickChatBubbleAnchor : MonoBehaviour
    {
        [Tooltip("この位置に吹き出しを出す座席 ID。自分は \"local\"、相手は任意の ID (例: \"opponent\")。")]
        [SerializeField] private string seatId = "local";

        public string SeatId => seatId;

        /// <summary>
        /// The list is static, so it is shared by all scenes loaded at once.
        /// </summary>
        private static readonly List<QuickChatBubbleAnchor> Active = new List<QuickChatBubbleAnchor>();

        /// <summary>有効な全アンカーを取得する。</summary>
        public static IReadOnlyList<QuickChatBubbleAnchor> All => Active;

        private void OnEnable() => Active.Add(this);
        private void OnDisable() => Active.Remove(this);

        public static QuickChatBubbleAnchor Find(string seat)
        {
            // When anchors share a seatId, the one enabled earliest wins. The null check skips
            // destroyed entries.
            for (int i = 0; i < Active.Count; i++)
                if (Active[i] != null && Active[i].seatId == seat) return Active[i];
            return null;
        }
    }
}
