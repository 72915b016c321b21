using Poker.Adapters;
using Poker.Logic;
using UnityEngine;
using TMPro;

namespace Poker.Views
{
    /// <summary>
    /// Updates the PokerActionPanel's status banner + secondary top-right line.
    ///
    /// This class tracks no state of its own — all inputs come via the signature.
    /// </summary>
    public sealed class StatusBandUpdater
    {
        /// <summary>
        /// Update the status banner (center) and secondary top-right text line.
        /// Shows/hides the status band GO and picks the display text based on the
        /// supplied status label + decision type + transient error state.
        /// </summary>
        public void Update(
            GameObject root,
            TMP_Text statusText,
            GameObject statusBand,
            TMP_Text otherStatusText,
            string statusLabel,
            string otherStatusLabel,
            string dty,
            bool isCenterBadgeShowing,
            bool hasTransientError,
            string transientErrorMessage)
        {
            // An empty or null label hides the band, and the old text is left in place while it is
            // hidden.
            bool showStatusBand = !string.IsNullOrEmpty(statusLabel);
            // When the band is the panel root itself, toggling it would hide the whole panel, so
            // only the text object is toggled in that case.
            if (statusBand != null && statusBand != root)
            {
                // SetActive is called only when the state differs, which avoids redundant enable
                // and disable work.
                if (statusBand.activeSelf != showStatusBand) statusBand.SetActive(showStatusBand);
            }
            else if (statusText != null
                     && statusText.gameObject.activeSelf != showStatusBand)
            {
                statusText.gameObject.SetActive(showStatusBand);
            }

            if (showStatusBand && statusText != null)
                statusText.text = statusLabel;

            // Without a secondary text object, only the main banner is updated.
            if (otherStatusText == null) return;

            bool hasDecision = !string.IsNullOrEmpty(dty);
            bool hasOtherStatus = !string.IsNullOrEmpty(otherStatusLabel);

            // Show the transient error if one is active (takes precedence), otherwise
            // show the other-status text, unless a decision type or the center badge
            // is showing.
            bool showOtherStatus = hasTransientError ||
                                   (hasOtherStatus && !hasDecision && !isCenterBadgeShowing);

            if (otherStatusText.gameObject.activeSelf != showOtherStatus)
                otherStatusText.gameObject.SetActive(showOtherStatus);

            if (showOtherStatus)
            {
                // The message is inserted inside a rich-text color tag as is, so any tags it
                // contains are also interpreted.
                otherStatusText.text = hasTransientError
                    ? ("<color=#ff5555>" + transientErrorMessage + "</color>")
                    : otherStatusLabel;
            }
        }
    }
}
