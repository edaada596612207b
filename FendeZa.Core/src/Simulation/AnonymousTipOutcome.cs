namespace FendeZa.Core.Simulation;

/// <summary>ey-v1 §7.3 — outcome of posted investigation lead.</summary>
public enum AnonymousTipOutcome
{
    /// <summary>
    /// FalseReport is zero and so is the default outcome.
    /// </summary>
    FalseReport,
    RealViolation,
    CiLead
}
