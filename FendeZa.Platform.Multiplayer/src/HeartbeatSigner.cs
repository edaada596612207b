/*
 * CreateSigned reads the current Unix time in seconds once and puts it both in the returned
 * heartbeat and in the signature, so the two always agree. Sign joins id, player count and
 * timestamp with '|' and returns the lowercase hex HMAC-SHA256, keyed by the UTF-8 bytes of the
 * secret.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace FendeZa.Platform.Multiplayer;

/// <summary>
/// Signs a heartbeat with HMAC-SHA256 over "serverId|currentPlayers|timestamp", keyed by the
/// server secret, so the master server can tell that it comes from the registered host.
/// </summary>
public static class HeartbeatSigner
{
    public sealed class SignedHeartbeat
    {
        public string ServerId { get; init; } = "";

        public int CurrentPlayers { get; init; }

        public long Timestamp { get; init; }

        public string Signature { get; init; } = "";
    }

    public static SignedHeartbeat CreateSigned(HeartbeatRequest request, string serverSecret)
    {
        var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        return new SignedHeartbeat
        {
            ServerId = request.ServerId,
            CurrentPlayers = request.CurrentPlayers,
            Timestamp = timestamp,
            Signature = Sign(request.ServerId, request.CurrentPlayers, timestamp, serverSecret)
        };
    }

    public static string Sign(string serverId, int currentPlayers, long timestamp, string serverSecret)
    {
        // Invariant culture keeps the number text the same on every machine locale, so the master
        // server can rebuild the same bytes; for example, id "abc", 3 players and time 100 give
        // "abc|3|100".
        var message = string.Join("|", serverId, currentPlayers.ToString(CultureInfo.InvariantCulture),
            timestamp.ToString(CultureInfo.InvariantCulture));
        var mac = HMACSHA256.HashData(Encoding.UTF8.GetBytes(serverSecret), Encoding.UTF8.GetBytes(message));
        return Convert.ToHexString(mac).ToLowerInvariant();
    }
}
