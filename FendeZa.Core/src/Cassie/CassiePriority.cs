namespace FendeZa.Core.Cassie;

/// <summary>
/// Values ascend with urgency from Routine 0 to Critical 4. Critical sits one above Emergency, so a
/// numeric comparison of priorities ranks it highest; keep any new level in urgency order.
/// </summary>
public enum CassiePriority
{
    /// <summary>Low bottom pin — routine radio queries. Never shown top (CRD-08).</summary>
    Routine = 0,
    /// <summary>Top string, calm; uses CASSIE manual timing (SCP Database paraphrase).</summary>
    Attention = 1,
    /// <summary>Top string, shaking red, fast timing — emergency extremes separated from manual queries.</summary>
    Warning = 2,
    /// <summary>Reserved for breach/anomaly emergencies; shortest gaps and highest read speed.</summary>
    Emergency = 3,
    /// <summary>
    /// CRD-01/CRD-08 critical ceiling (<c>Loudest</c>). Used by interrupt-level
    /// cards and the natural-language hierarchy speaks so they preempt even an Emergency
    /// bulletin's remaining display window. Same foreground presentation class as the other
    /// non-Routine priorities; only the hold budget is /0.8-tightened, mirroring
    /// <c>EstimateReadSeconds</c>'s treatment of the two extremes.
    /// </summary>
    Critical = 4,
}
