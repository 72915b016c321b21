/*
 * Declares one player's Colyseus-synchronised state: identity and seat, chips and bet, the main
 * hand with its outcome, insurance, a second hand and outcome for a split, and the current timed
 * decision. Type indexes fix wire positions and must match the server.
 */
using Colyseus.Schema;

namespace Blackjack.Adapters.Schema
{
    public class PlayerSchema : Colyseus.Schema.Schema
    {
        [Type(0, "string")] public string sessionId = "";
        [Type(1, "string")] public string name = "";
        /// <summary>
        /// Chip and bet amounts are uint16, so they can never exceed 65535 or go negative.
        /// </summary>
        [Type(2, "uint16")] public ushort chips;
        [Type(3, "uint16")] public ushort currentBet;
        [Type(4, "boolean")] public bool betLocked;
        [Type(5, "array", typeof(ArraySchema<CardSchema>))] public ArraySchema<CardSchema> hand = new ArraySchema<CardSchema>();
        [Type(6, "boolean")] public bool isStanding;
        [Type(7, "boolean")] public bool isBust;
        [Type(8, "uint8")] public byte total;
        [Type(9, "uint8")] public byte roundResult; // 0..8
        /// <summary>
        /// Signed, unlike the amounts above, so a lost round can carry a negative delta.
        /// </summary>
        [Type(10, "int16")] public short roundDelta;
        [Type(11, "boolean")] public bool wantsExit;
        [Type(12, "uint8")] public byte seatIndex;
        [Type(13, "uint16")] public ushort insuranceBet;
        [Type(14, "boolean")] public bool insuranceDecided;
        // split 対応: 第2手 (split 後の片方) の手札・状態。
        [Type(15, "array", typeof(ArraySchema<CardSchema>))] public ArraySchema<CardSchema> splitHand = new ArraySchema<CardSchema>();
        [Type(16, "uint16")] public ushort splitBet;
        [Type(17, "uint8")] public byte splitTotal;
        [Type(18, "boolean")] public bool splitIsBust;
        [Type(19, "boolean")] public bool splitIsStanding;
        [Type(20, "uint8")] public byte splitRoundResult;
        [Type(21, "int16")] public short splitRoundDelta;
        [Type(22, "uint8")] public byte activeHandIndex;
        [Type(23, "boolean")] public bool splitDecided;
        // per-player の decision deadline。開始時刻は u32 のハイ/ロー 2 分割で送る。
        [Type(24, "string")] public string decisionType = "";
        [Type(25, "uint32")] public uint decisionDurationMs;
        [Type(26, "uint32")] public uint decisionBufferMs;
        /// <summary>
        /// Rejoin the halves as ((ulong)decisionStartedAtMsHigh &lt;&lt; 32) |
        /// decisionStartedAtMsLow.
        /// </summary>
        [Type(27, "uint32")] public uint decisionStartedAtMsHigh;
        [Type(28, "uint32")] public uint decisionStartedAtMsLow;
        [Type(29, "string")] public string decisionId = "";
    }
}
