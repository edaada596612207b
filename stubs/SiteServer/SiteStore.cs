// Stand-in for the game maker's site server: the in-memory state behind it (accounts, sessions,
// cloud save slots, settings, stats, co-op servers) and the signature checks the real site makes.
// Nothing is written to disk; everything is gone when the process ends.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FendeZa.Stubs.SiteServer;

public sealed class UserAccount
{
    public required string Id { get; init; }
    public required string Username { get; init; }
    public required string Password { get; init; }
    public string DisplayName => Username;
    public string? Email { get; set; }
    public bool EmailVerified { get; set; }
    public string? SteamId { get; set; }

    /// <summary>Mixed into the key that encrypts this account's cloud saves on the client.</summary>
    public string CloudKeySalt { get; } = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    public Dictionary<int, CloudSlot> Slots { get; } = new();
    public string? SettingsJson { get; set; }
    public DateTime? SettingsUpdatedUtc { get; set; }
    public int TotalPlayTimeSec { get; set; }
    public int TotalContainedScps { get; set; }
    public int TotalContractsCompleted { get; set; }
    public int TotalEthicsReprimands { get; set; }
    public JsonElement? StatsJson { get; set; }
}

public sealed record Session(string Token, string Id, UserAccount User, DateTime CreatedUtc, DateTime ExpiresUtc, string? DeviceLabel, string? IpAddress);

/// <summary>One stored save of a slot; the content is kept exactly as uploaded.</summary>
public sealed record SaveVersion(string Content, bool IsEncrypted, DateTime SavedAtUtc, int GameDay, int AuditRating, int ScpCount,
    string? SaveLabel, string? DisplayName, List<string> ModList, string? ClientPlatform, string? GameVersion, string? ThumbnailBase64)
{
    public string Id { get; } = Guid.NewGuid().ToString("N")[..12];

    /// <summary>
    /// SHA-256 of the save text as the game hashes it (SaveFileWriter.ComputeSha256); of an encrypted
    /// upload, of the text inside.
    /// </summary>
    public string ContentHash { get; init; } = Sha256(Content);

    public static string Sha256(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
}

public sealed class CloudSlot
{
    public SaveVersion? Current { get; set; }

    /// <summary>Earlier saves of the slot, newest first.</summary>
    public List<SaveVersion> History { get; } = new();
}

public sealed record ChunkedUpload(string Id, UserAccount User, int SlotIndex, long TotalSize)
{
    public Dictionary<int, byte[]> Parts { get; } = new();
}

public sealed record CoopServer(string Id, string Secret, UserAccount Owner, RegisterBody Registration)
{
    public int CurrentPlayers { get; set; }
    public DateTime LastSeenUtc { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// All state of the stand-in. Callers take <see cref="Gate"/> around every read and write.
/// </summary>
public sealed class SiteStore
{
    /// <summary>Tier the real site gives an account without sponsorship (CloudQuotaInfo.DefaultFree).</summary>
    public const int MaxSlots = 3;
    public const int MaxVersions = 3;
    public const long MaxBytesPerSave = 1_572_864;
    public const int PartSize = 524_288;
    public static readonly TimeSpan SessionLifetime = TimeSpan.FromDays(30);

    /// <summary>A co-op server leaves the list when no heartbeat came for this long.</summary>
    public static readonly TimeSpan ServerTimeout = TimeSpan.FromSeconds(90);

    /// <summary>Any Steam ticket stands for this one Steam user, as the stand-in cannot ask Steam.</summary>
    public const string StandInSteamId = "76561198000000001";

    public object Gate { get; } = new();
    public List<UserAccount> Users { get; } = new();
    public Dictionary<string, Session> Sessions { get; } = new();
    public Dictionary<string, ChunkedUpload> Uploads { get; } = new();
    public Dictionary<string, CoopServer> Servers { get; } = new();
    public Dictionary<string, (string UserId, DateTime BoundUtc)> LauncherBindings { get; } = new();

    /// <summary>The modes and regions the game's multiplayer menu offers.</summary>
    public static readonly Dictionary<string, string> Modes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["coop"] = "合作经营", ["faction"] = "阵营对抗", ["custom"] = "自定义",
    };

    public static readonly (string Id, string DisplayName)[] Regions =
    {
        ("cn-east", "华东"), ("cn-north", "华北"), ("cn-south", "华南"), ("cn-central", "华中"),
        ("cn-west", "西部"), ("cn-northeast", "东北"), ("overseas", "海外"),
    };

    public Session CreateSession(UserAccount user, HttpContext ctx)
    {
        var now = DateTime.UtcNow;
        var label = string.Join(" · ", new[] { ctx.Request.Headers["X-Client"].ToString(), ctx.Request.Headers["X-Client-Platform"].ToString() }
            .Where(s => s.Length > 0));
        var session = new Session(Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant(), Guid.NewGuid().ToString("N")[..16],
            user, now, now + SessionLifetime, label, ctx.Connection.RemoteIpAddress?.ToString());
        Sessions[session.Token] = session;
        return session;
    }

    /// <summary>The session named by the request's "Authorization: Bearer" header, if it is live.</summary>
    public Session? FindSession(HttpContext ctx)
    {
        var header = ctx.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
            || !Sessions.TryGetValue(header["Bearer ".Length..].Trim(), out var session))
            return null;
        if (DateTime.UtcNow < session.ExpiresUtc)
            return session;
        Sessions.Remove(session.Token);
        return null;
    }

    /// <summary>Drops co-op servers whose last heartbeat is older than <see cref="ServerTimeout"/>.</summary>
    public void PruneServers()
    {
        var cutoff = DateTime.UtcNow - ServerTimeout;
        foreach (var id in Servers.Where(p => p.Value.LastSeenUtc < cutoff).Select(p => p.Key).ToList())
        {
            Console.WriteLine($"co-op server {id} dropped: no heartbeat for {ServerTimeout.TotalSeconds:0} s");
            Servers.Remove(id);
        }
    }

    /// <summary>
    /// Checks a GameAuthSigner signature: HMAC-SHA256, keyed by the game auth secret, over the
    /// payload serialized in the fixed field order gameAccountId, displayName, username, timestamp,
    /// nonce; lower-case hex.
    /// </summary>
    public static bool VerifyGameAuth(string secret, string? gameAccountId, string? displayName, string? username,
        long timestamp, string? nonce, string? signature)
    {
        var ordered = new Dictionary<string, object?>
        {
            ["gameAccountId"] = gameAccountId, ["displayName"] = displayName, ["username"] = username,
            ["timestamp"] = timestamp, ["nonce"] = nonce,
        };
        var material = JsonSerializer.Serialize(ordered, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
        return HexEquals(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(material)), signature);
    }

    /// <summary>Checks a HeartbeatSigner signature: HMAC-SHA256 over "serverId|currentPlayers|timestamp".</summary>
    public static bool VerifyHeartbeat(string serverSecret, string serverId, int currentPlayers, long timestamp, string? signature)
    {
        var message = string.Join("|", serverId, currentPlayers.ToString(CultureInfo.InvariantCulture), timestamp.ToString(CultureInfo.InvariantCulture));
        return HexEquals(HMACSHA256.HashData(Encoding.UTF8.GetBytes(serverSecret), Encoding.UTF8.GetBytes(message)), signature);
    }

    private static bool HexEquals(byte[] expected, string? signatureHex)
    {
        try
        {
            return signatureHex is not null && CryptographicOperations.FixedTimeEquals(expected, Convert.FromHexString(signatureHex));
        }
        catch (FormatException)
        {
            return false;
        }
    }

    private static bool TryParseUtc(string? text, out DateTime utc) =>
        DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out utc);

    /// <summary>
    /// Builds a stored save from an upload. The client sends a meta block with encrypted content;
    /// for plain content the summary is read from the save JSON itself, as SaveMetadataReader does.
    /// </summary>
    public static SaveVersion BuildVersion(UserAccount user, string content, UploadExtrasBody extras)
    {
        JsonDocument? doc = null;
        try
        {
            doc = JsonDocument.Parse(content);
        }
        catch (JsonException)
        {
            // Not JSON: stored as it is, with an empty summary.
        }
        using var owned = doc;
        var root = doc?.RootElement ?? default;
        bool Has(string name, JsonValueKind kind, out JsonElement value)
        {
            value = default;
            return root.ValueKind == JsonValueKind.Object && root.TryGetProperty(name, out value) && value.ValueKind == kind;
        }
        // Same test as CloudSaveCrypto.IsEncryptedPayload: an object whose "enc" is 1.
        var encrypted = Has("enc", JsonValueKind.Number, out var enc) && enc.TryGetInt32(out var e) && e == 1;
        var meta = extras.Meta;
        var savedAt = TryParseUtc(meta?.SavedAtUtc, out var metaTime) ? metaTime : DateTime.UtcNow;
        if (meta is not null || encrypted)
            return new SaveVersion(content, encrypted, savedAt, meta?.GameDay ?? 0, meta?.AuditRating ?? 0, meta?.ScpCount ?? 0, meta?.SaveLabel,
                extras.DisplayName, meta?.ModList ?? new List<string>(), extras.ClientPlatform, extras.GameVersion, extras.ThumbnailBase64)
                { ContentHash = SaveVersion.Sha256(encrypted ? Decrypt(user, root) ?? content : content) };

        var day = Has("gameMinute", JsonValueKind.Number, out var gm) && gm.TryGetInt64(out var minute) ? (int)(minute / 1440L) + 1 : 1;
        var audit = Has("siteAuditRating", JsonValueKind.Number, out var a) && a.TryGetInt32(out var ar) ? ar : 0;
        var label = Has("saveLabel", JsonValueKind.String, out var l) ? l.GetString() : null;
        if (Has("savedAtUtc", JsonValueKind.String, out var sa) && TryParseUtc(sa.GetString(), out var fromSave))
            savedAt = fromSave;
        var scps = Has("structures", JsonValueKind.Array, out var st)
            ? st.EnumerateArray().Count(x => x.ValueKind == JsonValueKind.Object && x.TryGetProperty("assignedScpId", out var id)
                && id.ValueKind == JsonValueKind.String && !string.IsNullOrWhiteSpace(id.GetString()))
            : 0;
        var mods = new List<string>();
        if (Has("loadedMods", JsonValueKind.Array, out var lm))
            foreach (var m in lm.EnumerateArray().Where(m => m.ValueKind == JsonValueKind.Object))
            {
                var id = m.TryGetProperty("id", out var i) ? i.GetString() ?? "unknown" : "unknown";
                var name = m.TryGetProperty("name", out var n) ? n.GetString() ?? id : id;
                mods.Add($"{name}@{(m.TryGetProperty("version", out var v) ? v.GetString() ?? "?" : "?")}");
            }
        return new SaveVersion(content, false, savedAt, day, audit, scps, label, extras.DisplayName, mods,
            extras.ClientPlatform, extras.GameVersion, extras.ThumbnailBase64);
    }

    /// <summary>
    /// The save text inside an encrypted upload, opened as CloudSaveCrypto.Decrypt does with the key
    /// the game seals it with: PBKDF2-SHA256 of the account's password over user id + CloudKeySalt
    /// (100,000 rounds, 32 bytes), AES-GCM. Null when it does not open.
    /// </summary>
    private static string? Decrypt(UserAccount user, JsonElement envelope)
    {
        try
        {
            byte[] Field(string name) => Convert.FromBase64String(envelope.GetProperty(name).GetString() ?? "");
            var key = Rfc2898DeriveBytes.Pbkdf2(user.Password, Encoding.UTF8.GetBytes(user.Id + user.CloudKeySalt), 100_000, HashAlgorithmName.SHA256, 32);
            var cipher = Field("cipher");
            var plain = new byte[cipher.Length];
            using var aes = new AesGcm(key, 16);
            aes.Decrypt(Field("nonce"), cipher, Field("tag"), plain);
            return Encoding.UTF8.GetString(plain);
        }
        catch (Exception e) when (e is KeyNotFoundException or InvalidOperationException or FormatException or ArgumentException or CryptographicException)
        {
            return null;
        }
    }

    /// <summary>Stores a new save in a slot; the previous one moves to the history, capped at MaxVersions.</summary>
    public static void Store(UserAccount user, int slotIndex, SaveVersion version)
    {
        if (!user.Slots.TryGetValue(slotIndex, out var slot))
            user.Slots[slotIndex] = slot = new CloudSlot();
        if (slot.Current is not null)
            slot.History.Insert(0, slot.Current);
        if (slot.History.Count > MaxVersions)
            slot.History.RemoveRange(MaxVersions, slot.History.Count - MaxVersions);
        slot.Current = version;
    }

    public static object Quota(UserAccount user) => new
    {
        tierLevel = 0, tierName = "免费", maxSlots = MaxSlots, maxVersions = MaxVersions, maxBytesPerSave = MaxBytesPerSave,
        slotsUsed = user.Slots.Values.Count(s => s.Current is not null),
        bytesUsed = user.Slots.Values.Where(s => s.Current is not null).Sum(s => (long)Encoding.UTF8.GetByteCount(s.Current!.Content)),
    };

    /// <summary>A slot as RemoteCloudSaveProvider's RemoteSlotDto reads it.</summary>
    public static object SlotDto(int index, CloudSlot? slot)
    {
        var v = slot?.Current;
        return new
        {
            slotIndex = index, occupied = v is not null, readOnly = index >= MaxSlots,
            displayName = v is null ? $"云槽 {index + 1}" : v.DisplayName, saveLabel = v?.SaveLabel,
            gameDay = v?.GameDay ?? 0, auditRating = v?.AuditRating ?? 0, scpCount = v?.ScpCount ?? 0,
            contentHash = v?.ContentHash, savedAtUtc = v?.SavedAtUtc.ToString("O"), modList = v?.ModList,
            clientPlatform = v?.ClientPlatform, gameVersion = v?.GameVersion, isEncrypted = v?.IsEncrypted ?? false,
            thumbnailUrl = (string?)null,
        };
    }

    public static object VersionDto(SaveVersion v) => new
    {
        id = v.Id, savedAtUtc = v.SavedAtUtc.ToString("O"), gameDay = v.GameDay, auditRating = v.AuditRating,
        scpCount = v.ScpCount, isEncrypted = v.IsEncrypted,
    };
}

// Request bodies, in the shapes the game's callers send (camelCase JSON).
public sealed record LoginBody(string? Username, string? Password);
public sealed record UploadMetaBody(int GameDay, int AuditRating, int ScpCount, string? SaveLabel, List<string>? ModList, string? SavedAtUtc);
public record UploadExtrasBody(string? ThumbnailBase64, string? DisplayName, string? ClientPlatform, string? GameVersion, UploadMetaBody? Meta);
public sealed record UploadBody(string? Content, string? ThumbnailBase64, string? DisplayName, string? ClientPlatform, string? GameVersion, UploadMetaBody? Meta)
    : UploadExtrasBody(ThumbnailBase64, DisplayName, ClientPlatform, GameVersion, Meta);
public sealed record InitBody(long TotalSize);
public sealed record PartBody(string? Body);
public sealed record ConflictBody(string? LocalHash, string? LocalSavedAtUtc);
public sealed record ShareBody(int TtlMinutes);
public sealed record SettingsBody(string? SettingsJson, string? UpdatedAtUtc);
public sealed record StatsBody(int? TotalPlayTimeSec, int? TotalContainedScps, int? TotalContractsCompleted, int? TotalEthicsReprimands, int? SessionPlayTimeSec, JsonElement? StatsJson);
public sealed record SessionsDeleteBody(string? SessionId, bool All);
public sealed record BindingsBody(string? Action, string? Type, string? Value, string? Password);
public sealed record SignedBody(string? Email, string? GameAccountId, string? MachineId, string? DisplayName, string? Username, long Timestamp, string? Nonce, string? Signature);
public sealed record SteamBody(string? Ticket, string? GameAccountId);
public sealed record ModBody(string? Id, string? Version, string? Hash, string? Deployment);
public sealed record RegisterBody(string? Name, string? Host, int Port, string? GameModeId, string? Region, int MaxPlayers, string? CommunityGroup, string? GameVersion, List<ModBody>? EnabledMods);
public sealed record HeartbeatBody(string? ServerId, int CurrentPlayers, long Timestamp, string? Signature);
