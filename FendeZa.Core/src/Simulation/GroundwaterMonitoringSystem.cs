/*
 * Checks each containment room holding an SCP that requires groundwater monitoring for a finished
 * monitoring well. The well must be on the same floor within Manhattan distance 3. Once per game
 * day, UpdateDaily warns about the first uncovered room. If any uncovered room exists,
 * UpdateSeepageRisk rolls a 12% chance of foundation damage. TriggerFoundationDamage picks a
 * random structure within distance 4 of an uncovered room and resets it into a 720-minute rebuild,
 * with a rating penalty, an event and a mail. OnScpAssigned gives the same warning when an SCP is
 * placed.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>地下水位监控 — 106/682 未部署监测井时概率渗水与地基损伤。</summary>
public static class GroundwaterMonitoringSystem
{
    private const int WellCoverageRadius = 3;
    private const double SeepageDailyChance = 0.12;

    public static bool HasWellCoverage(GameWorld world, PlacedStructure containmentRoom, SiteFloor floor)
    {
        // Wells still under construction do not provide coverage.
        foreach (var (room, f) in world.GetAllRoomsWithFloor())
        {
            if (f != floor || room.IsUnderConstruction)
                continue;
            if (!TopologyHelper.IsMonitoringWell(world.RoomRegistry.GetRoom(room.DefinitionId)))
                continue;
            if (RoomManhattanDistance(containmentRoom, room) <= WellCoverageRadius)
                return true;
        }

        return false;
    }

    public static bool AnyUncoveredMonitoringRequired(GameWorld world)
    {
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId))
                continue;
            // Breached rooms are skipped here and in UpdateDaily. TriggerFoundationDamage collects
            // candidates without this check.
            if (room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp is not { RequiresGroundwaterMonitoring: true })
                continue;

            if (HasWellCoverage(world, room, floor))
                continue;

            return true;
        }

        return false;
    }

    public static void UpdateDaily(GameWorld world)
    {
        if (world.GameMinute % 1440 != 0)
            return;

        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId))
                continue;
            if (room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp is not { RequiresGroundwaterMonitoring: true })
                continue;

            if (HasWellCoverage(world, room, floor))
                continue;

            world.AddEvent(
                "地下水位",
                $"{scp.Name} 区域未部署监测井，渗水可能引发地基损伤。建议铺设 room.utility.monitoring.well。",
                GameEventSeverity.Warning);
            // Returns after the first warning, so at most one such event fires per day.
            return;
        }
    }

    public static void UpdateSeepageRisk(GameWorld world, Random rng)
    {
        if (world.GameMinute % 1440 != 0)
            return;

        if (!AnyUncoveredMonitoringRequired(world))
            return;

        // Proceeds when the roll is at most 0.12.
        if (rng.NextDouble() > SeepageDailyChance)
            return;

        TriggerFoundationDamage(world, rng);
    }

    public static void OnScpAssigned(GameWorld world, PlacedStructure room, ScpDefinition scp)
    {
        if (!scp.RequiresGroundwaterMonitoring)
            return;

        var floor = world.Site.GetStructureFloor(room);
        if (HasWellCoverage(world, room, floor))
            return;

        world.AddEvent(
            "地下水位",
            $"{scp.Name} 已入坑但邻近未部署监测井，渗水风险上升。",
            GameEventSeverity.Warning);
    }

    private static void TriggerFoundationDamage(GameWorld world, Random rng)
    {
        var candidates = new List<(PlacedStructure Room, SiteFloor Floor)>();
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId))
                continue;
            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp is not { RequiresGroundwaterMonitoring: true })
                continue;
            if (HasWellCoverage(world, room, floor))
                continue;

            // Candidates are any structures on that floor, rooms or corridors, including the
            // containment room itself at distance 0. A structure near several uncovered rooms is
            // added once per room, which raises its chance of being picked.
            foreach (var adjacent in world.Site.GetMap(floor).Structures)
            {
                // Structures under work of another kind are skipped. Structures already in a new
                // build, or not under construction, stay eligible.
                if (adjacent.IsUnderConstruction && adjacent.ConstructionKind != ConstructionKind.NewBuild)
                    continue;
                if (RoomManhattanDistance(room, adjacent) <= 4)
                    candidates.Add((adjacent, floor));
            }
        }

        if (candidates.Count == 0)
            return;

        var (target, damagedFloor) = candidates[rng.Next(candidates.Count)];
        // New-build kind with 720 minutes required and none done turns the structure into a
        // rebuild job.
        target.ConstructionKind = ConstructionKind.NewBuild;
        target.WorkRequiredMinutes = 720;
        target.WorkDoneMinutes = 0;

        // The name falls back from the room definition to the corridor definition, then to a
        // generic label.
        var name = world.RoomRegistry.GetRoom(target.DefinitionId)?.Name
                   ?? world.RoomRegistry.GetCorridor(target.DefinitionId)?.Name
                   ?? "设施";

        AuditSystem.AdjustRating(world, -3, "106/682 区域渗水");
        world.AddEvent(
            "地基渗水",
            $"{SiteFloorHelper.GetDisplayName(damagedFloor)} {name} 因地下水位异常发生地基损伤，须工程师抢修。",
            GameEventSeverity.Warning);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.groundwater.{world.GameMinute}",
            Sender = "站点安保部",
            Subject = "地下水位异常通报",
            Body =
                "SCP-106/682 区域未部署监测井，渗水已引发局部地基损伤。请立即派遣工程组抢修，" +
                "并在腐蚀抑制坑邻近部署地下水位监测井。",
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// Uses integer centre cells. For example, a 4x2 room at (10,5) centres at (12,6) and a 2x2
    /// room at (14,6) centres at (15,7), giving distance 3 + 1 = 4.
    /// </summary>
    private static int RoomManhattanDistance(PlacedStructure a, PlacedStructure b)
    {
        int ax = a.GridX + a.Width / 2;
        int ay = a.GridY + a.Height / 2;
        int bx = b.GridX + b.Width / 2;
        int by = b.GridY + b.Height / 2;
        return Math.Abs(ax - bx) + Math.Abs(ay - by);
    }
}
