/*
 * Tracks whether contained SCP-008 or SCP-610 cells keep a cold chain, and penalises research when
 * they do not. Update runs each tick: if neither SCP is contained it clears the disruption state;
 * otherwise a cell counts as supplied if it is powered and touches storage or a powered, finished
 * medical room. The first disrupted tick records the start minute, logs an event and queues a
 * CASSIE warning. Each further 1440 minutes of disruption spoils samples, cutting research
 * progress by 5%. IsResearchBlocked and GetResearchMultiplier read the shared disruption flag for
 * callers.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-008 / SCP-610 生物样本冷链：需邻接医务室或储物维持供电。</summary>
public static class ColdChainSystem
{
    private static readonly string[] ColdChainScpIds = { "scp-008", "scp-610" };
    /// <summary>
    /// Minutes of continuous disruption before each spoilage; SpoilSamples restarts the clock, so
    /// spoilage repeats every 1440 minutes while the disruption lasts.
    /// </summary>
    private const long SampleSpoilMinutes = 1440;
    private const int CooldownMinutes = 480;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // An SCP counts as contained when a secure, finished room has it assigned.
        var anyContained = ColdChainScpIds.Any(id => IsScpContained(world, id));
        if (!anyContained)
        {
            world.Logistics.ColdChainDisrupted = false;
            world.Logistics.ColdChainDisruptedSinceMinute = -1;
            return;
        }

        // A single unsupplied SCP disrupts the chain for both.
        var disrupted = ColdChainScpIds.Any(id => IsScpContained(world, id) && !HasColdChain(world, id));

        if (disrupted)
        {
            if (!world.Logistics.ColdChainDisrupted)
            {
                world.Logistics.ColdChainDisrupted = true;
                world.Logistics.ColdChainDisruptedSinceMinute = world.GameMinute;
                world.AddEvent(
                    "冷链中断",
                    "生物样本冷链中断，相关科研样本面临报废风险。",
                    GameEventSeverity.Warning,
                    GameEventCategory.Unknown);
                Announce(world);
            }
            else if (world.Logistics.ColdChainDisruptedSinceMinute >= 0
                     && world.GameMinute - world.Logistics.ColdChainDisruptedSinceMinute >= SampleSpoilMinutes)
            {
                SpoilSamples(world);
            }
        }
        else
        {
            world.Logistics.ColdChainDisrupted = false;
            world.Logistics.ColdChainDisruptedSinceMinute = -1;
        }
    }

    public static bool IsResearchBlocked(GameWorld world, string scpId)
    {
        if (!ColdChainScpIds.Contains(scpId)) return false;
        if (!IsScpContained(world, scpId)) return false;
        // The flag is shared, so a supplied SCP is also blocked while the other SCP's chain is
        // broken.
        return world.Logistics.ColdChainDisrupted;
    }

    public static float GetResearchMultiplier(GameWorld world, string scpId)
    {
        return IsResearchBlocked(world, scpId) ? 0f : 1f;
    }

    private static bool IsScpContained(GameWorld world, string scpId)
    {
        return world.GetAllRooms().Any(r =>
            r.AssignedScpId == scpId && r.ContainmentStatus == ContainmentStatus.Secure && !r.IsUnderConstruction);
    }

    private static bool HasColdChain(GameWorld world, string scpId)
    {
        // The first room found with this SCP assigned decides the result.
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (room.AssignedScpId != scpId) continue;
            // An unpowered cell fails whatever its neighbours are.
            if (!room.Powered) return false;
            var map = world.Site.GetMap(floor);
            if (map.HasAdjacentStorage(room.GridX, room.GridY, room.Width, room.Height, world.RoomRegistry))
                return true;
            return HasAdjacentPoweredMedical(world, floor, room);
        }

        return false;
    }

    private static bool HasAdjacentPoweredMedical(GameWorld world, SiteFloor floor, PlacedStructure room)
    {
        foreach (var (neighbor, nFloor) in world.GetAllRoomsWithFloor())
        {
            // Scans rooms on all floors, keeping only those on the same floor that are powered and
            // finished.
            if (nFloor != floor || !neighbor.Powered || neighbor.IsUnderConstruction) continue;
            var def = world.RoomRegistry.GetRoom(neighbor.DefinitionId);
            if (def is null || !def.Tags.HasFlag(RoomTags.Medical)) continue;
            if (RoomsAdjacent(room, neighbor)) return true;
        }

        return false;
    }

    private static bool RoomsAdjacent(PlacedStructure a, PlacedStructure b)
    {
        var aRight = a.GridX + a.Width;
        var aBottom = a.GridY + a.Height;
        var bRight = b.GridX + b.Width;
        var bBottom = b.GridY + b.Height;
        // Rectangles span [GridX, GridX+Width) on each axis, and rectangles that overlap also
        // count as adjacent.
        var overlapX = a.GridX < bRight && aRight > b.GridX;
        var overlapY = a.GridY < bBottom && aBottom > b.GridY;
        if (overlapX && overlapY) return true;
        var touchH = aRight == b.GridX || bRight == a.GridX;
        var touchV = aBottom == b.GridY || bBottom == a.GridY;
        // Edge contact needs overlap along the other axis, so rooms that meet only at a corner are
        // not adjacent; a room at x 0 with width 2 and one at x 2 on the same rows touch, because
        // aRight equals b.GridX and overlapY holds.
        if (touchH && overlapY || touchV && overlapX) return true;
        return false;
    }

    private static void SpoilSamples(GameWorld world)
    {
        world.Logistics.ColdChainSpoiledSamples++;
        world.Logistics.ColdChainDisruptedSinceMinute = world.GameMinute;
        foreach (var scpId in ColdChainScpIds)
        {
            if (!IsScpContained(world, scpId)) continue;
            var current = world.ScpResearchProgress.GetValueOrDefault(scpId);
            // Multiplies by 0.95 and truncates, so 37 becomes 35.
            world.ScpResearchProgress[scpId] = Math.Max(0, (int)(current * 0.95f));
        }

        world.AddEvent(
            "冷链中断",
            "生物样本因冷链中断报废，相关研究进度回退 5%。",
            GameEventSeverity.Warning,
            GameEventCategory.Unknown);
    }

    private static void Announce(GameWorld world)
    {
        // The 480-minute cooldown keyed log:cold suppresses repeat announcements when the chain
        // breaks again soon after recovering.
        if (world.Cassie.IsOnResponseCooldown("log:cold", world.GameMinute, CooldownMinutes)) return;
        world.Cassie.MarkResponseCooldown("log:cold", world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "LOG-COLD-01",
            Headline = "警告。",
            Message = "生物样本冷链中断。请恢复收容单元供电并确保邻接仓储或医务室。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f
        }, "log:cold", CooldownMinutes);
    }
}
