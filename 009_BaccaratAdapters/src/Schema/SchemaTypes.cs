/*
 * Colyseus schema classes that are decoded from the room state. The Type index fixes each field's
 * position in the binary encoding, so the indexes and types must match the server's schema. The
 * session reads these objects and never writes them.
 */
using Colyseus.Schema;

namespace Baccarat.Adapters.Schema
{
    public class CardSchema : Colyseus.Schema.Schema
    {
        /// <summary>
        /// Raw bytes that the session casts directly to the Suit and Rank enums.
        /// </summary>
        [Type(0, "uint8")] public byte suit;
        [Type(1, "uint8")] public byte rank;
        [Type(2, "boolean")] public bool faceUp;
    }

    public class PlayerSchema : Colyseus.Schema.Schema
    {
        [Type(0, "string")] public string sessionId = "";
        [Type(1, "string")] public string name = "";
        [Type(2, "uint8")] public byte seatIndex;
        /// <summary>
        /// Chips and bets are unsigned 16-bit values, and roundDelta is signed so that a loss can
        /// be negative.
        /// </summary>
        [Type(3, "uint16")] public ushort chips;
        [Type(4, "uint16")] public ushort betPlayer;
        [Type(5, "uint16")] public ushort betBanker;
        [Type(6, "uint16")] public ushort betTie;
        [Type(7, "int16")] public short roundDelta;
        [Type(8, "boolean")] public bool wantsExit;
        [Type(9, "boolean")] public bool isVacant;
        [Type(10, "boolean")] public bool bustedOut;
    }

    public class BaccaratStateSchema : Colyseus.Schema.Schema
    {
        /// <summary>
        /// The phase is plain text that the session maps through string switches, so an unknown
        /// value falls back to the default case.
        /// </summary>
        [Type(0, "string")] public string phase = "";
        [Type(1, "map", typeof(MapSchema<PlayerSchema>))]
        public MapSchema<PlayerSchema> players = new MapSchema<PlayerSchema>();
        [Type(2, "uint16")] public ushort roundIndex;
        [Type(3, "array", typeof(ArraySchema<CardSchema>))]
        public ArraySchema<CardSchema> playerHand = new ArraySchema<CardSchema>();
        [Type(4, "array", typeof(ArraySchema<CardSchema>))]
        public ArraySchema<CardSchema> bankerHand = new ArraySchema<CardSchema>();
        [Type(5, "uint8")] public byte playerTotal;
        [Type(6, "uint8")] public byte bankerTotal;
        [Type(7, "uint8")] public byte winningSide;
        [Type(8, "uint16")] public ushort shoeRemaining;
        /// <summary>
        /// A 64-bit deadline sent as two 32-bit halves, which the session joins with a shift and an
        /// OR.
        /// </summary>
        [Type(9, "uint32")] public uint timerDeadlineMsHigh;
        [Type(10, "uint32")] public uint timerDeadlineMsLow;
        [Type(11, "boolean")] public bool playerNatural;
        [Type(12, "boolean")] public bool bankerNatural;
    }
}
