/*
 * Builds the two-seat line-up from a mode string and looks up agents by seat. Seat 0 is a local
 * "Player 1" in every case shown here. The mode decides seat 1: an NPC for "SinglePlayer", a
 * remote agent for "OnlinePvp", and a second local player for anything else.
 */
using UnityEngine;

namespace ArcadePool3D.Flow.Match
{
    /// <summary>
    /// 座席 0/1 に座る <see cref="IPlayerAgent"/> を集約した参照クラス。
    /// </summary>
    public class MatchContext
    {
        public string Mode { get; }
        public readonly IPlayerAgent[] Seats;

        public MatchContext(string mode, IPlayerAgent seat0, IPlayerAgent seat1)
        {
            Mode = mode;
            Seats = new[] { seat0, seat1 };
        }

        public IPlayerAgent AgentForSeat(int seat)
        {
            // Out-of-range seats are clamped, not rejected: -3 reads Seats[0] and 5 reads
            // Seats[1].
            return Seats[Mathf.Clamp(seat, 0, 1)];
        }

        public static MatchContext FromGameMode(string mode)
        {
            var seat0 = new LocalPlayerAgent(0, "Player 1");

            if (mode == "SinglePlayer")
            {
                return new MatchContext(mode, seat0, new NpcPlayerAgent(1, "CPU"));
            }

            if (mode == "OnlinePvp")
            {
                return CreateNetworked();
            }

            // Any other mode ends up here, including null and the "MultiPlayer" string the main
            // menu writes.
            return new MatchContext(mode, seat0, new LocalPlayerAgent(1, "Player 2"));
        }

        /// <summary>オンライン対戦用。座席 1 はリモートプレイヤー。</summary>
        public static MatchContext CreateNetworked()
        {
            // The networked context reports its mode as "OnlinePvp".
            return new MatchContext("OnlinePvp",
                new LocalPlayerAgent(0, "Player 1"),
                new RemotePlayerAgent(1, "Opponent"));
        }
    }
}
