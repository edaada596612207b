/*
 * Decides which co-op roles may perform each action kind, and builds the localized denial text.
 * Holds reconnect records so a dropped user can rejoin within ten minutes with their slot and
 * role. Also defines the end-of-game summary record and the display names for roles.
 */
namespace FendeZa.Platform.Multiplayer.Coop;

/// <summary>
/// Every action but Pause is open to FendeZa, and kinds not listed default to FendeZa
/// only.
/// </summary>
public static class CoopPermissions
{
    /// <summary>
    /// Example: LogisticsLead is allowed Build, Finance, Personnel, Logistics and Pause, and
    /// refused Containment, Research, Cassie, Ethics, Warhead and O5Contract.
    /// </summary>
    public static bool CanPerform(CoopRole role, CoopActionKind action) => action switch
    {
        CoopActionKind.Build => role is CoopRole.FendeZa or CoopRole.ContainmentLead or CoopRole.LogisticsLead,
        CoopActionKind.Containment => role is CoopRole.FendeZa or CoopRole.ContainmentLead,
        CoopActionKind.Finance => role is CoopRole.FendeZa or CoopRole.LogisticsLead,
        CoopActionKind.Ethics => role == CoopRole.FendeZa,
        CoopActionKind.Warhead => role == CoopRole.FendeZa,
        CoopActionKind.O5Contract => role == CoopRole.FendeZa,
        CoopActionKind.Research => role is CoopRole.FendeZa or CoopRole.ResearchLead,
        CoopActionKind.Personnel => role is CoopRole.FendeZa or CoopRole.LogisticsLead,
        CoopActionKind.Logistics => role is CoopRole.FendeZa or CoopRole.LogisticsLead,
        CoopActionKind.Cassie => role is CoopRole.FendeZa or CoopRole.PowerLead,
        CoopActionKind.Pause => true,
        _ => role == CoopRole.FendeZa
    };

    /// <summary>
    /// The text names only the role's display name; the action argument does not appear in the
    /// message.
    /// </summary>
    public static string GetDeniedMessage(CoopRole role, CoopActionKind action) =>
        $"当前角色「{CoopRoleNames.GetDisplayName(role)}」无权执行此操作。";
}

public sealed class CoopReconnectEntry
{
    public required string PlayerId { get; init; }

    public required string UserId { get; init; }

    public required string DisplayName { get; set; }

    public int Slot { get; init; }

    public CoopRole Role { get; set; }

    public DateTime DisconnectedUtc { get; set; }
}

/// <summary>
/// Holds one reconnect record per user ID. The period is checked against wall-clock UTC time.
/// </summary>
public sealed class CoopReconnectStore
{
    public static readonly TimeSpan GracePeriod = TimeSpan.FromMinutes(10);

    private readonly Dictionary<string, CoopReconnectEntry> _entries = new(StringComparer.Ordinal);

    /// <summary>
    /// Keyed by UserId, not PlayerId; storing again for the same user replaces the earlier record.
    /// </summary>
    public void Store(CoopReconnectEntry entry) => _entries[entry.UserId] = entry;

    /// <summary>
    /// Returns the stored record but does not remove it on success, so it stays until Remove or
    /// PruneExpired. An expired record found here is deleted and reported as missing.
    /// </summary>
    public bool TryRestore(string userId, out CoopReconnectEntry? entry)
    {
        entry = null;
        if (!_entries.TryGetValue(userId, out var e))
            return false;
        // An entry exactly ten minutes old still restores, because only an elapsed time strictly
        // greater than the period fails.
        if (DateTime.UtcNow - e.DisconnectedUtc > GracePeriod)
        {
            _entries.Remove(userId);
            return false;
        }

        entry = e;
        return true;
    }

    public void Remove(string userId) => _entries.Remove(userId);

    public void PruneExpired()
    {
        var cutoff = DateTime.UtcNow - GracePeriod;
        // Keys are copied with ToList before removal so the dictionary is not changed while it is
        // being enumerated.
        foreach (var key in _entries.Where(kv => kv.Value.DisconnectedUtc < cutoff).Select(kv => kv.Key).ToList())
            _entries.Remove(key);
    }
}

public sealed class CoopSettlementSummary
{
    public int GameDay { get; set; }

    public int BreachCount { get; set; }

    public decimal FinalBalance { get; set; }

    public int FinalAuditRating { get; set; }

    public int PlayerCount { get; set; }

    /// <summary>
    /// Defaults to the moment the summary object is created.
    /// </summary>
    public DateTime EndedUtc { get; set; } = DateTime.UtcNow;
}

public static class CoopRoleNames
{
    /// <summary>
    /// A role without a display name falls back to its enum name.
    /// </summary>
    public static string GetDisplayName(CoopRole role) => role switch
    {
        CoopRole.FendeZa => "站点主管",
        CoopRole.PowerLead => "电力负责人",
        CoopRole.ContainmentLead => "收容负责人",
        CoopRole.LogisticsLead => "后勤负责人",
        CoopRole.ResearchLead => "科研负责人",
        _ => role.ToString()
    };

    /// <summary>
    /// FendeZa is left out and so cannot be handed out with the other roles.
    /// </summary>
    public static IReadOnlyList<CoopRole> AssignableRoles { get; } =
    [
        CoopRole.PowerLead,
        CoopRole.ContainmentLead,
        CoopRole.LogisticsLead,
        CoopRole.ResearchLead
    ];
}
