// Local Colyseus schema for the `billiards` room, mirrored manually here — MUST stay
// byte-aligned with the server schema. Add NEW fields only with a new higher index;
// never DeleteAndAddNew.
using Colyseus.Schema;

namespace Billiards.Adapters.Schema
{
    /// <summary>
    /// Field indices are the wire order; changing one or reusing an index breaks decoding against
    /// the server.
    /// </summary>
    public class BallStateSchema : Colyseus.Schema.Schema
    {
        /// <summary>
        /// uint8 ids allow 0 to 255.
        /// </summary>
        [Type(0, "uint8")]   public byte  id       = 0;
        [Type(1, "float32")] public float x        = 0f;
        [Type(2, "float32")] public float z        = 0f;
        [Type(3, "boolean")] public bool  pocketed = false;
    }

    public class BilliardsSeatSchema : Colyseus.Schema.Schema
    {
        [Type(0, "string")]  public string playerId    = "";
        [Type(1, "string")]  public string label       = "";
        [Type(2, "uint8")]   public byte   ballGroup   = 0;
        [Type(3, "uint8")]   public byte   ballsPocketed = 0;
        /// <summary>
        /// No initializer, so it defaults to false.
        /// </summary>
        [Type(4, "boolean")] public bool   connected;
    }

    public class BilliardsStateSchema : Colyseus.Schema.Schema
    {
        /// <summary>
        /// The client-side default before the first patch; Phase only reads it after joining.
        /// </summary>
        [Type(0, "string")]  public string phase         = "matchmaking";
        [Type(1, "array", typeof(ArraySchema<BilliardsSeatSchema>))]
                             public ArraySchema<BilliardsSeatSchema> seats = new ArraySchema<BilliardsSeatSchema>();
        [Type(2, "uint8")]   public byte   currentSeat   = 0;
        [Type(3, "array", typeof(ArraySchema<BallStateSchema>))]
                             public ArraySchema<BallStateSchema> balls = new ArraySchema<BallStateSchema>();
        // Shot broadcast so the spectator also simulates the same shot (resim-first):
        [Type(4, "uint8")]   public byte   lastShotSeat  = 0;
        [Type(5, "float32")] public float  lastShotDirX = 0f;
        [Type(6, "float32")] public float  lastShotDirZ = 0f;
        [Type(7, "float32")] public float  lastShotPower = 0f;
        /// <summary>
        /// uint16, so the counter wraps after 65535 shots; the session compares by inequality so a
        /// wrap still counts as a new shot.
        /// </summary>
        [Type(8, "uint16")]  public ushort shotIndex     = 0;
        [Type(9, "boolean")] public bool   lastShotFoul  = false;
        [Type(10, "boolean")] public bool openTable = true;
        /// <summary>
        /// Signed so that -1 can mean no winner; int8 limits seats to 127.
        /// </summary>
        [Type(11, "int8")] public sbyte winnerSeat = -1;
    }
}
