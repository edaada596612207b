// Stand-in for the game maker's site server, which cannot be had: the HTTP API that the account part
// (009), the multiplayer part (008), the Steam link (004), the game (005) and Core's update check call
// at siteBaseUrl from meta/site_config.json. Plain behaviour, all in memory: the accounts given on the
// command line, sessions with tokens and expiry, cloud saves that download as they were uploaded,
// settings and stats sync, and a co-op server list fed by registration and signed heartbeats.
//
//   dotnet run --project stubs/SiteServer -- --port 5080 --account alice:secret [--account bob:pw2]
//       [--release-dir DIR] [--game-auth-secret SECRET]
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using FendeZa.Stubs.SiteServer;
using Microsoft.AspNetCore.Mvc;

int port = 0;
string? releaseDir = null;
// Same default as AccountConfig.DefaultGameAuthSecret, which the game uses when site_config.json
// names no gameAuthSecret.
var gameAuthSecret = "YOUR_GAME_AUTH_SECRET";
var store = new SiteStore();
for (var i = 0; i < args.Length; i += 2)
{
    var value = i + 1 < args.Length ? args[i + 1] : null;
    switch (args[i])
    {
        case "--port" when int.TryParse(value, out port) && port is > 0 and < 65536:
            break;
        case "--account" when value?.IndexOf(':') > 0:
            var name = value![..value.IndexOf(':')];
            var id = "u_" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(name.ToLowerInvariant())))[..12].ToLowerInvariant();
            store.Users.Add(new UserAccount { Id = id, Username = name, Password = value[(name.Length + 1)..] });
            break;
        case "--release-dir" when value is not null:
            releaseDir = Path.GetFullPath(value);
            break;
        case "--game-auth-secret" when !string.IsNullOrWhiteSpace(value):
            gameAuthSecret = value;
            break;
        default:
            Console.Error.WriteLine($"unknown or incomplete argument: {args[i]}");
            Console.Error.WriteLine("usage: SiteServer --port N --account NAME:PASSWORD [--account ...] [--release-dir DIR] [--game-auth-secret SECRET]");
            return 2;
    }
}
if (port == 0)
{
    Console.Error.WriteLine("--port N is required");
    return 2;
}

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});

// SiteApiClient.ParseError reads the message from a top-level "error" string.
static IResult Err(int status, string message) => Results.Json(new { error = message }, statusCode: status);

IResult Authed(HttpContext ctx, Func<Session, IResult> handler)
{
    lock (store.Gate)
    {
        var session = store.FindSession(ctx);
        return session is null ? Err(401, "未登录或会话已过期") : handler(session);
    }
}

static object LoginReply(Session s) => new
{
    id = s.User.Id, username = s.User.Username, displayName = s.User.DisplayName,
    sessionToken = s.Token, sessionId = s.Id, expiresAt = s.ExpiresUtc.ToString("O"), steamId = s.User.SteamId,
};

static bool IsTicketHex(string? ticket) =>
    !string.IsNullOrEmpty(ticket) && ticket.Length % 2 == 0 && ticket.All(Uri.IsHexDigit);

// ---- account ----------------------------------------------------------------------------------

app.MapPost("/api/user/login", (LoginBody body, HttpContext ctx) =>
{
    lock (store.Gate)
    {
        var user = store.Users.FirstOrDefault(u =>
            (string.Equals(u.Username, body.Username, StringComparison.OrdinalIgnoreCase)
             || (u.Email is not null && string.Equals(u.Email, body.Username, StringComparison.OrdinalIgnoreCase)))
            && u.Password == body.Password);
        return user is null ? Err(401, "用户名或密码错误") : Results.Json(LoginReply(store.CreateSession(user, ctx)));
    }
});

app.MapPost("/api/user/logout", (HttpContext ctx) => Authed(ctx, s =>
{
    store.Sessions.Remove(s.Token);
    return Results.Json(new { ok = true });
}));

// A dead session is answered 200 with ok = false (not 401): both FoundationAccountService and the
// multiplayer menu's MasterServerClient.ValidateUserAsync read ok = false as "log in again".
app.MapGet("/api/user/validate", (HttpContext ctx) =>
{
    lock (store.Gate)
    {
        var s = store.FindSession(ctx);
        var user = s is null ? null : new { id = s.User.Id, username = s.User.Username, displayName = s.User.DisplayName, email = s.User.Email, emailVerified = s.User.EmailVerified };
        return Results.Json(new { ok = s is not null, user, error = s is null ? "未登录或会话已过期" : null });
    }
});

app.MapPatch("/api/user/bindings", (BindingsBody body, HttpContext ctx) => Authed(ctx, s =>
{
    if (body.Action != "bind" || body.Type != "email")
        return Err(400, "不支持的绑定操作");
    if (body.Password != s.User.Password)
        return Err(403, "密码错误");
    var email = body.Value?.Trim();
    if (string.IsNullOrEmpty(email) || !email.Contains('@'))
        return Err(400, "邮箱格式不正确");
    if (store.Users.Any(u => u != s.User && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
        return Err(409, "该邮箱已绑定其他账号");
    s.User.Email = email;
    s.User.EmailVerified = false;
    return Results.Json(new { ok = true, email, emailVerified = false });
}));

app.MapPost("/api/user/verify-email/resend", (HttpContext ctx) => Authed(ctx, s =>
{
    if (s.User.Email is null)
        return Err(400, "尚未绑定邮箱");
    Console.WriteLine($"verification mail for {s.User.Email} requested (the stand-in sends no mail)");
    return Results.Json(new { ok = true });
}));

app.MapPost("/api/game/magic-link/request", (SignedBody body) =>
{
    if (!SiteStore.VerifyGameAuth(gameAuthSecret, body.GameAccountId, body.DisplayName, body.Username, body.Timestamp, body.Nonce, body.Signature))
        return Err(401, "签名无效");
    Console.WriteLine($"magic link for {body.Email} requested by game account {body.GameAccountId} (the stand-in sends no mail)");
    return Results.Json(new { ok = true });
});

// The stand-in offers no OAuth platforms, so the game shows only password login.
app.MapGet("/api/game/oauth/providers", () => Results.Json(new { providers = Array.Empty<object>() }));

app.MapGet("/api/game/profile", (HttpContext ctx) => Authed(ctx, s => Results.Json(new
{
    userId = s.User.Id, username = s.User.Username, displayName = s.User.DisplayName,
    avatarFrame = (string?)null, activeTitle = (object?)null,
    sponsor = new { linked = false, tierLevel = 0, tierName = "免费", frame = (string?)null, titleName = (string?)null, totalAmount = 0.0 },
    quota = SiteStore.Quota(s.User),
})));

app.MapGet("/api/game/cloud-key-salt", (HttpContext ctx) => Authed(ctx, s => Results.Json(new { cloudKeySalt = s.User.CloudKeySalt })));

app.MapGet("/api/game/sessions", (HttpContext ctx) => Authed(ctx, s => Results.Json(new
{
    currentSessionId = s.Id,
    sessions = store.Sessions.Values.Where(x => x.User == s.User && x.ExpiresUtc > DateTime.UtcNow).OrderBy(x => x.CreatedUtc).Select(x => new
    {
        id = x.Id, createdAt = x.CreatedUtc.ToString("O"), expiresAt = x.ExpiresUtc.ToString("O"),
        isCurrent = x == s, deviceLabel = x.DeviceLabel, ipAddress = x.IpAddress,
    }).ToList(),
})));

// { sessionId } revokes one of the account's sessions; { all: true } revokes all but the caller's.
app.MapDelete("/api/game/sessions", ([FromBody] SessionsDeleteBody? body, HttpContext ctx) => Authed(ctx, s =>
{
    var targets = store.Sessions.Values.Where(x => x.User == s.User
        && (body?.All == true ? x != s : x.Id == body?.SessionId)).ToList();
    if (body?.All != true && targets.Count == 0)
        return Err(404, "会话不存在");
    targets.ForEach(x => store.Sessions.Remove(x.Token));
    return Results.Json(new { ok = true, revoked = targets.Count });
}));

app.MapGet("/api/game/settings", (HttpContext ctx) => Authed(ctx, s =>
    Results.Json(new { settingsJson = s.User.SettingsJson, updatedAtUtc = s.User.SettingsUpdatedUtc?.ToString("O"), conflict = false })));

// A push stamped older than the stored copy is refused with 409 and the stored record, which
// GameSettingsClient reads from the error body.
app.MapPut("/api/game/settings", (SettingsBody body, HttpContext ctx) => Authed(ctx, s =>
{
    if (body.SettingsJson is null || !DateTimeOffset.TryParse(body.UpdatedAtUtc, out var stamp))
        return Err(400, "缺少 settingsJson 或 updatedAtUtc");
    var updated = stamp.UtcDateTime;
    if (s.User.SettingsUpdatedUtc is { } stored && stored > updated)
        return Results.Json(new { error = "云端设置较新", settingsJson = s.User.SettingsJson, updatedAtUtc = stored.ToString("O"), conflict = true }, statusCode: 409);
    s.User.SettingsJson = body.SettingsJson;
    s.User.SettingsUpdatedUtc = updated;
    return Results.Json(new { settingsJson = body.SettingsJson, updatedAtUtc = updated.ToString("O"), conflict = false });
}));

object StatsReply(UserAccount u) => new
{
    stats = new
    {
        totalPlayTimeSec = u.TotalPlayTimeSec, totalContainedScps = u.TotalContainedScps,
        totalContractsCompleted = u.TotalContractsCompleted, totalEthicsReprimands = u.TotalEthicsReprimands, statsJson = u.StatsJson,
    },
};

app.MapGet("/api/game/stats", (HttpContext ctx) => Authed(ctx, s => Results.Json(StatsReply(s.User))));

// Totals never go down: each is the larger of the stored and the sent value (the client's total
// already includes its session time).
app.MapPut("/api/game/stats", (StatsBody body, HttpContext ctx) => Authed(ctx, s =>
{
    var u = s.User;
    u.TotalPlayTimeSec = Math.Max(u.TotalPlayTimeSec, body.TotalPlayTimeSec ?? 0);
    u.TotalContainedScps = Math.Max(u.TotalContainedScps, body.TotalContainedScps ?? 0);
    u.TotalContractsCompleted = Math.Max(u.TotalContractsCompleted, body.TotalContractsCompleted ?? 0);
    u.TotalEthicsReprimands = Math.Max(u.TotalEthicsReprimands, body.TotalEthicsReprimands ?? 0);
    if (body.StatsJson is { } json)
        u.StatsJson = json.Clone();
    return Results.Json(StatsReply(u));
}));

// ---- cloud saves ------------------------------------------------------------------------------

static IResult? CheckWritable(int slot, long bytes) =>
    slot < 0 ? Err(404, "槽位不存在")
    : slot >= SiteStore.MaxSlots ? Err(403, "该槽位超出当前档位配额，仅可下载或删除")
    : bytes > SiteStore.MaxBytesPerSave ? Err(413, $"存档超过单档上限 ({SiteStore.MaxBytesPerSave} 字节)") : null;

app.MapGet("/api/game/cloud/slots", (HttpContext ctx) => Authed(ctx, s =>
{
    // Every index from 0 up is listed, as RemoteCloudSaveProvider pads assuming contiguous indexes;
    // occupied slots beyond the quota come back read-only.
    var count = Math.Max(SiteStore.MaxSlots, s.User.Slots.Where(p => p.Value.Current is not null).Select(p => p.Key + 1).DefaultIfEmpty(0).Max());
    return Results.Json(new
    {
        slots = Enumerable.Range(0, count).Select(i => SiteStore.SlotDto(i, s.User.Slots.GetValueOrDefault(i))).ToList(),
        quota = SiteStore.Quota(s.User),
    });
}));

app.MapPut("/api/game/cloud/slots/{slot:int}", (int slot, UploadBody body, HttpContext ctx) => Authed(ctx, s =>
{
    if (body.Content is null)
        return Err(400, "缺少存档内容");
    if (CheckWritable(slot, Encoding.UTF8.GetByteCount(body.Content)) is { } refused)
        return refused;
    SiteStore.Store(s.User, slot, SiteStore.BuildVersion(s.User, body.Content, body));
    return Results.Json(new { slot = SiteStore.SlotDto(slot, s.User.Slots[slot]) });
}));

app.MapDelete("/api/game/cloud/slots/{slot:int}", (int slot, HttpContext ctx) => Authed(ctx, s =>
    s.User.Slots.Remove(slot) ? Results.Json(new { ok = true }) : Err(404, "该云槽为空")));

app.MapGet("/api/game/cloud/slots/{slot:int}/download", (int slot, HttpContext ctx) => Authed(ctx, s =>
    s.User.Slots.GetValueOrDefault(slot)?.Current is { } v
        ? Results.Json(new { content = v.Content, slot = SiteStore.SlotDto(slot, s.User.Slots[slot]) })
        : Err(404, "该云槽为空")));

app.MapGet("/api/game/cloud/slots/{slot:int}/versions", (int slot, HttpContext ctx) => Authed(ctx, s => Results.Json(new
{
    versions = (s.User.Slots.GetValueOrDefault(slot)?.History ?? new List<SaveVersion>()).Select(SiteStore.VersionDto).ToList(),
})));

// The chosen earlier save becomes current again; the save it replaces goes into the history.
app.MapPost("/api/game/cloud/slots/{slot:int}/versions/{versionId}/restore", (int slot, string versionId, HttpContext ctx) => Authed(ctx, s =>
{
    var cloud = s.User.Slots.GetValueOrDefault(slot);
    var version = cloud?.History.FirstOrDefault(v => v.Id == versionId);
    if (cloud is null || version is null)
        return Err(404, "历史版本不存在");
    cloud.History.Remove(version);
    SiteStore.Store(s.User, slot, version);
    return Results.Json(new { ok = true, slot = SiteStore.SlotDto(slot, cloud) });
}));

// Same content (the game's hash of its save text equals ContentHash): none. Otherwise the later
// save time wins; equal times with different content are "diverged".
app.MapPost("/api/game/cloud/slots/{slot:int}/conflict-check", (int slot, ConflictBody body, HttpContext ctx) => Authed(ctx, s =>
{
    if (s.User.Slots.GetValueOrDefault(slot)?.Current is not { } remote)
        return Results.Json(new { kind = "none", remote = (object?)null });
    var localTime = DateTimeOffset.TryParse(body.LocalSavedAtUtc, out var local) ? local.UtcDateTime : remote.SavedAtUtc;
    var kind = string.Equals(body.LocalHash, remote.ContentHash, StringComparison.OrdinalIgnoreCase) ? "none"
        : localTime > remote.SavedAtUtc ? "localNewer" : localTime < remote.SavedAtUtc ? "remoteNewer" : "diverged";
    return Results.Json(new
    {
        kind,
        remote = new
        {
            gameDay = remote.GameDay, auditRating = remote.AuditRating, scpCount = remote.ScpCount,
            displayName = remote.DisplayName ?? remote.SaveLabel, modListJson = JsonSerializer.Serialize(remote.ModList),
            contentHash = remote.ContentHash, savedAtUtc = remote.SavedAtUtc.ToString("O"),
        },
    });
}));

// The code is only handed out: the site page that redeems it is not part of the stand-in.
app.MapPost("/api/game/cloud/slots/{slot:int}/share", (int slot, ShareBody body, HttpContext ctx) => Authed(ctx, s =>
{
    if (s.User.Slots.GetValueOrDefault(slot)?.Current is null)
        return Err(404, "该云槽为空");
    var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
    var expires = DateTime.UtcNow.AddMinutes(body.TtlMinutes > 0 ? body.TtlMinutes : 30);
    return Results.Json(new { shareCode = code, expiresAt = expires.ToString("O") });
}));

app.MapPost("/api/game/cloud/slots/{slot:int}/upload/init", (int slot, InitBody body, HttpContext ctx) => Authed(ctx, s =>
{
    if (body.TotalSize <= 0)
        return Err(400, "totalSize 无效");
    if (CheckWritable(slot, body.TotalSize) is { } refused)
        return refused;
    var upload = new ChunkedUpload(Guid.NewGuid().ToString("N"), s.User, slot, body.TotalSize);
    store.Uploads[upload.Id] = upload;
    return Results.Json(new { uploadId = upload.Id, partSize = SiteStore.PartSize });
}));

ChunkedUpload? FindUpload(Session s, int slot, string uploadId) =>
    store.Uploads.TryGetValue(uploadId, out var u) && u.User == s.User && u.SlotIndex == slot ? u : null;

// Parts are numbered from 1; a part sent again replaces the earlier copy.
app.MapPut("/api/game/cloud/slots/{slot:int}/upload/{uploadId}/parts/{part:int}", (int slot, string uploadId, int part, PartBody body, HttpContext ctx) => Authed(ctx, s =>
{
    if (FindUpload(s, slot, uploadId) is not { } upload)
        return Err(404, "上传任务不存在");
    var partCount = (upload.TotalSize + SiteStore.PartSize - 1) / SiteStore.PartSize;
    if (part < 1 || part > partCount)
        return Err(400, "分片序号无效");
    var bytes = new byte[(body.Body?.Length ?? 0) / 4 * 3];
    if (!Convert.TryFromBase64String(body.Body ?? "", bytes, out var length))
        return Err(400, "分片不是有效的 base64");
    upload.Parts[part] = bytes[..length];
    return Results.Json(new { ok = true, partNumber = part, size = upload.Parts[part].Length });
}));

app.MapPost("/api/game/cloud/slots/{slot:int}/upload/{uploadId}/complete", (int slot, string uploadId, UploadExtrasBody body, HttpContext ctx) => Authed(ctx, s =>
{
    if (FindUpload(s, slot, uploadId) is not { } upload)
        return Err(404, "上传任务不存在");
    var partCount = (int)((upload.TotalSize + SiteStore.PartSize - 1) / SiteStore.PartSize);
    if (Enumerable.Range(1, partCount).Any(p => !upload.Parts.ContainsKey(p)))
        return Err(400, "分片不完整");
    var bytes = Enumerable.Range(1, partCount).SelectMany(p => upload.Parts[p]).ToArray();
    if (bytes.Length != upload.TotalSize)
        return Err(400, $"收到 {bytes.Length} 字节，与 totalSize {upload.TotalSize} 不符");
    store.Uploads.Remove(uploadId);
    SiteStore.Store(s.User, slot, SiteStore.BuildVersion(s.User, Encoding.UTF8.GetString(bytes), body));
    return Results.Json(new { slot = SiteStore.SlotDto(slot, s.User.Slots[slot]) });
}));

// ---- Steam ------------------------------------------------------------------------------------

app.MapPost("/api/game/steam/link", (SteamBody body, HttpContext ctx) => Authed(ctx, s =>
{
    if (!IsTicketHex(body.Ticket))
        return Err(400, "无效的 Steam 凭证");
    if (store.Users.Any(u => u != s.User && u.SteamId == SiteStore.StandInSteamId))
        return Err(409, "该 Steam 账号已绑定其他官网账号");
    s.User.SteamId = SiteStore.StandInSteamId;
    return Results.Json(new { ok = true, steamId = s.User.SteamId });
}));

app.MapPost("/api/game/steam/login", (SteamBody body, HttpContext ctx) =>
{
    if (!IsTicketHex(body.Ticket))
        return Err(400, "无效的 Steam 凭证");
    lock (store.Gate)
    {
        var user = store.Users.FirstOrDefault(u => u.SteamId == SiteStore.StandInSteamId);
        return user is null ? Err(404, "该 Steam 账号尚未绑定官网账号") : Results.Json(LoginReply(store.CreateSession(user, ctx)));
    }
});

// ---- launcher binding -------------------------------------------------------------------------

app.MapPost("/api/launcher/bind", (SignedBody body, HttpContext ctx) => Authed(ctx, s =>
{
    if (string.IsNullOrWhiteSpace(body.MachineId))
        return Err(400, "缺少 machineId");
    if (!SiteStore.VerifyGameAuth(gameAuthSecret, body.MachineId, body.DisplayName, body.Username, body.Timestamp, body.Nonce, body.Signature))
        return Err(401, "签名无效");
    if (store.LauncherBindings.TryGetValue(body.MachineId, out var existing) && existing.UserId != s.User.Id)
        return Err(409, "该联机工具已绑定其他账号");
    store.LauncherBindings[body.MachineId] = (s.User.Id, DateTime.UtcNow);
    return Results.Json(new { ok = true, bound = true, userId = s.User.Id });
}));

app.MapGet("/api/launcher/bind/status", (string? machineId, HttpContext ctx) =>
{
    lock (store.Gate)
    {
        var caller = store.FindSession(ctx);
        var bound = machineId is not null && store.LauncherBindings.TryGetValue(machineId, out var b) ? b : ((string UserId, DateTime BoundUtc)?)null;
        return Results.Json(new
        {
            bound = bound is not null, userId = bound?.UserId, boundAt = bound?.BoundUtc.ToString("O"),
            ownedByCurrentUser = caller is null || bound is null ? (bool?)null : caller.User.Id == bound.Value.UserId,
        });
    }
});

// ---- co-op master server ----------------------------------------------------------------------

app.MapGet("/api/multiplayer/servers", (string? mode, string? region) =>
{
    lock (store.Gate)
    {
        store.PruneServers();
        return Results.Json(store.Servers.Values
            .Where(x => string.IsNullOrEmpty(mode) || string.Equals(x.Registration.GameModeId, mode, StringComparison.OrdinalIgnoreCase))
            .Where(x => string.IsNullOrEmpty(region) || string.Equals(x.Registration.Region, region, StringComparison.OrdinalIgnoreCase))
            .Select(x => new
            {
                serverId = x.Id, name = x.Registration.Name, host = x.Registration.Host, port = x.Registration.Port,
                gameModeId = x.Registration.GameModeId,
                gameModeDisplayName = SiteStore.Modes.GetValueOrDefault(x.Registration.GameModeId!, x.Registration.GameModeId!),
                region = x.Registration.Region, currentPlayers = x.CurrentPlayers, maxPlayers = x.Registration.MaxPlayers,
                communityGroup = x.Registration.CommunityGroup, gameVersion = x.Registration.GameVersion ?? "",
                enabledMods = x.Registration.EnabledMods ?? new List<ModBody>(),
            }).ToList());
    }
});

app.MapPost("/api/multiplayer/servers/register", (RegisterBody body, HttpContext ctx) => Authed(ctx, s =>
{
    if (string.IsNullOrWhiteSpace(body.Name) || string.IsNullOrWhiteSpace(body.Host) || body.Port is < 1 or > 65535
        || string.IsNullOrWhiteSpace(body.GameModeId))
        return Err(400, "name、host、port、gameModeId 必填");
    var server = new CoopServer(Guid.NewGuid().ToString("N")[..12], Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant(), s.User, body);
    store.Servers[server.Id] = server;
    return Results.Json(new { serverId = server.Id, serverSecret = server.Secret });
}));

// Signed with the secret handed out at registration; a timestamp more than 5 minutes off is refused.
app.MapPost("/api/multiplayer/servers/heartbeat", (HeartbeatBody body) =>
{
    lock (store.Gate)
    {
        store.PruneServers();
        if (body.ServerId is null || !store.Servers.TryGetValue(body.ServerId, out var server))
            return Err(404, "服务器未注册或已超时，请重新注册");
        if (!SiteStore.VerifyHeartbeat(server.Secret, server.Id, body.CurrentPlayers, body.Timestamp, body.Signature))
            return Err(401, "心跳签名无效");
        if (Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - body.Timestamp) > 300)
            return Err(401, "心跳时间戳已过期");
        server.CurrentPlayers = body.CurrentPlayers;
        server.LastSeenUtc = DateTime.UtcNow;
        return Results.Json(new { ok = true });
    }
});

app.MapDelete("/api/multiplayer/servers/{serverId}", (string serverId, HttpContext ctx) => Authed(ctx, s =>
{
    if (!store.Servers.TryGetValue(serverId, out var server))
        return Err(404, "服务器不存在");
    if (server.Owner != s.User)
        return Err(403, "只能注销自己注册的服务器");
    store.Servers.Remove(serverId);
    return Results.Json(new { ok = true });
}));

app.MapGet("/api/multiplayer/regions", () => Results.Json(SiteStore.Regions.Select(r => new { id = r.Id, displayName = r.DisplayName }).ToList()));

app.MapGet("/api/multiplayer/modes/{modeId}/manifest", (string modeId) =>
    SiteStore.Modes.ContainsKey(modeId)
        ? Results.Json(new { modeId = modeId.ToLowerInvariant(), minClientVersion = (string?)null, allowSpectators = true })
        : Err(404, $"模式「{modeId}」没有配置"));

// ---- game update ------------------------------------------------------------------------------

// The newest FendeZa-<version>.zip (UpdateConstants.GetReleaseZipFileName) in --release-dir.
(string Version, string Path)? NewestRelease()
{
    if (releaseDir is null || !Directory.Exists(releaseDir))
        return null;
    var pattern = new Regex(@"^FendeZa-((\d+(?:\.\d+){1,3})(?:-([0-9A-Za-z.-]+))?)\.zip$");
    return Directory.EnumerateFiles(releaseDir, "FendeZa-*.zip")
        .Select(p => (Path: p, Match: pattern.Match(Path.GetFileName(p))))
        .Where(x => x.Match.Success && Version.TryParse(x.Match.Groups[2].Value, out _))
        .OrderByDescending(x => Version.Parse(x.Match.Groups[2].Value))
        .ThenBy(x => x.Match.Groups[3].Success) // a release sorts above its pre-releases
        .ThenByDescending(x => x.Match.Groups[3].Value, StringComparer.Ordinal)
        .Select(x => ((string Version, string Path)?)(x.Match.Groups[1].Value, x.Path))
        .FirstOrDefault();
}

// Without --release-dir (or with no release in it) the manifest is 404, and the game starts as
// "offline or unavailable".
app.MapGet("/api/game/update/latest", (HttpContext ctx) =>
{
    if (NewestRelease() is not { } release)
        return Err(404, "没有可用的更新");
    using var stream = File.OpenRead(release.Path);
    return Results.Json(new
    {
        version = release.Version,
        downloadUrl = $"{ctx.Request.Scheme}://{ctx.Request.Host}/api/game/update/package/{Uri.EscapeDataString(Path.GetFileName(release.Path))}",
        sha256 = Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant(), installerUrl = (string?)null,
    });
});

app.MapGet("/api/game/update/package/{fileName}", (string fileName) =>
{
    var path = releaseDir is null ? null : Path.Combine(releaseDir, Path.GetFileName(fileName));
    return path is not null && fileName.StartsWith("FendeZa-") && fileName.EndsWith(".zip") && File.Exists(path)
        ? Results.File(path, "application/zip", fileName)
        : Err(404, "更新包不存在");
});

app.MapFallback((HttpContext ctx) => Err(404, $"the site stand-in has no {ctx.Request.Method} {ctx.Request.Path}"));

Console.WriteLine($"site stand-in on http://127.0.0.1:{port}; accounts: {string.Join(", ", store.Users.Select(u => u.Username))}"
    + (releaseDir is null ? "; no release dir" : $"; releases from {releaseDir}"));
app.Run();
return 0;
