/*
 * Colyseus schema classes that mirror the server's room state: each field's Type attribute gives
 * its wire tag and type, and the tags must keep the server's numbering. The player map sits inside
 * the state schema and each player's hand is an array of card schemas.
 */
using Colyseus.Schema;

namespace Poker.Adapters.Schema
{
    /// <summary>
    /// CardSchema — 字段 tag 与 server 端一致；不得删除/换顺序。
    /// </summary>
    public class CardSchema : Colyseus.Schema.Schema
    {
        [Type(0, "uint8")]  public byte suit;
        [Type(1, "uint8")]  public byte rank;
        [Type(2, "boolean")] public bool faceUp;
    }

    /// <summary>
    /// PlayerSchema — Tag 编号与 server 端一致。
    /// </summary>
    public class PlayerSchema : Colyseus.Schema.Schema
    {
        [Type(0, "string")]  public string sessionId = "";
        [Type(1, "string")]  public string name = "";
        [Type(2, "uint8")]   public byte seatIndex;
        [Type(3, "boolean")] public bool isNpc;
        /// <summary>
        /// uint16 fields hold 0 to 65535, so chips and bets beyond that cannot be carried.
        /// </summary>
        [Type(4, "uint16")]  public ushort chips;
        [Type(5, "uint16")]  public ushort currentBet;
        [Type(6, "uint16")]  public ushort totalBet;
        [Type(7, "array", typeof(ArraySchema<CardSchema>))] public ArraySchema<CardSchema> hand = new ArraySchema<CardSchema>();
        [Type(8, "uint8")]   public byte discardMask;
        [Type(9, "boolean")] public bool drawDecided;
        [Type(10, "boolean")] public bool folded;
        [Type(11, "boolean")] public bool allIn;
        [Type(12, "uint8")]  public byte roundResult;
        /// <summary>
        /// Signed int16, the only signed player field, so the delta can be negative within -32768
        /// to 32767.
        /// </summary>
        [Type(13, "int16")]  public short roundDelta;
        [Type(14, "uint8")]  public byte handRank;
        [Type(15, "string")] public string handDescription = "";
        [Type(16, "boolean")] public bool wantsExit;
        [Type(17, "string")] public string decisionType = "";
        [Type(18, "uint32")] public uint decisionDurationMs;
        /// <summary>
        /// A 64-bit millisecond value split in two; rebuilt as high shifted left 32 bits OR low, so
        /// high 1 and low 5 give 4294967301.
        /// </summary>
        [Type(19, "uint32")] public uint decisionStartedAtMsHigh;
        [Type(20, "uint32")] public uint decisionStartedAtMsLow;
        [Type(21, "string")] public string decisionId = "";
        [Type(22, "boolean")] public bool isVacant;
        [Type(23, "boolean")] public bool bustedOut;
    }

    /// <summary>
    /// PokerStateSchema — Tag 编号与 server 端一致。
    /// </summary>
    public class PokerStateSchema : Colyseus.Schema.Schema
    {
        [Type(0, "string")] public string phase = "";
        [Type(1, "map", typeof(MapSchema<PlayerSchema>))] public MapSchema<PlayerSchema> players = new MapSchema<PlayerSchema>();
        [Type(2, "uint16")] public ushort roundIndex;
        [Type(3, "uint8")]  public byte dealerButton;
        /// <summary>
        /// Signed int8 so a negative actor such as -1 can be sent; range -128 to 127.
        /// </summary>
        [Type(4, "int8")]   public sbyte currentActor;
        /// <summary>
        /// pot is uint32 while player bets and chips are uint16.
        /// </summary>
        [Type(5, "uint32")] public uint pot;
        [Type(6, "uint16")] public ushort currentBet;
        [Type(7, "uint8")]  public byte raisesThisRound;
        [Type(8, "uint8")]  public byte deckRemaining;
        // timer deadline (ms) 拆分为高 32 位 / 低 32 位.
        [Type(9, "uint32")]  public uint timerDeadlineMsHigh;
        [Type(10, "uint32")] public uint timerDeadlineMsLow;

        // winner 字段以 CSV 字符串传输.
        [Type(11, "string")] public string winnerSeatsCsv = "";
        [Type(12, "string")] public string winningHandDescription = "";
        /// <summary>
        /// Winner seats and amounts come as comma-separated strings in the paired CSV fields.
        /// </summary>
        [Type(13, "string")] public string winnerAmountsCsv = "";
    }
}
