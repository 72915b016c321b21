/*
 * Colyseus schema classes that decode the server's roulette state. The index and wire type in each
 * Type attribute must match the server schema field for field.
 */
namespace Roulette.Adapters
{
using Colyseus.Schema;
public class RouletteBetSchema : Schema
{
    [Type(0, "uint8")] public byte betType = 0;
    [Type(1, "uint16")] public ushort target = 0;
    [Type(2, "uint16")] public ushort amount = 0;
}
public class RoulettePlayerSchema : Schema
{
    [Type(0, "string")] public string sessionId = "";
    [Type(1, "string")] public string name = "";
    [Type(2, "uint8")] public byte seatIndex = 0;
    /// <summary>
    /// As uint16, chips range from 0 to 65535.
    /// </summary>
    [Type(3, "uint16")] public ushort chips = 0;
    [Type(4, "array", typeof(ArraySchema<RouletteBetSchema>))] public ArraySchema<RouletteBetSchema> bets = new ArraySchema<RouletteBetSchema>();
    [Type(5, "int16")] public short roundDelta = 0;
    [Type(6, "boolean")] public bool wantsExit = false;
    [Type(7, "boolean")] public bool isVacant = false;
    [Type(8, "boolean")] public bool bustedOut = false;
}
public class RouletteStateSchema : Schema
{
    [Type(0, "string")] public string phase = "waiting";
    [Type(1, "map", typeof(MapSchema<RoulettePlayerSchema>))] public MapSchema<RoulettePlayerSchema> players = new MapSchema<RoulettePlayerSchema>();
    [Type(2, "uint16")] public ushort roundIndex = 0;
    /// <summary>
    /// int8 lets -1 mean that no winning number exists yet.
    /// </summary>
    [Type(3, "int8")] public sbyte winningNumber = -1;
    /// <summary>
    /// The 64-bit timer deadline is split into two uint32 halves, which
    /// ColyseusPvpSession.TimerDeadlineMs joins back together.
    /// </summary>
    [Type(4, "uint32")] public uint timerDeadlineMsHigh = 0;
    [Type(5, "uint32")] public uint timerDeadlineMsLow = 0;
}
}
