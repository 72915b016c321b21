/*
 * Declares the room state synchronised by Colyseus. Each Type index fixes the field's slot in the
 * wire encoding and must match the server schema.
 */
using Colyseus.Schema;

namespace Blackjack.Adapters.Schema
{
    public class BlackjackStateSchema : Colyseus.Schema.Schema
    {
        [Type(0, "string")] public string phase = "";
        [Type(1, "map", typeof(MapSchema<PlayerSchema>))] public MapSchema<PlayerSchema> players = new MapSchema<PlayerSchema>();
        [Type(2, "array", typeof(ArraySchema<CardSchema>))] public ArraySchema<CardSchema> dealer = new ArraySchema<CardSchema>();
        [Type(3, "uint8")] public byte dealerTotal;
        [Type(4, "uint16")] public ushort roundIndex;
        [Type(5, "uint8")] public byte phaseSecondsLeft;
        [Type(6, "string")] public string currentTurnSessionId = "";
        /// <summary>
        /// Each 64-bit millisecond time is sent as two uint32 halves, rejoined as ((ulong)high
        /// &lt;&lt; 32) | low.
        /// </summary>
        [Type(7, "uint32")] public uint timerDeadlineMsHigh;
        [Type(8, "uint32")] public uint timerDeadlineMsLow;
        [Type(9, "uint32")] public uint timerStartedAtMsHigh;
        [Type(10, "uint32")] public uint timerStartedAtMsLow;
    }
}
