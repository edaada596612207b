namespace FendeZa.Core.BrokenGod;

/// <summary>
/// Embrace is 0 and there is no None member, so an unset value of this type reads as Embrace.
/// </summary>
public enum CogIdeologyChoice
{
    /// <summary>Research bias = positive modifier; CoG becomes a patron for the save.</summary>
    Embrace = 0,

    /// <summary>Marked; next Stage 2 pings always use escalating Containment Breach templates.</summary>
    Reject = 1,

    /// <summary>O-level channel; security baseline approves the report and nothing else. The clean run.</summary>
    ReportO5 = 2,
}
