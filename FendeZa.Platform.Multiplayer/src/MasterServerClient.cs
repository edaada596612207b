/*
 * Talks to the platform site's multiplayer endpoints through one owned SiteApiClient, which
 * carries the client kind, the platform and the optional session token set in the constructor.
 * Servers register, send signed heartbeats and deregister. Launchers list servers and regions,
 * read the latest launcher info, check the user and bind status, and fetch mode manifests.
 * Disposing this client disposes the SiteApiClient.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using FendeZa.Platform.Account;

namespace FendeZa.Platform.Multiplayer;

public sealed class MasterServerClient : IDisposable
{
    private readonly SiteApiClient _api;

    public MasterServerClient(string baseUrl, string? sessionToken = null, string clientPlatform = "launcher")
    {
        _api = new SiteApiClient(baseUrl);
        // The client kind is always "launcher", whatever clientPlatform is passed.
        _api.SetClientKind("launcher");
        _api.SetClientPlatform(clientPlatform);
        if (!string.IsNullOrWhiteSpace(sessionToken))
        {
            _api.SetSessionToken(sessionToken);
        }
    }

    public void SetSessionToken(string? token) => _api.SetSessionToken(token);

    public Task<RegisterServerResponse> RegisterServerAsync(RegisterServerRequest request, CancellationToken ct = default) =>
        _api.PostJsonAsync<RegisterServerResponse>("/api/multiplayer/servers/register", request, ct);

    /// <summary>
    /// HeartbeatSigner signs the request with serverSecret before it is posted; the response body
    /// is read as object and discarded.
    /// </summary>
    public async Task SendHeartbeatAsync(HeartbeatRequest request, string serverSecret, CancellationToken ct = default)
    {
        var signed = HeartbeatSigner.CreateSigned(request, serverSecret);
        await _api.PostJsonAsync<object>("/api/multiplayer/servers/heartbeat", signed, ct);
    }

    public async Task DeregisterServerAsync(string serverId, CancellationToken ct = default)
    {
        await _api.DeleteAsync($"/api/multiplayer/servers/{serverId}", ct);
    }

    /// <summary>
    /// Blank filters are left out, so mode "ffa" with no region gives
    /// /api/multiplayer/servers?mode=ffa, and no filters gives the bare path.
    /// </summary>
    public Task<List<ServerListEntry>?> GetServersAsync(string? mode = null, string? region = null, CancellationToken ct = default)
    {
        var query = new List<string>();
        if (!string.IsNullOrWhiteSpace(mode)) query.Add("mode=" + Uri.EscapeDataString(mode));
        if (!string.IsNullOrWhiteSpace(region)) query.Add("region=" + Uri.EscapeDataString(region));
        var path = "/api/multiplayer/servers" + (query.Count > 0 ? "?" + string.Join("&", query) : "");
        return _api.GetJsonAsync<List<ServerListEntry>>(path, ct);
    }

    /// <summary>
    /// Drops the error text, so callers cannot tell a missing manifest from a failed request.
    /// </summary>
    public async Task<ModeManifest?> GetModeManifestAsync(string modeId, CancellationToken ct = default)
    {
        var (manifest, _) = await TryGetModeManifestAsync(modeId, ct).ConfigureAwait(false);
        return manifest;
    }

    /// <summary>
    /// Object storage is tried first, and the site API is called only when that returns null. Only
    /// SiteApiException becomes an error message, with a setup hint for 404; other exceptions
    /// propagate.
    /// </summary>
    public async Task<(ModeManifest? Manifest, string? Error)> TryGetModeManifestAsync(string modeId, CancellationToken ct = default)
    {
        try
        {
            var fromStorage = await ModePackageManifestResolver.TryGetFromObjectStorageAsync(modeId, null, ct)
                .ConfigureAwait(false);
            if (fromStorage != null)
            {
                return (fromStorage, null);
            }

            var manifest = await _api.GetJsonAsync<ModeManifest>($"/api/multiplayer/modes/{Uri.EscapeDataString(modeId)}/manifest", ct)
                .ConfigureAwait(false);
            return manifest == null
                ? (null, $"无法获取模式「{modeId}」的配置")
                : (manifest, null);
        }
        catch (SiteApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            return (null, $"模式「{modeId}」尚未在官网配置，请确认已执行联机数据库迁移并录入 GameModeManifest");
        }
        catch (SiteApiException ex)
        {
            return (null, ex.Message);
        }
    }

    public Task<LauncherLatestInfo?> GetLauncherLatestAsync(CancellationToken ct = default) =>
        _api.GetJsonAsync<LauncherLatestInfo>("/api/multiplayer/launcher/latest", ct);

    public Task<List<RegionEntry>?> GetRegionsAsync(CancellationToken ct = default) =>
        _api.GetJsonAsync<List<RegionEntry>>("/api/multiplayer/regions", ct);

    public Task<ValidateUserResponse?> ValidateUserAsync(CancellationToken ct = default) =>
        _api.GetJsonAsync<ValidateUserResponse>("/api/user/validate", ct);

    public Task<LauncherBindStatus?> GetLauncherBindStatusAsync(string machineId, CancellationToken ct = default) =>
        _api.GetJsonAsync<LauncherBindStatus>("/api/launcher/bind/status?machineId=" + Uri.EscapeDataString(machineId), ct);

    public void Dispose() => _api.Dispose();
}

/// <summary>
/// Bind status for a machine ID as returned by the site; BoundAt stays a raw string and
/// OwnedByCurrentUser may be absent.
/// </summary>
public sealed class LauncherBindStatus
{
    public bool Bound { get; init; }

    public string? UserId { get; init; }

    public string? BoundAt { get; init; }

    public bool? OwnedByCurrentUser { get; init; }
}

/// <summary>
/// Result of /api/user/validate; User is nullable and needs a check even when Ok parses.
/// </summary>
public sealed class ValidateUserResponse
{
    public bool Ok { get; init; }

    public ValidateUserInfo? User { get; init; }
}

public sealed class ValidateUserInfo
{
    public string? Id { get; init; }

    public string? Username { get; init; }

    public string? DisplayName { get; init; }

    public string? Email { get; init; }

    public bool EmailVerified { get; init; }
}
