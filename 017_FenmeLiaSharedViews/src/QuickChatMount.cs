/*
 * Marks where the quick-chat button or popup window should live. On enable it asks the current
 * controller to move that part under this object, and the controller's Awake also applies every
 * mount it finds, so the result doesn't depend on which runs first.
 */
using UnityEngine;

namespace FenmeLia.Shared.Views
{
    /// <summary>
    /// クイックチャットの可視要素を移設する先を示すマーカー。
    /// シーン側に置くだけで、QuickChatController が該当部品をこの GameObject の子へ移す。
    ///   ChatButton  → チャットボタンを移設
    ///   PopupWindow → ポップアップパネルを移設
    /// </summary>
    public sealed class QuickChatMount : MonoBehaviour
    {
        public enum MountPart { ChatButton, PopupWindow }

        [Tooltip("この GameObject の子として移設する部品。")]
        [SerializeField] private MountPart part;

        public MountPart Part => part;

        private void OnEnable()
        {
            // 接続順（Awake の早さ競争）に依存しないよう、自分が有効になった時点で
            // 可視要素を差し替える。
            if (QuickChatController.Instance != null)
                QuickChatController.Instance.ApplyMount(this);
        }
    }
}
