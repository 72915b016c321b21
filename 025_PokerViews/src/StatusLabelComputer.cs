using Poker.Adapters;
using Poker.Logic;

namespace Poker.Views
{
    /// <summary>
    /// Pure static helpers that compute the status banner / secondary status
    /// labels shown by the action panel.
    ///
    /// The localized strings come from L10n and ResolveSeatDisplayName pulls from
    /// the session's seat metadata. No mutable state — every method takes its
    /// inputs as parameters.
    /// </summary>
    public static class StatusLabelComputer
    {
        /// <summary>
        /// Compute the status label, depending on whether a decision
        /// type is asserted ("Your turn (Bet)"), the session is reconnecting,
        /// or someone else is acting.
        /// </summary>
        /// <param name="session">Current game session — used for actor / phase / reconnect state.</param>
        /// <param name="dty">Decision type asserted by the decision snapshot ("bet" / "draw" / "").</param>
        public static string Compute(IGameSession session, string dty)
        {
            // Precedence runs reconnecting, then the local decision, then another seat acting,
            // then a phase-only label.
            if (session == null) return "";

            if (session.IsReconnecting)
                return "<color=#ffcc55>" + L10n.T("status_reconnecting") + "</color>";

            // Your turn — show which decision we're on.
            // Display "(Bet)" or "(Draw)" from the locale strings.
            if (!string.IsNullOrEmpty(dty))
            {
                var dtyManaged = dty switch
                {
                    "bet" => L10n.T("decision_type_bet"),
                    "draw" => L10n.T("decision_type_draw"),
                    _ => dty.ToUpper()
                };
                // The localized "status_your_turn" string is used as a format pattern, so it needs
                // a {0} slot for the decision text.
                return string.Format(L10n.T("status_your_turn"), dtyManaged);
            }

            int actor = session.CurrentActor;
            int mySeat = session.MySeatIndex;

            // Someone else is acting — show their name + phase context.
            if (actor >= 0 && actor != mySeat)
            {
                var actorName = ResolveSeatDisplayName(session, actor);
                switch (session.CurrentPhase)
                {
                    case RoundPhase.Draw:
                        return "<color=#aaaaaa>" + string.Format(L10n.T("status_actor_drawing"), actorName) + "</color>";
                    case RoundPhase.Bet:
                        return "<color=#aaaaaa>" + string.Format(L10n.T("status_actor_betting"), actorName) + "</color>";
                    default:
                        return "<color=#aaaaaa>" + string.Format(L10n.T("status_actor_acting"), actorName) + "</color>";
                }
            }

            // No actor (dealing / showdown / intermission) — phase-only label.
            switch (session.CurrentPhase)
            {
                case RoundPhase.Dealing:
                    return "<color=#aaaaaa>" + L10n.T("status_dealing") + "</color>";
                case RoundPhase.Showdown:
                    return "<color=#aaaaaa>" + L10n.T("status_showdown_in_progress") + "</color>";
                case RoundPhase.Intermission:
                    return "<color=#aaaaaa>" + L10n.T("status_intermission_in_progress") + "</color>";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Compute the secondary "other status" label shown in the top-right
        /// corner. Only fires for waiting_matchmaking in the Waiting phase.
        /// </summary>
        public static string ComputeOtherStatusLabel(IGameSession session)
        {
            if (session == null) return "";
            // Returns the matchmaking text only in the Waiting phase. Every other phase gives an
            // empty string, which hides the line in StatusBandUpdater.
            if (session.CurrentPhase == RoundPhase.Waiting)
                return L10n.T("waiting_matchmaking");
            return "";
        }

        /// <summary>
        /// Resolve a seat index to a display name. "You" for the local seat,
        /// "NPC" for NPC seats, "Player N" for unnamed remote seats, the
        /// player's name otherwise.
        /// </summary>
        public static string ResolveSeatDisplayName(IGameSession session, int seat)
        {
            // Even without a session, a generic seat label is returned, so callers always get a
            // non-empty name.
            if (session == null) return $"Player {seat}";
            if (seat == session.MySeatIndex)
                return L10n.T("you");

            if (session.OtherPlayers != null)
            {
                foreach (var remote in session.OtherPlayers)
                {
                    // The first remote entry with a matching seat index wins. "NPC" and "Player N"
                    // are literal text, not localized.
                    if (remote.SeatIndex == seat)
                    {
                        if (remote.IsNpc) return "NPC";
                        return string.IsNullOrEmpty(remote.Name)
                            ? $"Player {seat}"
                            : remote.Name;
                    }
                }
            }

            return $"Player {seat}";
        }
    }
}
