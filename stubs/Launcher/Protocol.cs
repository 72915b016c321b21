// Stand-in (replacement) for the launcher's point system: its side of the pipe protocol.
// Class and field names and types mirror 022_PointSDK/src/PipeProtocol.cs, because the SDK's JsonUtility matches by field name.
// Framing: one UTF-8 JSON PipeMessage per line ("\n"); payload is a second JSON document stored as a string;
// a response echoes the request's id, a notification gets a new id.
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Launcher
{
    internal class PipeMessage { public string id; public string type; public string payload; }
    internal class AmountRequest { public long amount; public string source; public string description; }
    internal class ReportMatchResultRequest { public bool won; public string source; public string description; }
    internal class AddPointsResponse { public bool success; public long newBalance; public string error; }
    internal class UsePointsResponse { public bool success; public long newBalance; public string error; }
    internal class ErrorResponse { public string error; }

    internal class ReportMatchResultResponse
    {
        public bool success; public int winStreak; public int totalWins; public int totalLosses;
        public int rankPoints; public string rankTier; public int rankDelta; public string error;
    }

    internal class PointsUpdatedNotification
    {
        public long balance; public long totalEarned; public long totalSpent;
        public int winStreak; public int totalWins; public int totalLosses; public int rankPoints; public string rankTier;
    }

    internal class GetPointsResponse : PointsUpdatedNotification { public string playerName; }

    internal static class Protocol
    {
        public const int MaxMessageSize = 64 * 1024;
        public const string GetPoints = "get_points", AddPoints = "add_points", UsePoints = "use_points",
            ReportMatchResult = "report_match_result", Subscribe = "subscribe", PointsUpdated = "points_updated", Error = "error";

        // Fields, no spaces, quotes escaped as \" (the SDK finds the id by the plain text "id":"), nulls left out.
        static readonly JsonSerializerOptions Wire = new JsonSerializerOptions
        {
            IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, NumberHandling = JsonNumberHandling.AllowReadingFromString,
        };
        public static readonly JsonSerializerOptions File = new JsonSerializerOptions(Wire) { WriteIndented = true };

        public static T Parse<T>(string json) where T : new()
            => string.IsNullOrWhiteSpace(json) ? new T() : JsonSerializer.Deserialize<T>(json, Wire) ?? new T();

        public static string Message(string id, string type, object payload) => JsonSerializer.Serialize(
            new PipeMessage { id = id ?? Guid.NewGuid().ToString(), type = type, payload = JsonSerializer.Serialize(payload, payload.GetType(), Wire) }, Wire);
    }
}
