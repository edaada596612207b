namespace FendeZa.Core.Cassie;

/// <summary>
/// FullAuto is 0, so an unset mode gives automatic zone announcements.
/// </summary>
public enum CassieZoneResponseMode
{
    /// <summary>CASSIE auto-enqueues zone announcements (existing telecom behavior).</summary>
    FullAuto = 0,

    /// <summary>HQ still stages zone actions as proposals over the announcement (AVPR-03 SNC-2/SNC-3).</summary>
    AdvisoryOnly = 1,

    /// <summary>Automatic zone announcements and protocols are suppressed; manual tools only.</summary>
    ManualOnly = 2,
}
