/*
 * Tracks supplement and extraction flags, a daily extracted count and an audit exemption month for
 * Scp109; Reset clears them all.
 */
namespace FendeZa.Core.Simulation;

public sealed class Scp109State
{
    public bool SupplementEnabled { get; set; }
    public int DailyExtracted { get; set; }
    public int LastExtractDay { get; set; } = -1;
    public bool ControlledExtractionUnlocked { get; set; }
    public bool SupplementPaused { get; set; }
    public bool OverExtractAuditPending { get; set; }
    public int AuditExemptionMonth { get; set; } = -1;

    /// <summary>
    /// Computed on each read: 80 once ControlledExtractionUnlocked is set and 40 otherwise, so
    /// Reset brings it back to 40.
    /// </summary>
    public int DailyQuota => ControlledExtractionUnlocked ? 80 : 40;

    public void Reset()
    {
        SupplementEnabled = false;
        DailyExtracted = 0;
        LastExtractDay = -1;
        ControlledExtractionUnlocked = false;
        SupplementPaused = false;
        OverExtractAuditPending = false;
        AuditExemptionMonth = -1;
    }
}
