/*
 * Reads and uploads the account's aggregate game statistics through the account service's API,
 * turning every exception into ok=false with null stats.
 */
using System.Threading.Tasks;

namespace FendeZa.Platform.Account;

public sealed class GameStatsClient
{
    private readonly FoundationAccountService _account;

    public GameStatsClient(FoundationAccountService account) => _account = account;

    public async Task<(bool ok, RemoteGameStats? stats)> GetAsync()
    {
        try
        {
            var wrap = await _account.Api.GetJsonAsync<StatsWrap>("/api/game/stats");
            // The server nests the stats inside a wrapper object, so a null wrapper or missing
            // stats still counts as ok, with null stats.
            return (true, wrap?.Stats);
        }
        catch
        {
            return (false, null);
        }
    }

    public async Task<(bool ok, RemoteGameStats? stats)> PutAsync(GameStatsPayload payload)
    {
        try
        {
            // The totals the server returns after the write are what the sync service merges back
            // into local state.
            var wrap = await _account.Api.PutJsonAsync<StatsWrap>("/api/game/stats", payload);
            return (true, wrap?.Stats);
        }
        catch
        {
            return (false, null);
        }
    }

    /// <summary>
    /// The totals are nullable so a caller can leave fields unset, and StatsJson takes any object,
    /// such as the anonymous achievement list built by the sync service.
    /// </summary>
    public sealed class GameStatsPayload
    {
        public int? TotalPlayTimeSec { get; set; }
        public int? TotalContainedScps { get; set; }
        public int? TotalContractsCompleted { get; set; }
        public int? TotalEthicsReprimands { get; set; }
        public int? SessionPlayTimeSec { get; set; }
        public object? StatsJson { get; set; }
    }

    public sealed class RemoteGameStats
    {
        public int TotalPlayTimeSec { get; set; }
        public int TotalContainedScps { get; set; }
        public int TotalContractsCompleted { get; set; }
        public int TotalEthicsReprimands { get; set; }
    }

    private sealed class StatsWrap
    {
        public RemoteGameStats? Stats { get; set; }
    }
}
