/*
 * Compares two save summaries field by field for a save-conflict dialog. Each field is formatted
 * into a display string first, and a difference is recorded only when the strings differ.
 * `HasConflict` is true exactly when at least one field differed.
 */
namespace FendeZa.Core.Save;

public sealed class SaveConflictFieldDiff
{
    public required string Field { get; init; }
    public required string LocalValue { get; init; }
    public required string RemoteValue { get; init; }
}

public sealed class SaveConflictReport
{
    public SaveMetadataSummary Local { get; init; } = null!;
    public SaveMetadataSummary Remote { get; init; } = null!;
    /// <summary>
    /// Derived from the list, so it reflects every difference added by `Compare`.
    /// </summary>
    public bool HasConflict => Differences.Count > 0;
    public List<SaveConflictFieldDiff> Differences { get; } = new();
}

public static class SaveConflictDiffBuilder
{
    public static SaveConflictReport Build(SaveMetadataSummary local, SaveMetadataSummary remote)
    {
        var report = new SaveConflictReport { Local = local, Remote = remote };
        // Values are compared after formatting. Times in the same local minute, or balances that
        // round to the same `N0` string, therefore count as equal.
        Compare(report, "保存时间", FormatTime(local.SavedAtUtc), FormatTime(remote.SavedAtUtc));
        Compare(report, "游戏日", local.GameDay.ToString(), remote.GameDay.ToString());
        Compare(report, "资金", $"¥{local.Balance:N0}", $"¥{remote.Balance:N0}");
        Compare(report, "审计分", local.SiteAuditRating.ToString(), remote.SiteAuditRating.ToString());
        Compare(report, "威胁等级", local.SiteThreatLevel.ToString(), remote.SiteThreatLevel.ToString());
        Compare(report, "收容 SCP", local.ContainedScpCount.ToString(), remote.ContainedScpCount.ToString());
        Compare(report, "失控 SCP", local.LooseScpCount.ToString(), remote.LooseScpCount.ToString());
        Compare(report, "人员数", local.PersonnelCount.ToString(), remote.PersonnelCount.ToString());
        Compare(report, "结局", local.Outcome, remote.Outcome);
        Compare(report, "合同", local.ActiveMissionTitle ?? "—", remote.ActiveMissionTitle ?? "—");
        Compare(report, "Mod 列表",
            FormatMods(local.ModSummary),
            FormatMods(remote.ModSummary));
        return report;
    }

    /// <summary>
    /// A missing file (no local save yet, or no cached cloud copy) reads as an empty summary, so a
    /// remote-only conflict still opens its dialog.
    /// </summary>
    public static SaveConflictReport BuildFromPaths(string localPath, string remotePath)
    {
        // A default summary has `Outcome` "Playing", no mods and zero counts, so it renders as
        // "—", "无" or 0 against the other side.
        var local = File.Exists(localPath) ? SaveMetadataReader.ReadFromPath(localPath) : new SaveMetadataSummary();
        var remote = File.Exists(remotePath) ? SaveMetadataReader.ReadFromPath(remotePath) : new SaveMetadataSummary();
        return Build(local, remote);
    }

    private static void Compare(SaveConflictReport report, string field, string local, string remote)
    {
        // Ordinal comparison of the formatted strings; identical strings add nothing to the
        // report.
        if (string.Equals(local, remote, StringComparison.Ordinal))
            return;
        report.Differences.Add(new SaveConflictFieldDiff
        {
            Field = field,
            LocalValue = local,
            RemoteValue = remote
        });
    }

    /// <summary>
    /// An unset `DateTime` (no `savedAtUtc` in the save) renders as "—", so two saves both lacking
    /// it compare equal.
    /// </summary>
    private static string FormatTime(DateTime utc) => utc == default ? "—" : utc.ToLocalTime().ToString("yyyy-MM-dd HH:mm");

    /// <summary>
    /// Shows at most six entries: with 8 mods the first six are joined and "…" is appended; an
    /// empty list reads "无".
    /// </summary>
    private static string FormatMods(IReadOnlyList<string> mods) =>
        mods.Count == 0 ? "无" : string.Join(", ", mods.Take(6)) + (mods.Count > 6 ? "…" : "");
}
