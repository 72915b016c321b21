/*
 * Builds the two-line label of the play button: a localized main text, then a sub-line chosen from
 * the amount to call, the extra raise amount and the player's chips. All-in takes priority
 * whenever calling plus raising reaches a positive chip stack. Otherwise check, call, raise or
 * call-and-raise is picked by which of the two amounts are zero.
 */
using Poker.Adapters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Views
{
    /// <summary>
    /// Play ボタン配下の <c>TMP_Text</c> に「PLAY + チェック/コール/レイズ/オールイン枚数」
    /// の文言を出す静的ヘルパ。MonoBehaviour を要求せず static で提供する。
    /// </summary>
    public static class PlayButtonLabelUpdater
    {
        public static void Update(Button btnPlay, IGameSession session, int amount)
        {
            if (btnPlay == null || session == null) return;
            var txt = btnPlay.GetComponentInChildren<TMP_Text>();
            // Does nothing when the button has no text child.
            if (txt == null) return;

            int toCall = session.ToCallAmount;
            // Example: toCall 50, amount 100 and Chips 120 give 150 >= 120, so the all-in line
            // shows 120; with Chips 0 the all-in line never shows.
            bool isAllIn = toCall + amount >= session.Chips && session.Chips > 0;
            var main = L10n.T("btn_play");
            string sub;
            if (isAllIn)
            {
                sub = string.Format(L10n.T("play_sub_all_in"), session.Chips);
            }
            else if (toCall == 0 && amount == 0)
            {
                sub = L10n.T("play_sub_check");
            }
            else if (amount == 0)
            {
                sub = string.Format(L10n.T("play_sub_call"), toCall);
            }
            else if (toCall == 0)
            {
                sub = string.Format(L10n.T("play_sub_raise"), amount);
            }
            else
            {
                // Both amounts go into the format string, the call amount first and the raise
                // amount second.
                sub = string.Format(L10n.T("play_sub_call_raise"), toCall, amount);
            }
            txt.text = main + "\n" + sub;
        }
    }
}
