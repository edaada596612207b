/*
 * Lets security deploy short-lived isolation zones around a room that slow any SCP standing inside
 * their grid cells. TryDeployAroundRoom checks the zone limit and nearby guards, builds up to 12
 * cells around the room, and registers a zone state that starts in a deploying phase. Update is
 * expected to run each tick: after 30 minutes it marks the zone complete and resets its end to 120
 * minutes later, alerts once near expiry, and removes expired zones. IsCellIsolated and
 * GetScpSpeedMultiplier read only complete, unexpired zones.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 2026-05-15 临时封锁圈：安保部署减速 SCP。
/// </summary>
public static class TemporaryIsolationZoneSystem
{
    private const int MaxZones = 2;
    private const int MaxCells = 12;
    private const int DeployMinutes = 30;
    private const int ActiveMinutes = 120;
    /// <summary>
    /// Both guard checks use twice this value, so guards count within 400 units of the room centre.
    /// </summary>
    private const float GuardProximity = 200f;
    private const int RequiredGuards = 2;

    public const float ScpSpeedMultiplier = 0.60f;

    public static bool IsCellIsolated(GameWorld world, SiteFloor floor, int x, int y)
    {
        // Zones still deploying are skipped, so the slowdown starts only after deployment
        // finishes.
        foreach (var zone in world.ActiveIsolationZones.Where(z => z.DeployComplete))
        {
            if (zone.Floor != floor || zone.ActiveUntilMinute <= world.GameMinute)
                continue;
            if (zone.Cells.Any(c => c.X == x && c.Y == y))
                return true;
        }
        return false;
    }

    public static float GetScpSpeedMultiplier(GameWorld world, Containment.ScpMapEntity entity)
    {
        // The entity's world position is converted to a grid cell before the isolation lookup.
        var (cx, cy) = SectorHelper.WorldToGrid(world, entity.Floor, entity.PosX, entity.PosY);
        return IsCellIsolated(world, entity.Floor, cx, cy) ? ScpSpeedMultiplier : 1f;
    }

    /// <summary>
    /// 部署封锁圈：圈内格子直接对 SCP 减速。
    /// </summary>
    public static (bool Ok, string? Message) TryDeployAroundRoom(GameWorld world, PlacedStructure room)
    {
        // Counts zones that are complete or have a recorded start minute, so pending deployments
        // also use up the limit of 2.
        var activeCount = world.ActiveIsolationZones.Count(z => z.DeployComplete || z.DeployStartedMinute > 0);
        if (activeCount >= MaxZones)
            return (false, $"已达临时封锁圈上限（{MaxZones} 个）。");

        var guards = CountAvailableGuards(world, room);
        if (guards < RequiredGuards)
            return (false, $"至少需要 {RequiredGuards} 名安保人员部署封锁圈。");

        var floor = world.GetStructureFloor(room.InstanceId);
        var cells = BuildZoneCells(room);
        if (cells.Count == 0)
            return (false, "无法在该房间周围建立封锁圈。");

        var state = new IsolationZoneState
        {
            ZoneId = Guid.NewGuid(),
            Floor = floor,
            DeployStartedMinute = world.GameMinute,
            ActiveUntilMinute = world.GameMinute + DeployMinutes + ActiveMinutes,
        };
        state.Cells.AddRange(cells);
        world.ActiveIsolationZones.Add(state);

        AssignGuardDeployment(world, state, room);

        CassieAlertHelper.Broadcast(world, "ISO-01", CassiePriority.Warning,
            "Temporary isolation zone deployment initiated.",
            "iso:01", cooldownMinutes: DeployMinutes);

        world.AddEvent("临时封锁圈", $"已在收容单元周围部署临时封锁圈（{cells.Count} 格），预计 {DeployMinutes} 分钟完成。", Events.GameEventSeverity.Warning);
        return (true, null);
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // The loop runs backwards so RemoveAt does not skip the next zone.
        for (var i = world.ActiveIsolationZones.Count - 1; i >= 0; i--)
        {
            var zone = world.ActiveIsolationZones[i];

            // For example, a zone started at 100 completes at 130 and then stays active until 250.
            if (!zone.DeployComplete && world.GameMinute - zone.DeployStartedMinute >= DeployMinutes)
            {
                zone.DeployComplete = true;
                zone.ActiveUntilMinute = world.GameMinute + ActiveMinutes;
                world.AddEvent("临时封锁圈", "封锁圈部署完成，区域隔离生效。", Events.GameEventSeverity.Info);
            }

            // ExpiryAlertSent keeps this broadcast to once per zone, sent when 15 or fewer minutes
            // remain.
            if (zone.DeployComplete && !zone.ExpiryAlertSent
                && zone.ActiveUntilMinute - world.GameMinute <= 15)
            {
                zone.ExpiryAlertSent = true;
                CassieAlertHelper.Broadcast(world, "ISO-02", CassiePriority.Warning,
                    "Temporary isolation zone expiring soon.", "iso:02", cooldownMinutes: 20);
            }

            if (zone.ActiveUntilMinute <= world.GameMinute)
            {
                world.ActiveIsolationZones.RemoveAt(i);
                world.AddEvent("临时封锁圈", "临时封锁圈已失效。", Events.GameEventSeverity.Info);
            }
        }
    }

    private static List<(int X, int Y)> BuildZoneCells(PlacedStructure room)
    {
        var cells = new List<(int, int)>();
        // Loops from -1 to Width and Height inclusive, covering the footprint plus a one-cell
        // border row by row; a 2x2 room would give 16 cells but stops at 12.
        for (var dy = -1; dy <= room.Height; dy++)
        {
            for (var dx = -1; dx <= room.Width; dx++)
            {
                var x = room.GridX + dx;
                var y = room.GridY + dy;
                // Cells with a negative coordinate are dropped; no upper bound is checked here.
                if (x < 0 || y < 0)
                    continue;
                cells.Add((x, y));
                if (cells.Count >= MaxCells)
                    return cells;
            }
        }
        return cells;
    }

    private static int CountAvailableGuards(GameWorld world, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var center = MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        // Only living, non-evacuated security staff on the room's floor within range are counted.
        return world.Personnel.Count(p =>
            p.Type == PersonnelType.Security
            && p.Floor == floor
            && !p.Evacuated
            && p.Health > 0f
            && Distance(p.PosX, p.PosY, center.X, center.Y) <= GuardProximity * 2f);
    }

    private static void AssignGuardDeployment(GameWorld world, IsolationZoneState zone, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var center = MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        var assigned = 0;

        // Takes the first two eligible guards in personnel list order, sets them to Working and
        // clears any Cassie directive.
        foreach (var p in world.Personnel.Where(p => p.Type == PersonnelType.Security && p.Floor == floor && !p.Evacuated))
        {
            if (assigned >= RequiredGuards)
                break;
            if (Distance(p.PosX, p.PosY, center.X, center.Y) > GuardProximity * 2f)
                continue;
            p.State = PersonnelState.Working;
            p.CassieDirective = Cassie.CassieDirective.None;
            assigned++;
        }
    }

    /// <summary>
    /// Straight-line Euclidean distance in world units.
    /// </summary>
    private static float Distance(float ax, float ay, float bx, float by)
        => MathF.Sqrt((ax - bx) * (ax - bx) + (ay - by) * (ay - by));
}
