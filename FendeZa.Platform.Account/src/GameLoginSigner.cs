/*
 * Builds a login payload stamped with the current Unix milliseconds and a random nonce, serializes
 * it to JSON with a fixed key order, and signs that exact string with HMAC-SHA256 under a secret.
 * Sign serializes through StableStringify, so renaming or reordering keys changes every signature.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FendeZa.Platform.Account;

/// <summary>网站内置游戏登录的签名载荷。</summary>
public sealed record GameAuthPayload(
    string GameAccountId,
    string DisplayName,
    string? Username,
    long Timestamp,
    string Nonce);

public static class GameAuthSigner
{
    private static readonly JsonSerializerOptions StableOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>按固定字段顺序序列化为 JSON（camelCase 键名）。</summary>
    public static string StableStringify(GameAuthPayload payload)
    {
        // 签名前不能换对象里的字段顺序；键名用 camelCase 与网站验签序列化一致
        var ordered = new Dictionary<string, object?>
        {
            ["gameAccountId"] = payload.GameAccountId,
            ["displayName"] = payload.DisplayName,
            ["username"] = payload.Username,
            ["timestamp"] = payload.Timestamp,
            ["nonce"] = payload.Nonce
        };
        // Keys come out in the order they were added here, and a null username is written as JSON
        // null rather than dropped.
        return JsonSerializer.Serialize(ordered, StableOptions);
    }

    public static string Sign(GameAuthPayload payload, string secret)
    {
        var material = StableStringify(payload);
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret));
        var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(material));
        // The 32-byte hash becomes 64 lowercase hex characters.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public static GameAuthPayload CreatePayload(string gameAccountId, string displayName, string? username = null)
    {
        // The nonce is the first 16 of the 32 hex digits of a fresh GUID.
        return new GameAuthPayload(
            gameAccountId,
            displayName,
            username,
            DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Guid.NewGuid().ToString("N")[..16]);
    }
}
