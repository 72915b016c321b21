using TMPro;
using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// A message window prefab with a caption and a message text.
    /// </summary>
    public class WarningMessController : MonoBehaviour
    {
        public TMP_Text caption;
        public TMP_Text message;

        /// <summary>
        /// A null text keeps the one the prefab was made with.
        /// </summary>
        internal void SetTexts(string captionText, string messageText)
        {
            if (caption && captionText != null) caption.text = captionText;
            if (message && messageText != null) message.text = messageText;
        }
    }
}
