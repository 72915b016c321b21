/*
 * Builds a rich-text status readout every frame from the session and FSM exposed by BaccaratGame
 * and writes it to one TMP label. Update reads the phase, round, both hands with totals and
 * natural flags, the winner, the shoe count, the player's own chips and bets, and the betting
 * countdown. The static helpers Hand and Short turn a card list into compact text. If no label is
 * assigned nothing happens, and if there is no session the label shows "(no session)".
 */
using System.Text;
using Baccarat.Adapters;
using Baccarat.Logic;
using Minigame.Shell.Fsm;
using TMPro;
using UnityEngine;

namespace Baccarat.Views
{
    /// <summary>
    /// 状態の目視用 HUD。DebugHud の Baccarat 版で、phase・手・勝敗・
    /// 自席 bet・shoe 残量・FSM をまとめて表示する。magic string を使わず Logic / Adapters から直接読む。
    /// </summary>
    public sealed class BaccaratHud : MonoBehaviour
    {
        [SerializeField] private BaccaratGame game;
        [SerializeField] private TMP_Text label;

        private void Awake()
        {
            // If no game is assigned, one is looked up in the scene; Update copes with it staying
            // null.
            if (game == null) game = FindAnyObjectByType<BaccaratGame>();
        }

        private void Update()
        {
            if (label == null) return;
            var s = game != null ? game.Session : null;
            if (s == null)
            {
                label.text = "(no session)";
                return;
            }

            long nowMs = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Seconds left equal the deadline minus the current Unix time in milliseconds, divided
            // by 1000 and clamped at zero. For example, a deadline 5,500 ms ahead gives 5.5, and a
            // deadline already passed gives 0.
            float remain = Mathf.Max(0f, (s.TimerDeadlineMs - nowMs) / 1000f);

            string fsm = game.Fsm != null
                ? $"{game.Fsm.CurrentOuterName}.{game.Fsm.CurrentInnerName}"
                : "-";

            var sb = new StringBuilder(256);
            sb.AppendLine($"<b>BACCARAT</b>   phase: <color=#ffd24a>{s.CurrentPhase}</color>   round: {s.RoundIndex}");
            sb.AppendLine($"FSM: {fsm}");
            sb.AppendLine($"PLAYER  {s.PlayerTotal}   [{Hand(s.PlayerHand)}]{Nat(s.PlayerNatural)}");
            sb.AppendLine($"BANKER  {s.BankerTotal}   [{Hand(s.BankerHand)}]{Nat(s.BankerNatural)}");
            sb.AppendLine($"WIN: <color=#7fd0ff>{s.WinningSide}</color>   shoe: {s.ShoeRemaining}");
            sb.AppendLine($"my chips: {s.Chips}   bet P/B/T: {s.BetPlayer}/{s.BetBanker}/{s.BetTie}");
            // The countdown line appears only while betting is open and is shown with one decimal
            // place.
            if (s.IsBettingOpen) sb.AppendLine($"betting timer: {remain:0.0}s");
            label.text = sb.ToString();
        }

        private static string Nat(bool n) => n ? "  <color=#ff6a6a>NATURAL</color>" : "";

        private static string Hand(System.Collections.Generic.IReadOnlyList<Card> cards)
        {
            // A null or empty hand prints a dash instead of an empty pair of brackets.
            if (cards == null || cards.Count == 0) return "—";
            var sb = new StringBuilder();
            for (int i = 0; i < cards.Count; i++)
            {
                if (i > 0) sb.Append(' ');
                sb.Append(Short(cards[i]));
            }
            return sb.ToString();
        }

        private static string Short(Card c)
        {
            // Ace, Ten, Jack, Queen and King get fixed labels. Every other rank prints its enum's
            // integer value.
            string r = c.Rank == Rank.Ace ? "A" : c.Rank == Rank.Ten ? "10" : c.Rank == Rank.Jack ? "J" : c.Rank == Rank.Queen ? "Q" : c.Rank == Rank.King ? "K" : ((int)c.Rank).ToString();
            // Any suit that is not Spade, Heart or Diamond falls through to the club symbol.
            string s = c.Suit == Suit.Spade ? "♠" : c.Suit == Suit.Heart ? "♥" : c.Suit == Suit.Diamond ? "♦" : "♣";
            return $"{r}{s}";
        }
    }
}
