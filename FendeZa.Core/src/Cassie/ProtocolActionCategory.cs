namespace FendeZa.Core.Cassie;

/// <summary>
/// CRD-03 <c>CASSIE_DEFAULT_ACTION_RESPONSE</c> categories. Reuses the
/// existing action system rather than inventing a new one: <see cref="Lockdown"/>,
/// <see cref="Isolate"/>, <see cref="Dispatch"/>, and <see cref="LoadShed"/> map onto
/// the four stage primitives (<see cref="FendeZa.Core.Simulation.GameState.DeclareSiteLockdown"/>,
/// <see cref="FendeZa.Core.Simulation.GameState.IsolateLooseScp"/>,
/// <see cref="FendeZa.Core.Simulation.GameState.TryRunScpDirectorRead"/>, and the
/// priority-ordered operations floor).
/// </summary>
public enum ProtocolActionCategory
{
    /// <summary>Lockdown-type responses (lockdown / gate seal / announcement-gated).</summary>
    Lockdown = 0,

    /// <summary>Isolation-type responses (auto/ready isolation, frozen lanes).</summary>
    Isolate = 1,

    /// <summary>MTF dispatch, evacuation, shelter-in-place.</summary>
    Dispatch = 2,

    /// <summary>Budget / operations / power posture changes.</summary>
    LoadShed = 3,

    /// <summary>Anything else (readout tick, casualty triage, fallback).</summary>
    Other = 4,
}
