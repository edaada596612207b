/*
 * Wraps the account service's API for reading and writing one account's game settings at a single
 * endpoint. Each outcome comes back as a tuple of success flag, record and conflict flag rather
 * than as an exception. When a write is rejected with 409 Conflict, conflict is true and record,
 * if it can be parsed, holds the server's copy.
 */
using System;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;

namespace FendeZa.Platform.Account;

public sealed class GameSettingsClient
{
    private readonly FoundationAccountService _account;

    public GameSettingsClient(FoundationAccountService account) => _account = account;

    public async Task<(bool ok, RemoteSettingsRecord? record, bool conflict)> GetAsync()
    {
        try
        {
            // Any failure, including 401 Unauthorized, yields (false, null, false), so GetAsync
            // never reports a conflict.
            var record = await _account.Api.GetJsonAsync<RemoteSettingsRecord>("/api/game/settings");
            return (true, record, false);
        }
        catch (SiteApiException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            return (false, null, false);
        }
        catch
        {
            return (false, null, false);
        }
    }

    public async Task<(bool ok, RemoteSettingsRecord? record, bool conflict)> PutAsync(string settingsJson, DateTime updatedAtUtc)
    {
        try
        {
            var record = await _account.Api.PutJsonAsync<RemoteSettingsRecord>("/api/game/settings", new
            {
                settingsJson,
                updatedAtUtc = updatedAtUtc.ToUniversalTime().ToString("o"),
            });
            return (true, record, false);
        }
        catch (SiteApiException ex) when (ex.StatusCode == HttpStatusCode.Conflict)
        {
            try
            {
                // A null body is parsed as "{}" and gives an empty record, while a body that
                // cannot be parsed still reports a conflict, with a null record.
                var record = JsonSerializer.Deserialize<RemoteSettingsRecord>(ex.ResponseBody ?? "{}", new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                });
                return (false, record, true);
            }
            catch
            {
                return (false, null, true);
            }
        }
        catch
        {
            return (false, null, false);
        }
    }

    public sealed class RemoteSettingsRecord
    {
        public string? SettingsJson { get; set; }
        public string? UpdatedAtUtc { get; set; }
        public bool Conflict { get; set; }
    }
}
