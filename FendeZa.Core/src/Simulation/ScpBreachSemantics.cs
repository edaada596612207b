/*
 * Decides how a breached definition escapes or fails. ResolveBreachMode checks fixed ids first,
 * then memetic entities that move or need a memetic room, then maps the entity kind. The boolean
 * helpers read the same kind and flags, and SpawnsLooseEntity depends on the resolved mode.
 */
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

public static class ScpBreachSemantics
{
    /// <summary>
    /// True only for an Entity with no specialized containment rules and none of the four listed
    /// hazard or isolation flags.
    /// </summary>
    public static bool UsesBaselineEscape(ScpDefinition scp)
        => scp.EntityKind == ScpEntityKind.Entity
           && !HasSpecializedBehavior(scp)
           && !scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.MemeticHazard)
           && !scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.InfectionRisk)
           && !scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.CrystallizationRisk)
           && !scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.NetworkIsolated);

    /// <summary>
    /// A mobile memetic entity resolves to MemeticEscalation, so it does not count here even though
    /// its kind is Entity.
    /// </summary>
    public static bool SpawnsLooseEntity(ScpDefinition scp)
        => scp.EntityKind == ScpEntityKind.Entity && ResolveBreachMode(scp) == BreachMode.EntityRoaming;

    public static bool IsInPlaceFailure(ScpDefinition scp)
        => scp.EntityKind is ScpEntityKind.Object or ScpEntityKind.Apparatus or ScpEntityKind.Structure;

    /// <summary>
    /// Order matters: the id checks win over flags and kind. A memetic entity that is Stationary
    /// and needs no memetic room skips both memetic branches and ends as EntityRoaming.
    /// </summary>
    public static BreachMode ResolveBreachMode(ScpDefinition scp)
    {
        if (scp is null)
            return BreachMode.EntityRoaming;
        if (scp.Id == "scp-079")
            return BreachMode.NetworkInfiltration;
        if (scp.Id == "scp-035")
            return BreachMode.HostPossession;
        if (scp.EntityKind == ScpEntityKind.Entity
            && scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.MemeticHazard)
            && scp.MovementKind != ScpMovementKind.Stationary)
            return BreachMode.MemeticEscalation;
        if (scp.EntityKind == ScpEntityKind.Entity
            && scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.MemeticHazard)
            && scp.RequiresMemeticRoom)
            return BreachMode.MemeticEscalation;
        return scp.EntityKind switch
        {
            ScpEntityKind.Object => BreachMode.InPlaceFailure,
            ScpEntityKind.Apparatus => BreachMode.NetworkInfiltration,
            ScpEntityKind.Structure => BreachMode.InPlaceFailure,
            _ => BreachMode.EntityRoaming,
        };
    }

    public static bool HasSpecializedBehavior(ScpDefinition scp)
        => ScpBreachRiskSummary.HasSpecializedContainmentRules(scp.BehaviorFlags);
}
