namespace FendeZa.Core.Cassie.Protocol;

/// <summary>
/// One authored protocol action (CRD-03 default/advanced responses). Actions
/// stage through the same <see cref="FendeZa.Core.Simulation.GameState"/> primitives the
/// four CRD commands wrap — so audit, manual cooldowns, suppression, ops pause, and
/// player-control confirmation gating all apply (CRD-04 RESN-01).
/// </summary>
public enum CassieProtocolActionType
{
    /// <summary>Declare a site-wide lockdown (same gate as the CRD-01 command).</summary>
    Lockdown = 0,

    /// <summary>Release an in-progress lockdown (containment recovery actions).</summary>
    ReleaseLockdown,

    /// <summary>Zone isolation via the existing isolate command path.</summary>
    Isolate,

    /// <summary>Evacuation dispatch via the CRD-01 EVACUATE command (safety command).</summary>
    DispatchSecurity,

    /// <summary>Orient staff to a shelter grade via the existing <c>ProtectShelterGrade</c> primitive.</summary>
    Shelter,

    /// <summary>Budget posture change (naturally un-gated: load shed is never safety).</summary>
    LoadShed,

    /// <summary>
    /// CRD-04 RESN-01 full-manual fallback: no action staged; the supervisor voices the
    /// command and records the authored line. The safe path for a Suggest-only Ethics
    /// posture.
    /// </summary>
    SuggestOnly,
}

/// <summary>
/// Condition shapes a protocol rule can branch on (CRD-03 §3a
/// <c>trigger_condition</c>). Evaluated against the game world.
/// </summary>
public enum CassieProtocolConditionType
{
    /// <summary>Loose post-cascade SCP count ≥ the condition's threshold.</summary>
    LooseCountGte = 0,

    /// <summary>Site threat level ≥ the condition's threshold.</summary>
    ThreatLevelGte,

    /// <summary>Power deficit ≥ the condition's threshold.</summary>
    PowerDeficitGte,

    /// <summary>Unpowered or down containment rooms ≥ the condition's threshold.</summary>
    UnpoweredContainmentGte,

    /// <summary>A structure has an active object failure (SCP-914 jam, SCP-035 chameleon, …).</summary>
    ObjectFailureAny,

    /// <summary>A specific SCP is currently loose, by <see cref="FendeZa.Core.Containment.ScpDefinition.ScpId"/>.</summary>
    SpecificScpLoose,

    /// <summary>Security audit score below the condition's threshold (governance push).</summary>
    AuditBelow,
}
