using FendeZa.Core.DataModels;
using FendeZa.Core.Staff;

namespace FendeZa.Core.Simulation;

/// <summary>Automated phased restore after total Blackout — Relay → Admin → LCZ → HCZ.</summary>
public enum BlackStartPhase
{
    /// <summary>
    /// Idle is zero; the restore steps are declared in the order from the summary, ending at
    /// Complete.
    /// </summary>
    Idle,
    RelayRestore,
    AdminRestore,
    LczRestore,
    HczRestore,
    Complete
}
