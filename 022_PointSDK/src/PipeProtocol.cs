/*
 * Defines the JSON shapes sent over the launcher pipe and the helpers that build and read them.
 * Every message is a PipeMessage envelope whose payload field holds a second JSON string, so
 * encoding has two stages. First the payload object is serialized with JsonUtility, and then that
 * text is embedded as a string field when the envelope itself is serialized. Reading reverses
 * this: Deserialize yields the envelope, and UnwrapPayload parses its payload into the class that
 * matches the type string. Requests and notifications get a fresh GUID id, while a response reuses
 * the id of the request it answers so the two can be paired.
 */
using System;
using UnityEngine;

/// <summary>
/// パイプ経由の JSON メッセージ（PipeMessage 封筒形式）。
/// Launcher 側の PipeProtocol.cs と**同じ**クラス名・フィールド名・容量値で
/// 保つこと。JsonUtility はフィールド名でマッチングするため、どちらかが外れると
/// 逆シリアライズで null / 0 が入る事故になる。
/// </summary>

// ──────────────────────── 封筒形式 ────────────────────────
[Serializable]
public class PipeMessage
{
    /// <summary>
    /// Requests and notifications carry a new GUID here, and a response copies the request's id;
    /// PipeClient pairs replies with requests by comparing this string.
    /// </summary>
    public string id;
    public string type;
    /// <summary>
    /// Because it is a string, the inner JSON appears inside the envelope text with its quotes
    /// escaped.
    /// </summary>
    public string payload;      // JSON エンコード済み文字列
}

// ──────────────────────── Request ペイロード ────────────────────────
[Serializable]
public class GetPointsRequest { }

[Serializable]
public class AddPointsRequest
{
    /// <summary>
    /// The amount is sent as given; nothing in these classes checks its sign or range.
    /// </summary>
    public long amount;
    public string source;
    public string description;
}

[Serializable]
public class UsePointsRequest
{
    public long amount;
    public string source;
    public string description;
}

[Serializable]
public class SubscribeRequest { }

[Serializable]
public class ReportMatchResultRequest
{
    public bool won;
    public string source;
    public string description;
}

/// <summary>
/// Every value comes from the launcher. In a default instance success is false, and that default is
/// what PipeClient hands back when the request fails or the reply cannot be parsed.
/// </summary>
[Serializable]
public class ReportMatchResultResponse
{
    public bool success;
    public int winStreak;
    public int totalWins;
    public int totalLosses;
    public int rankPoints;
    public string rankTier;
    public int rankDelta;   // この対戦で付与 / 減算された RP（正=付与、負=減算、ゼロ=補正等でクランプ）
    public string error;
}

// ──────────────────────── Response ペイロード ────────────────────────
[Serializable]
public class GetPointsResponse
{
    public long balance;
    public long totalEarned;
    public long totalSpent;
    public int winStreak;
    public int totalWins;
    public int totalLosses;
    public int rankPoints;
    public string rankTier;
    public string playerName;
}

[Serializable]
public class AddPointsResponse
{
    public bool success;
    public long newBalance;
    public string error;
}

[Serializable]
public class UsePointsResponse
{
    public bool success;
    public long newBalance;
    public string error;
}

/// <summary>
/// Carries the same fields as GetPointsResponse except playerName.
/// </summary>
[Serializable]
public class PointsUpdatedNotification
{
    public long balance;
    public long totalEarned;
    public long totalSpent;
    public int winStreak;
    public int totalWins;
    public int totalLosses;
    public int rankPoints;
    public string rankTier;
}

[Serializable]
public class ErrorResponse
{
    public string error;
}

// ──────────────────────── プロトコル定数 ────────────────────────
/// <summary>
/// パイプの名前・メッセージ上限・type 文字列の定数と Serialize / Deserialize ヘルパ。
/// </summary>
public static class PipeProtocol
{
    public const string PIPE_NAME = "LauncherPointSystem";
    /// <summary>
    /// 64 * 1024 is 65,536.
    /// </summary>
    public const int MAX_MESSAGE_SIZE = 64 * 1024;

    // Request 種別
    public const string TYPE_GET_POINTS = "get_points";
    public const string TYPE_ADD_POINTS = "add_points";
    public const string TYPE_USE_POINTS = "use_points";
    public const string TYPE_REPORT_MATCH_RESULT = "report_match_result";

    // 内部 / レガシー（subscribe は送らない、points_updated は通知として受けない）
    public const string TYPE_SUBSCRIBE = "subscribe";
    public const string TYPE_POINTS_UPDATED = "points_updated";
    public const string TYPE_ERROR = "error";

    public static string Serialize(PipeMessage msg)
        => JsonUtility.ToJson(msg);

    public static PipeMessage Deserialize(string json)
        => JsonUtility.FromJson<PipeMessage>(json);

    /// <summary>
    /// Each call draws a new GUID, so two identical requests still get distinct ids and their
    /// replies cannot be confused.
    /// </summary>
    public static string CreateRequest<T>(string type, T payload)
        => Serialize(new PipeMessage
        {
            id = Guid.NewGuid().ToString(),
            type = type,
            payload = JsonUtility.ToJson(payload)
        });

    /// <summary>
    /// The id is passed through unchanged, because the sender matches the reply to its request by
    /// this value.
    /// </summary>
    public static string CreateResponse<T>(string requestId, string type, T payload)
        => Serialize(new PipeMessage
        {
            id = requestId,
            type = type,
            payload = JsonUtility.ToJson(payload)
        });

    public static string CreateNotification<T>(string type, T payload)
        => Serialize(new PipeMessage
        {
            id = Guid.NewGuid().ToString(),
            type = type,
            payload = JsonUtility.ToJson(payload)
        });

    /// <summary>
    /// This is the second decoding stage. Fields of T are matched by name against the payload JSON,
    /// and any field missing there keeps its default of 0, false or null.
    /// </summary>
    public static T UnwrapPayload<T>(PipeMessage msg)
        => JsonUtility.FromJson<T>(msg.payload);
}
