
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
