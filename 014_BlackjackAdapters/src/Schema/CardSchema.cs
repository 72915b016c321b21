/*
 * Describes one synchronised card: its suit, its rank and whether it shows face up; field indexes
 * follow the server schema.
 */
using Colyseus.Schema;

namespace Blackjack.Adapters.Schema
{
    // 手札の各カード。
    public class CardSchema : Colyseus.Schema.Schema
    {
        [Type(0, "uint8")] public byte suit;      // 0..3
        [Type(1, "uint8")] public byte rank;      // 1..13
        [Type(2, "boolean")] public bool faceUp;
    }
}
