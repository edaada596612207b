/*
 * Turns a Steam session ticket into a hex string and posts it to the site API, either to attach
 * Steam to the signed-in account or to sign in with Steam alone. Both public methods check the
 * Steam client first and fetch a fresh ticket on each call. Failures from the Steam check, the
 * ticket fetch or a SiteApiException come back as an error string in the result tuple, while other
 * exceptions from the request propagate. A successful login passes the returned session to the
 * shared FoundationAccountService.
 */
using System;
using System.Threading.Tasks;
using FendeZa.Core.Platform;
using FendeZa.Platform.Account;
using Steamworks;

namespace FendeZa.Platform.Steam;

/// <summary>
/// Steam 账号绑定 / 登录。
/// </summary>
public sealed class SteamAccountLinker
{
    private readonly FoundationAccountService _account;

    public SteamAccountLinker(FoundationAccountService account)
    {
        _account = account;
    }

    /// <summary>检测 Steam 运行时是否可用。</summary>
    public static bool IsSteamRuntimeAvailable()
    {
        // Any exception from the Steamworks query counts as unavailable, so callers only ever see
        // true or false.
        try { return SteamClient.IsValid; }
        catch { return false; }
    }

    /// <summary>当前登录用户绑定 Steam（POST /api/game/steam/link）。</summary>
    public async Task<(bool Ok, string? SteamId, string? Error)> LinkAsync()
    {
        if (!IsSteamRuntimeAvailable())
            return (false, null, "Steam 未运行");
        try
        {
            // Null here covers both an empty ticket and any Steamworks exception raised while
            // fetching it.
            var ticketHex = GetAuthTicketHex();
            if (ticketHex is null) return (false, null, "无法获取 Steam 凭证");

            var response = await _account.Api.PostJsonAsync<LinkResponse>(
                "/api/game/steam/link",
                new { ticket = ticketHex });

            // Success rests on the request finishing without a SiteApiException, and SteamId is
            // null when the reply body is missing.
            return (true, response?.SteamId, null);
        }
        catch (SiteApiException ex)
        {
            return (false, null, ex.Message);
        }
    }

    /// <summary>用 Steam ticket 直接登录（POST /api/game/steam/login）。</summary>
    public async Task<(bool Ok, string? Error)> LoginAsync()
    {
        if (!IsSteamRuntimeAvailable())
            return (false, "Steam 未运行");
        try
        {
            var ticketHex = GetAuthTicketHex();
            if (ticketHex is null) return (false, "无法获取 Steam 凭证");

            var body = new { ticket = ticketHex, gameAccountId = _account.GameAccountId };
            var response = await _account.Api.PostJsonAsync<LoginResponse>("/api/game/steam/login", body);

            // Both token and expiry must be present before any session state is touched, so a
            // partial reply leaves the current session as it was.
            if (response?.SessionToken is null || response.ExpiresAt is null)
                return (false, "服务器未返回会话");

            // Missing names fall back in order: a reply with Username "kai" and no DisplayName
            // gives DisplayName "kai", with neither it gives "player", and a missing Id becomes an
            // empty string.
            _account.ApplyExternalSession(new ExternalSessionPayload
            {
                SessionToken = response.SessionToken,
                ExpiresAt = response.ExpiresAt,
                Username = response.Username ?? "player",
                DisplayName = response.DisplayName ?? response.Username ?? "player",
                UserId = response.Id ?? "",
                SessionId = response.SessionId,
            });
            return (true, null);
        }
        catch (SiteApiException ex)
        {
            return (false, ex.Message);
        }
    }

    // 通过 Steamworks 获取认证票据的 hex 字符串
    private static string? GetAuthTicketHex()
    {
        try
        {
            // GetAuthSessionTicket() 是 SteamUser 的静态方法，返回 AuthTicket
            var ticket = SteamUser.GetAuthSessionTicket();
            // An empty ticket is still cancelled before returning null.
            if (ticket.Data == null || ticket.Data.Length == 0)
            {
                ticket.Cancel();
                return null;
            }
            // Convert.ToHexString writes two uppercase characters per byte, so bytes 0x0A, 0xFF
            // become "0AFF".
            var hex = Convert.ToHexString(ticket.Data);
            ticket.Cancel();
            return hex;
        }
        catch
        {
            return null;
        }
    }

    private sealed class LinkResponse
    {
        public bool Ok { get; set; }
        public string? SteamId { get; set; }
    }

    /// <summary>
    /// ExpiresAt is kept as a string and passed on to the session payload without parsing.
    /// </summary>
    private sealed class LoginResponse
    {
        public string? Id { get; set; }
        public string? Username { get; set; }
        public string? DisplayName { get; set; }
        public string? SessionToken { get; set; }
        public string? SessionId { get; set; }
        public string? ExpiresAt { get; set; }
        public string? SteamId { get; set; }
    }
}
