/*
 * Holds a loose surface SCP in a perimeter band around GATE A before it can breach the gate. When
 * an engagement is active, Update advances it. Otherwise it starts one for the first loose surface
 * entity inside the band that has not already breached GATE A. The engagement state lives in
 * world.PerimeterDefense, where HP starts at 100 and each tick drains it by the entity's threat
 * and escalation. The drain is softened when a contained scp-745 room has all its measures active,
 * and guards near the gate restore HP. At zero HP, GateSystem triggers the breach and the state
 * resets.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>地表外围带防线：逃逸者靠近 GATE A 时先接敌削弱，未灭殆才触发 BR-001。</summary>
public static class PerimeterDefenseSystem
{
    private const float PerimeterRange = 450f;
    private const float GuardRegenRange = 300f;
    private const int GuardRegenPerTick = 4;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (world.Outcome != GameOutcome.Playing)
            return;

        if (world.PerimeterDefense.Active)
        {
            TickEngagement(world, deltaMinutes);
            return;
        }

        // Only one engagement runs at a time; the first matching entity wins, and the rest are
        // checked again on later ticks.
        foreach (var entity in world.ScpEntities.Where(e => e.IsLoose && e.Floor == SiteFloor.Surface))
        {
            // An entity that has already breached GATE A is not engaged again.
            if (GateSystem.HasScpBreachedGateA(entity.ScpDefinitionId))
                continue;
            if (!IsInPerimeterBand(world, entity))
                continue;
            BeginEngagement(world, entity);
            return;
        }
    }

    public static bool IsInPerimeterBand(GameWorld world, ScpMapEntity entity)
    {
        if (entity.Floor != SiteFloor.Surface)
            return false;
        // Without a GATE A room on the surface, no entity is ever in the band.
        var gateA = FindGateA(world);
        if (gateA == null)
            return false;

        var gate = MapEntityHelper.RoomCenter(world.Site.GetMap(SiteFloor.Surface), gateA);
        // First test: distance from the gate room centre of at most 450.
        if (SectorHelper.Distance(entity.PosX, entity.PosY, gate.X, gate.Y) <= PerimeterRange)
            return true;

        // Grid fallback: the entity's cell must lie within Manhattan distance 2 of the gate's
        // origin cell (GridX, GridY) or inside the gate footprint. Example: with origin (10,5),
        // entity cell (11,6) gives 1+1 = 2 and is inside; (12,6) gives 3 and is outside unless the
        // footprint covers it.
        var (gx, gy) = SectorHelper.WorldToGrid(world, SiteFloor.Surface, entity.PosX, entity.PosY);
        for (var dr = -2; dr <= 2; dr++)
        for (var dc = -2; dc <= 2; dc++)
        {
            if (Math.Abs(dc) + Math.Abs(dr) > 2)
                continue;
            var tx = gateA.GridX + dc;
            var ty = gateA.GridY + dr;
            // An entity whose own cell lies inside the gate footprint also counts as in the band.
            if (gx >= gateA.GridX && gx < gateA.GridX + gateA.Width &&
                gy >= gateA.GridY && gy < gateA.GridY + gateA.Height)
                return true;
            if (gx == tx && gy == ty)
                return true;
        }

        return false;
    }

    private static void BeginEngagement(GameWorld world, ScpMapEntity entity)
    {
        // An unknown definition id starts no engagement, so Update tries again on the next tick.
        var def = world.ScpRegistry.Get(entity.ScpDefinitionId);
        if (def == null)
            return;

        var state = world.PerimeterDefense;
        state.Active = true;
        state.ScpDefinitionId = entity.ScpDefinitionId;
        // HP is an abstract 0 to 100 scale, and BreachAttempts increases by one each time an
        // engagement starts.
        state.Hp = 100f;
        state.EngagedSinceMinute = world.GameMinute;
        state.BreachAttempts++;
        state.LowHpAlertSent = false;
        state.EngagementAlertSent = false;

        // An escalation stage of 5 or higher starts the defence line at 85 HP.
        if (entity.EscalationStage >= 5)
            state.Hp = Math.Max(20f, state.Hp - 15f);

        CassieAlertHelper.Broadcast(world, "GATE-PER-01", CassiePriority.Critical,
            $"Surface perimeter engagement active. Hostile entity approaching GATE A.",
            "gate:per:01", 30, holdSeconds: 5f);

        world.AddEvent("外围防线", $"{def.Name} 冲击地表外围防线，抽象防线 HP 100。调度武装安保 intercept。",
            GameEventSeverity.Critical);
    }

    private static void TickEngagement(GameWorld world, int deltaMinutes)
    {
        var state = world.PerimeterDefense;
        var entity = world.ScpEntities.FirstOrDefault(e =>
            e.IsLoose && e.ScpDefinitionId == state.ScpDefinitionId && e.Floor == SiteFloor.Surface);
        // The engagement ends without a breach when the entity is no longer loose, leaves the
        // surface, or moves out of the band.
        if (entity == null || !IsInPerimeterBand(world, entity))
        {
            state.Reset();
            return;
        }

        var def = world.ScpRegistry.Get(entity.ScpDefinitionId);
        if (def == null)
        {
            state.Reset();
            return;
        }

        // Drain per call: threat 4 at stage 5 gives 8 + 15 = 23. Times 1.25 that is 28.75, and
        // times 0.7 with the floodlight it is 20.125.
        var drain = def.ThreatLevel * 2f + entity.EscalationStage * 3f;
        if (entity.EscalationStage >= 5)
            drain *= 1.25f;
        if (HasPerimeterFloodlight(world))
            drain *= 0.7f;

        // Regen is added before drain and capped at 100, so it adds nothing while HP is full: 100
        // HP with two guards and a drain of 23 still ends at 77.
        if (CountSurfaceGuardsNearGate(world) >= 2)
            state.Hp = Math.Min(100f, state.Hp + GuardRegenPerTick);

        state.Hp -= drain;
        // The casualty system receives the full drain, not the net change after regen.
        CivilianCasualtySystem.OnPerimeterDrain(world, def, drain);
        // The low-HP alert fires once per engagement, because BeginEngagement clears the flag.
        if (state.Hp <= 30f && !state.LowHpAlertSent)
        {
            state.LowHpAlertSent = true;
            CassieAlertHelper.Broadcast(world, "GATE-PER-02", CassiePriority.Emergency,
                "Perimeter defense integrity critical. GATE A breach imminent.",
                "gate:per:02", 15, holdSeconds: 5f);
        }

        if (state.Hp <= 0f)
        {
            // HP is pinned at 0, the breach is raised for this entity, and the state is reset so
            // Update resumes scanning.
            state.Hp = 0f;
            GateSystem.TriggerGateABreach(world, entity);
            state.Reset();
        }
    }

    private static bool HasPerimeterFloodlight(GameWorld world)
    {
        // True when any room holds scp-745, is not in breach, and has every containment measure
        // for it active.
        return world.GetAllRoomsWithFloor().Any(p =>
            p.Room.AssignedScpId == "scp-745" &&
            p.Room.ContainmentStatus != ContainmentStatus.Breach &&
            ContainmentMeasureHelper.AreAllMeasuresActive(world, p.Room, "scp-745"));
    }

    private static int CountSurfaceGuardsNearGate(GameWorld world)
    {
        var gateA = FindGateA(world);
        if (gateA == null)
            return 0;
        var map = world.Site.GetMap(SiteFloor.Surface);
        var center = MapEntityHelper.RoomCenter(map, gateA);
        // Counts living, non-evacuated security staff on the surface within 300 of the gate
        // centre; two or more enable regen.
        return world.Personnel.Count(p =>
            p.Type == PersonnelType.Security &&
            !p.Evacuated &&
            p.Health > 0 &&
            p.Floor == SiteFloor.Surface &&
            SectorHelper.Distance(p.PosX, p.PosY, center.X, center.Y) <= GuardRegenRange);
    }

    private static PlacedStructure? FindGateA(GameWorld world)
    {
        // Returns the first surface room with the gate A definition id; rooms on other floors are
        // ignored.
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (floor == SiteFloor.Surface && room.DefinitionId == "room.gate.a")
                return room;
        }

        return null;
    }

    public static float GetEstimatedMinutesRemaining(GameWorld world)
    {
        var state = world.PerimeterDefense;
        if (!state.Active || state.Hp <= 0f)
            return 0f;
        var entity = world.ScpEntities.FirstOrDefault(e => e.IsLoose && e.ScpDefinitionId == state.ScpDefinitionId);
        if (entity == null)
            return 0f;
        var def = world.ScpRegistry.Get(entity.ScpDefinitionId);
        if (def == null)
            return 0f;
        var drain = def.ThreatLevel * 2f + entity.EscalationStage * 3f;
        if (entity.EscalationStage >= 5)
            drain *= 1.25f;
        if (HasPerimeterFloodlight(world))
            drain *= 0.7f;
        // Guard regen is subtracted as a net rate. A net drain of 0.1 or less returns 999 as an
        // effectively unbounded time.
        if (CountSurfaceGuardsNearGate(world) >= 2)
            drain -= GuardRegenPerTick;
        if (drain <= 0.1f)
            return 999f;
        // Ticks to zero, times 3: 85 HP with a drain of 28.75 lasts about 2.96 ticks, giving about
        // 8.9.
        return state.Hp / drain * 3f;
    }
}
