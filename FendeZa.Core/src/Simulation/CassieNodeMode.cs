
namespace FendeZa.Core.Simulation;

/// <summary>CASSIE node mode — Primary / Backup / Offline.</summary>
public enum CassieNodeMode
{
    /// <summary>
    /// Primary is zero and so is the default node mode.
    /// </summary>
    Primary = 0,
    Backup,
    Offline
}
