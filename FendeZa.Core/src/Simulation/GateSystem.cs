/*
 * Derives gate bonuses from powered gate rooms and tracks which SCP definitions have already
 * reached GATE A on the surface. Update checks loose surface SCPs against each GATE A room. A hit
 * calls TriggerGateABreach, which adds the definition id to a static set so each definition
 * breaches at most once. It then applies casualty, rating, threat, escalation and disguise
 * effects. The set is shared by the whole process, so Reset or RestoreState has to run when a game
 * starts or loads.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>GATE 层级与地表突破。</summary>
public static class GateSystem
{
    /// <summary>
    /// Keyed by SCP definition id, not by entity, so two loose entities of one definition count as
    /// a single breach.
    /// </summary>
    private static readonly HashSet<string> GateABreachedScps = new();

    public static void Reset()
    {
        GateABreachedScps.Clear();
    }

    /// <summary>
    /// Replaces the whole set and drops null or empty ids.
    /// </summary>
    public static void RestoreState(IEnumerable<string> breachedScpIds)
    {
        GateABreachedScps.Clear();
        foreach (var id in breachedScpIds)
        {
            if (!string.IsNullOrEmpty(id))
                GateABreachedScps.Add(id);
        }
    }

    public static IReadOnlyCollection<string> GetGateABreachedScps() => GateABreachedScps;

    public static bool HasScpBreachedGateA(string scpDefinitionId)
        => GateABreachedScps.Contains(scpDefinitionId);

    public static void Update(GameWorld world, int deltaMinutes)
    {
        CheckLooseScpAtGates(world);
    }

    /// <summary>
    /// Only powered rooms count, so an unpowered gate gives no bonus.
    /// </summary>
    public static bool HasGate(GameWorld world, string gateId)
        => world.Site.AllRooms().Any(p => p.Item1.DefinitionId == gateId && p.Item1.Powered);

    public static bool HasGateB(GameWorld world) => HasGate(world, "room.gate.b");
    public static bool HasGateC(GameWorld world) => HasGate(world, "room.gate.c");

    /// <summary>
    /// Needs both an active facility protocol and a powered GATE D room.
    /// </summary>
    public static bool IsGateDSealed(GameWorld world)
        => world.FacilityProtocol.Active && world.Site.AllRooms().Any(p => p.Item1.DefinitionId == "room.gate.d" && p.Item1.Powered);

    public static float GetMtfCooldownMultiplier(GameWorld world)
        => HasGateB(world) ? 0.85f : 1f;

    public static bool AllowsMtfDuringLockdown(GameWorld world) => HasGateC(world);

    /// <summary>GATE-B 通电时，D 级人员额外 +1。</summary>
    public static int GetGateBDClassBonus(GameWorld world)
        => HasGateB(world) ? 1 : 0;

    public static decimal GetGateBDClassCostMultiplier(GameWorld world)
        => HasGateB(world) ? 0.9m : 1m;

    public static void TriggerGateABreach(GameWorld world, ScpMapEntity entity)
    {
        if (GateABreachedScps.Contains(entity.ScpDefinitionId))
            return;

        var scp = world.ScpRegistry.Get(entity.ScpDefinitionId);
        GateABreachedScps.Add(entity.ScpDefinitionId);

        CivilianCasualtySystem.OnGateABreach(world, scp);

        bool gateDSealed = IsGateDSealed(world);
        // A sealed GATE D halves the rating penalty, -15 instead of -30.
        AuditSystem.AdjustRating(world, gateDSealed ? -15 : -30, "SCP 突破至 GATE A");
        world.SiteThreatBonus += 2;

        BreachEscalationSystem.OnSurfaceBreach(world);
        SurfaceDisguiseSystem.OnSurfaceLooseScp(world);

        world.AddEvent(
            "地表突破",
            gateDSealed
                ? $"失控 {scp?.Name ?? entity.ScpDefinitionId} 突破外围防线并抵达 GATE A，GATE D 密封减轻了后果。"
                : $"失控 {scp?.Name ?? entity.ScpDefinitionId} 突破外围防线并抵达 GATE A！",
            GameEventSeverity.Critical);
    }

    private static void CheckLooseScpAtGates(GameWorld world)
    {
        // An active perimeter defense with HP above zero blocks every surface breach check.
        if (world.PerimeterDefense.Active && world.PerimeterDefense.Hp > 0)
            return;

        foreach (var entity in world.ScpEntities.Where(e => e.IsLoose && e.Floor == SiteFloor.Surface))
        {
            if (GateABreachedScps.Contains(entity.ScpDefinitionId))
                continue;

            foreach (var (structure, floor) in world.Site.AllRooms())
            {
                if (floor != SiteFloor.Surface) continue;
                if (structure.DefinitionId != "room.gate.a") continue;

                var map = world.Site.GetMap(SiteFloor.Surface);
                var center = MapEntityHelper.RoomCenter(map, structure);
                // An SCP within 30 units of the GATE A room centre counts as arrived.
                if (MapEntityHelper.HasArrived(entity.PosX, entity.PosY, center.X, center.Y, 30f))
                {
                    TriggerGateABreach(world, entity);
                    // Returns after the first breach, so at most one breach fires per update.
                    return;
                }
            }
        }
    }
}
