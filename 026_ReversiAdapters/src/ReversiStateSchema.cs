/*
 * Colyseus schema mirrors of the reversi room state and its players. The index and wire type in
 * each Type attribute must match the server's schema, or decoding goes out of step. These defaults
 * hold until the first state arrives.
 */
using Colyseus.Schema;

namespace Reversi.Adapters
{
    public class ReversiPlayerSchema : Schema
    {
        [Type(0, "string")]
        public string sessionId = "";
        [Type(1, "string")]
        public string name = "";
        [Type(2, "uint8")]
        public byte seatIndex;
        [Type(3, "boolean")]
        public bool isNpc;
        [Type(4, "uint8")]
        public byte color;
        [Type(5, "uint8")]
        public byte gamesWon;
        [Type(6, "boolean")]
        public bool isVacant;
        /// <summary>
        /// chips is a 16-bit unsigned value, so it ranges from 0 to 65535.
        /// </summary>
        [Type(7, "uint16")]
        public ushort chips;
        [Type(8, "boolean")]
        public bool isSpectating;
    }

    public class ReversiStateSchema : Schema
    {
        [Type(0, "string")]
        public string phase = "waiting";
        [Type(1, "map", typeof(MapSchema<ReversiPlayerSchema>))]
        public MapSchema<ReversiPlayerSchema> players = new MapSchema<ReversiPlayerSchema>();
        [Type(2, "uint16")]
        public ushort roundIndex;
        /// <summary>
        /// The board is one byte per cell. SnapshotBoard copies it into an array sized to
        /// BoardIndex.CellCount.
        /// </summary>
        [Type(3, "array", typeof(ArraySchema<byte>), "uint8")]
        public ArraySchema<byte> board = new ArraySchema<byte>();
        [Type(4, "uint8")]
        public byte currentTurnColor;
        [Type(5, "uint16")]
        public ushort moveIndex;
        /// <summary>
        /// -1 means no cell was placed. The session treats that as a pass.
        /// </summary>
        [Type(6, "int8")]
        public sbyte lastMoveCell = -1;
        [Type(7, "uint8")]
        public byte lastMoveColor;
        /// <summary>
        /// Both CSV strings hold comma-separated cell indices and are read by ParseCellInts.
        /// </summary>
        [Type(8, "string")]
        public string lastFlipsCsv = "";
        [Type(9, "string")]
        public string legalMovesCsv = "";
        [Type(10, "uint8")]
        public byte blackCount;
        [Type(11, "uint8")]
        public byte whiteCount;
        [Type(12, "uint8")]
        public byte winningColor;
        [Type(13, "uint8")]
        public byte winReason;
        /// <summary>
        /// The session joins these halves as (high &lt;&lt; 32) | low and compares the result with
        /// Unix milliseconds from the current UTC time.
        /// </summary>
        [Type(14, "uint32")]
        public uint timerDeadlineMsHigh;
        [Type(15, "uint32")]
        public uint timerDeadlineMsLow;
    }
}
