namespace FendeZa.Core.Events;

/// <summary>
/// Values ascend, so severities compare numerically with Info lowest.
/// </summary>
public enum GameEventSeverity
{
    /// <summary>Logistics and routine announcements.</summary>
    Info = 0,

    Warning = 1,
    Critical = 2,
}
