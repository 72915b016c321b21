/*
 * Converts BettingSide values to and from the lowercase string keys used on the wire. The keys
 * "player", "banker" and "tie" parse back to the side that produced them.
 */
namespace Baccarat.Logic
{
    /// <summary>下注面与通信键名对应。</summary>
    public static class BettingSideExtensions
    {
        /// <summary>
        /// Values outside the three named members yield an empty string, which TryParse rejects.
        /// </summary>
        public static string ToWireKey(this BettingSide side) =>
            side switch
            {
                BettingSide.Player => "player",
                BettingSide.Banker => "banker",
                BettingSide.Tie => "tie",
                _ => "",
            };

        public static bool TryParse(string wireKey, out BettingSide side)
        {
            switch (wireKey)
            {
                case "player":
                    side = BettingSide.Player;
                    return true;
                case "banker":
                    side = BettingSide.Banker;
                    return true;
                case "tie":
                    side = BettingSide.Tie;
                    return true;
                // Unknown, null or differently cased keys return false. Because an out parameter
                // must be assigned, side still falls back to Player, so callers must check the
                // return value.
                default:
                    side = BettingSide.Player;
                    return false;
            }
        }
    }
}
