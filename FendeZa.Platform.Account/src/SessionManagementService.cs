/*
 * Wraps the account API's session endpoint to list sessions, revoke one session by id, or send an
 * all flag to revoke others. Results come back as tuples. Only SiteApiException is caught, with
 * its message returned as the error; other exceptions reach the caller.
 */
using System.Text.Json;

namespace FendeZa.Platform.Account;

public sealed class SessionManagementService
{
    private readonly FoundationAccountService _account;

    public SessionManagementService(FoundationAccountService account)
    {
        _account = account;
    }

    public async Task<(bool Success, List<RemoteSession>? Sessions, string? CurrentSessionId, string? Error)> ListSessionsAsync()
    {
        try
        {
            var response = await _account.Api.GetJsonAsync<SessionsResponse>("/api/game/sessions");
            // A null response still counts as success, with an empty list and no current id.
            return (true, response?.Sessions ?? new List<RemoteSession>(), response?.CurrentSessionId, null);
        }
        catch (SiteApiException ex)
        {
            return (false, null, null, ex.Message);
        }
    }

    public async Task<(bool Success, string? Error)> RevokeSessionAsync(string sessionId)
    {
        try
        {
            // Single and bulk revocation share one DELETE path. The body chooses between them:
            // sessionId here, all=true in RevokeOtherSessionsAsync.
            await _account.Api.DeleteJsonAsync(
                "/api/game/sessions",
                new { sessionId });
            return (true, null);
        }
        catch (SiteApiException ex)
        {
            return (false, ex.Message);
        }
    }

    public async Task<(bool Success, int Count, string? Error)> RevokeOtherSessionsAsync()
    {
        try
        {
            var response = await _account.Api.DeleteJsonAsync<RevokeResponse>(
                "/api/game/sessions",
                new { all = true });
            // The count is whatever the server reports as revoked, or 0 when the response is
            // empty.
            return (true, response?.Revoked ?? 0, null);
        }
        catch (SiteApiException ex)
        {
            return (false, 0, ex.Message);
        }
    }

    public sealed class RemoteSession
    {
        public string Id { get; set; } = "";
        public string CreatedAt { get; set; } = "";
        public string ExpiresAt { get; set; } = "";
        public bool IsCurrent { get; set; }
        public string? DeviceLabel { get; set; }
        public string? IpAddress { get; set; }
    }

    private sealed class SessionsResponse
    {
        public string? CurrentSessionId { get; set; }
        public List<RemoteSession>? Sessions { get; set; }
    }

    private sealed class RevokeResponse
    {
        public int Revoked { get; set; }
    }
}
