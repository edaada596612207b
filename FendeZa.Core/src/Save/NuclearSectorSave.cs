/*
 * Record of one sector key hit by a warhead: type text defaulting to Alpha, a detonation minute
 * and a build-block end minute.
 */
namespace FendeZa.Core.Save;

public sealed class NuclearSectorSave
{
    public string SectorKey { get; set; } = "";
    public string WarheadType { get; set; } = "Alpha";
    public long DetonatedAtMinute { get; set; }
    public long BuildBlockedUntilMinute { get; set; }
}
