/*
 * Tracks where Scp423 is hosted, a shelf book count, curfew violations, and escort, transit and
 * mandate flags; Reset returns CurrentHost to Journal423 and clears the rest.
 */
namespace FendeZa.Core.Simulation;

public sealed class Scp423State
{
    public Scp423HostLocation CurrentHost { get; set; } = Scp423HostLocation.Journal423;
    public int ShelfBookCount { get; set; }
    /// <summary>
    /// -1 is both the initial value and the value Reset restores.
    /// </summary>
    public long DocumentPollutionUntilMinute { get; set; } = -1;
    public int NightCurfewViolations { get; set; }
    public bool EscortApproved { get; set; }
    public bool BookInTransit { get; set; }
    public bool ElectronicNotesMandate { get; set; }
    public bool IncineratorAutomated { get; set; }

    public void Reset()
    {
        CurrentHost = Scp423HostLocation.Journal423;
        ShelfBookCount = 0;
        NightCurfewViolations = 0;
        EscortApproved = false;
        BookInTransit = false;
        DocumentPollutionUntilMinute = -1;
        ElectronicNotesMandate = false;
        IncineratorAutomated = false;
    }
}
