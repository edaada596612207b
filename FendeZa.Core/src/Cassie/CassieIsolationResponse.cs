/*
 * Seals corridor door cells around incidents and lifts those seals again. It gathers isolation
 * origins from roaming SCP entities and breached rooms and keeps one origin per zone scope. It
 * then seals each origin room's door cells under a per-zone cap and a total cap, storing the
 * results in the director's ResponseState. Execute is the automatic path; the manual Can/Try pairs
 * and the epidemic helpers reuse the same SealForOrigins and ReleaseIsolation routines. Every
 * change to the seals is followed by a legacy-field sync and route invalidation, plus an
 * announcement when cells are added or cleared.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.RandomCrises;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Cassie;

public static class CassieIsolationResponse
{
    /// <summary>
    /// Zone caps chosen by node mode in GetMaxParallelZones; both are 2, so as the code stands the
    /// node mode does not change the cap.
    /// </summary>
    private const int MaxParallelZonesPrimary = 2;
    private const int MaxParallelZonesBackup = 2;

    /// <summary>
    /// Only validates and does not seal. It fails when CASSIE is offline, when there are neither
    /// roaming entities nor breached rooms, or when no origin resolves. The last case needs no
    /// breached rooms and no roaming entity with an origin, because every breached room always
    /// yields one.
    /// </summary>
    public static bool CanManualSeal(GameWorld world, out string? reason)
    {
        reason = null;
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out reason))
            return false;

        var looseScps = ScpBreachQuery.GetRoamingEntities(world).ToList();
        var breachRooms = world.GetAllRooms().Where(r => r.ContainmentStatus == ContainmentStatus.Breach).ToList();
        if (looseScps.Count == 0 && breachRooms.Count == 0)
        {
            reason = "无失控异常或收容突破。";
            return false;
        }

        var origins = CollectIsolationOrigins(world, looseScps, breachRooms);
        if (origins.Count == 0)
        {
            reason = "无法定位事故区。";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Recomputes the lists because CanManualSeal does not return them. Unlike Execute, this path
    /// skips the zone policy filter, so every resolved origin up to the zone cap is sealed.
    /// </summary>
    public static bool TryManualSeal(GameWorld world, out string? message)
    {
        message = null;
        if (!CanManualSeal(world, out message))
            return false;

        var looseScps = ScpBreachQuery.GetRoamingEntities(world).ToList();
        var breachRooms = world.GetAllRooms().Where(r => r.ContainmentStatus == ContainmentStatus.Breach).ToList();
        var origins = CollectIsolationOrigins(world, looseScps, breachRooms);
        SealForOrigins(world, world.Cassie, origins, announce: true);

        // The count covers all zones, including ones sealed before this call, so an earlier seal
        // makes this succeed even when nothing new was added.
        if (world.Cassie.ResponseState.TotalSealedCellCount() == 0)
        {
            message = "该事故区无可封锁走廊。";
            return false;
        }

        world.AddEvent("C.A.S.S.I.E", "主管手动下达事故区隔离。", GameEventSeverity.Warning, GameEventCategory.Unknown);
        message = $"已隔离 {world.Cassie.ResponseState.TotalSealedCellCount()} 处走廊。";
        return true;
    }

    /// <summary>
    /// Refusing while a quarantine or an entity breach emergency is active keeps a manual release
    /// from lifting seals those situations still need.
    /// </summary>
    public static bool CanManualRelease(GameWorld world, out string? reason)
    {
        reason = null;
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out reason))
            return false;

        if (world.Cassie.ResponseState.TotalSealedCellCount() == 0)
        {
            reason = "当前无活跃隔离区。";
            return false;
        }

        if (EpidemicQuarantineSystem.IsActive(world))
        {
            reason = "检疫封锁中，须先完成疫情处置。";
            return false;
        }

        if (ScpBreachQuery.HasEntityBreachEmergency(world))
        {
            reason = "仍有失控异常。";
            return false;
        }

        return true;
    }

    /// <summary>
    /// ReleaseIsolation clears every zone, not only manually sealed ones, and enqueues its own
    /// broadcast in addition to this event.
    /// </summary>
    public static bool TryManualRelease(GameWorld world, out string? message)
    {
        message = null;
        if (!CanManualRelease(world, out message))
            return false;

        ReleaseIsolation(world, world.Cassie);
        world.AddEvent("C.A.S.S.I.E", "主管手动解除事故区隔离。", GameEventSeverity.Info, GameEventCategory.Unknown);
        message = "事故区隔离已解除。";
        return true;
    }

    public static void Execute(GameWorld world, CassieDirector director)
    {
        // Taken before anything changes, so the else branch only clears and announces when seals
        // existed. With no roaming entity, all zones are cleared even if breached rooms or an
        // epidemic seal remain.
        var hadSealed = director.ResponseState.TotalSealedCellCount() > 0;
        var looseScps = ScpBreachQuery.GetRoamingEntities(world).ToList();
        var breachRooms = world.GetAllRooms().Where(r => r.ContainmentStatus == ContainmentStatus.Breach).ToList();

        if (looseScps.Count > 0)
        {
            var origins = CollectIsolationOrigins(world, looseScps, breachRooms);
            var autoOrigins = origins
                .Where(o => CassieZonePolicySystem.AllowsAutoExecution(world, o.Scope))
                .ToList();
            // The advisory filter runs on autoOrigins, so an AdvisoryOnly origin that passed
            // AllowsAutoExecution both gets an advisory queued and is sealed below.
            foreach (var o in autoOrigins.Where(o =>
                         CassieZonePolicySystem.GetMode(world, o.Scope) == CassieZoneResponseMode.AdvisoryOnly))
                CassieZonePolicySystem.EnqueueAdvisory(world, o.Scope, "事故区隔离",
                    $"检测到 {o.Scope.GetDisplayName()} 事故，建议启动走廊隔离。", "SUG-ZONE-02");

            // SealForOrigins returns early on an empty list, so zones would linger without the
            // stale pass. That pass rebuilds origins without the policy filter, keeping zones
            // whose scope still has any live origin.
            SealForOrigins(world, director, autoOrigins, announce: true);
            // Zones whose scope no longer matches any current isolation origin are dropped.
            ReleaseStaleZones(world, director, looseScps);
        }
        else if (hadSealed)
        {
            ReleaseIsolation(world, director);
        }
    }

    public static bool IsCorridorPassable(CassieDirector director, int floor, int x, int y) =>
        !director.ResponseState.IsCorridorSealed(floor, x, y);

    /// <summary>
    /// Checks against the state's IsolationFloor rather than a caller-supplied floor.
    /// </summary>
    public static bool IsCorridorPassable(CassieDirector director, int x, int y) =>
        IsCorridorPassable(director, director.ResponseState.IsolationFloor, x, y);

    /// <summary>
    /// Returns the state's own list, so callers see later changes.
    /// </summary>
    public static IReadOnlyList<CassieIsolationZoneEntry> GetActiveZones(CassieDirector director) =>
        director.ResponseState.IsolationZones;

    /// <summary>
    /// Clears state only, with no route invalidation and no announcement, unlike ReleaseIsolation.
    /// </summary>
    public static void ReleaseAllSealed(CassieDirector director) =>
        director.ResponseState.ClearIsolation();

    /// <summary>
    /// SealForOrigins drops zones whose scope is not this one, so an epidemic seal replaces other
    /// active zones. The result reflects total cells across all zones.
    /// </summary>
    public static bool TrySealEpidemicZone(GameWorld world, PlacedStructure originRoom, SiteFloor floor, CassieZoneScope scope)
    {
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out _))
            return false;

        var origin = new IsolationOrigin(originRoom, floor, scope);
        SealForOrigins(world, world.Cassie, [origin], announce: true);
        return world.Cassie.ResponseState.TotalSealedCellCount() > 0;
    }

    public static void ReleaseEpidemicSeal(GameWorld world)
    {
        if (world.Cassie.ResponseState.TotalSealedCellCount() == 0)
            return;

        // Clears every zone, not just the epidemic one.
        ReleaseIsolation(world, world.Cassie);
    }
    /// <summary>
    /// Roaming entities are processed before breached rooms, so their origins claim a scope first
    /// and lead the list that SealForOrigins trims to the zone cap. For example, two entities in
    /// one scope plus a breached room in another yield two origins.
    /// </summary>
    private static List<IsolationOrigin> CollectIsolationOrigins(
        GameWorld world,
        List<ScpMapEntity> looseScps,
        List<PlacedStructure> breachRooms)
    {
        var origins = new List<IsolationOrigin>();
        var seenZones = new HashSet<CassieZoneScope>();

        foreach (var loose in looseScps)
        {
            var origin = FindOriginForLoose(world, loose);
            if (origin != null && seenZones.Add(origin.Scope))
                origins.Add(origin);
        }

        foreach (var breach in breachRooms)
        {
            var floor = world.GetStructureFloor(breach.InstanceId);
            var scope = CassieZoneScope.FromRoom(world, breach, floor);
            if (!seenZones.Add(scope))
                continue;

            origins.Add(new IsolationOrigin(breach, floor, scope));
        }

        return origins;
    }

    /// <summary>
    /// Prefers the entity's containment room when it still exists, with the scope derived from that
    /// room. Otherwise it uses the nearest room on the entity's floor, with the scope taken from
    /// the entity itself. It returns null only when that floor has no rooms.
    /// </summary>
    private static IsolationOrigin? FindOriginForLoose(GameWorld world, ScpMapEntity loose)
    {
        if (loose.ContainmentRoomId is { } roomId)
        {
            var room = world.FindStructure(roomId);
            if (room != null)
            {
                return new IsolationOrigin(
                    room,
                    loose.Floor,
                    CassieZoneScope.FromRoom(world, room, loose.Floor));
            }
        }

        var nearest = FindNearestRoom(world, loose.Floor, loose.PosX, loose.PosY);
        if (nearest == null)
            return null;

        return new IsolationOrigin(
            nearest.Value.Room,
            loose.Floor,
            CassieZoneScope.FromEntity(world, loose));
    }

    /// <summary>
    /// Compares squared distances from the point to each room's centre in world units, and ties
    /// keep the earlier room. For example, with CellSize 4, a 3×2 room at grid (2,3) has its centre
    /// at (8+6, 12+4) = (14,16).
    /// </summary>
    private static (PlacedStructure Room, SiteFloor Floor)?
        FindNearestRoom(GameWorld world, SiteFloor floor, float wx, float wy)
    {
        var map = world.Site.GetMap(floor);
        PlacedStructure? best = null;
        var bestDist = float.MaxValue;

        foreach (var room in map.GetRooms())
        {
            var cx = room.GridX * map.CellSize + room.Width * map.CellSize / 2f;
            var cy = room.GridY * map.CellSize + room.Height * map.CellSize / 2f;
            var d = (cx - wx) * (cx - wx) + (cy - wy) * (cy - wy);
            if (d < bestDist)
            {
                bestDist = d;
                best = room;
            }
        }

        return best == null ? null : (best, floor);
    }

    private static void SealForOrigins(
        GameWorld world,
        CassieDirector director,
        List<IsolationOrigin> origins,
        bool announce)
    {
        if (origins.Count == 0)
            return;

        var state = director.ResponseState;
        var maxZones = GetMaxParallelZones(world);
        var totalCap = CassieNodeRedundancySystem.GetMaxSealedCorridorCells(world);
        // Splits the total cap among the zones actually sealed, with a floor of 2. For example, a
        // total of 12 with 3 origins and a cap of 2 zones gives 12/2 = 6 cells each. A total of 3
        // still gives 2 each, but TrySealSingleZone enforces the total as well.
        var perZoneCap = Math.Max(2, totalCap / Math.Max(1, Math.Min(origins.Count, maxZones)));

        var selected = origins.Take(maxZones).ToList();
        var keepScopes = selected.Select(o => o.Scope).ToHashSet();
        // Zones outside the selection are removed before sealing, so their cells no longer count
        // against the total cap.
        state.IsolationZones.RemoveAll(z => !keepScopes.Contains(z.Scope));

        var changed = false;
        foreach (var origin in selected)
        {
            if (TrySealSingleZone(world, director, origin.Room, origin.Floor, origin.Scope, perZoneCap, totalCap))
                changed = true;
        }

        // Runs even when nothing was sealed, because the RemoveAll above may already have dropped
        // zones.
        state.SyncLegacyIsolationFields();

        if (changed)
            EntityPositionSystem.InvalidateRoutesAfterTopologyChange(world);

        // Announces only when this call added cells; a replaced or trimmed set alone stays silent.
        if (!announce || !changed || state.TotalSealedCellCount() == 0)
            return;

        var count = state.TotalSealedCellCount();
        if (state.IsolationZones.Count >= 2)
        {
            var names = string.Join("、", state.IsolationZones.Select(z => z.Scope.GetShortLabel()));
            director.Enqueue(new CassieAnnouncement
            {
                Code = "ACT-ISO-03",
                Headline = "紧急通报。",
                Message = $"多区域并行隔离已启动：{names}，共封锁 {count} 处走廊。",
                Priority = CassiePriority.Critical,
                GameMinute = world.GameMinute,
                HoldSeconds = 8f,
                AutonomousAction = $"并行隔离 {state.IsolationZones.Count} 区"
            }, "act:iso:multi", 120);
            return;
        }

        director.Enqueue(new CassieAnnouncement
        {
            Code = "ACT-ISO-01",
            Headline = "紧急通报。",
            Message = $"事故区走廊已隔离封锁 {count} 处，非授权人员禁止通行。",
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute,
            HoldSeconds = 7f,
            AutonomousAction = $"隔离 {count} 处走廊"
        }, "act:iso:seal", 120);
    }

    /// <summary>
    /// A zone with the same scope and origin room that already has cells is left alone and returns
    /// false. Otherwise any existing entry is removed and rebuilt from the room's door cells, in
    /// GetDoorCells order, until either cap is hit. If nothing can be added, the old entry stays
    /// removed and false is returned.
    /// </summary>
    private static bool TrySealSingleZone(
        GameWorld world,
        CassieDirector director,
        PlacedStructure origin,
        SiteFloor floor,
        CassieZoneScope scope,
        int perZoneCap,
        int maxCellsTotal)
    {
        var state = director.ResponseState;
        var existing = state.IsolationZones.FirstOrDefault(z => z.Scope.Equals(scope));
        if (existing != null && existing.OriginRoomId == origin.InstanceId && existing.SealedCells.Count > 0)
            return false;

        if (existing != null)
            state.IsolationZones.Remove(existing);

        if (state.TotalSealedCellCount() >= maxCellsTotal)
            return false;

        var entry = new CassieIsolationZoneEntry
        {
            OriginRoomId = origin.InstanceId,
            Floor = floor,
            Scope = scope,
            ActivatedMinute = world.GameMinute
        };

        var map = world.Site.GetMap(floor);
        foreach (var cell in MapDoorHelper.GetDoorCells(map, origin))
        {
            if (entry.SealedCells.Count >= perZoneCap)
                break;
            // The new entry is not in the list yet, so its own cells are added to the total. For
            // example, with a cap of 10 and 8 cells held elsewhere, at most 2 cells are taken.
            if (state.TotalSealedCellCount() + entry.SealedCells.Count >= maxCellsTotal)
                break;

            entry.SealedCells.Add(cell);
        }

        // Empty entries are never stored, so the zone count only counts zones that have cells.
        if (entry.SealedCells.Count == 0)
            return false;

        state.IsolationZones.Add(entry);
        return true;
    }

    /// <summary>
    /// Only syncs and invalidates routes when a zone was actually removed, sparing the route
    /// rebuild on unchanged ticks.
    /// </summary>
    private static void ReleaseStaleZones(GameWorld world, CassieDirector director, List<ScpMapEntity> looseScps)
    {
        var breachRooms = world.GetAllRooms().Where(r => r.ContainmentStatus == ContainmentStatus.Breach).ToList();
        var activeScopes = CollectIsolationOrigins(world, looseScps, breachRooms)
            .Select(o => o.Scope)
            .ToHashSet();

        var state = director.ResponseState;
        var before = state.IsolationZones.Count;
        state.IsolationZones.RemoveAll(z => !activeScopes.Contains(z.Scope));
        if (state.IsolationZones.Count < before)
        {
            state.SyncLegacyIsolationFields();
            EntityPositionSystem.InvalidateRoutesAfterTopologyChange(world);
        }
    }

    private static void ReleaseIsolation(GameWorld world, CassieDirector director)
    {
        // Snapshot taken before ClearIsolation, which resets both the count and the zone list used
        // in the announcement.
        var wasSealed = director.ResponseState.TotalSealedCellCount();
        var wasParallel = director.ResponseState.IsolationZones.Count >= 2;
        director.ResponseState.ClearIsolation();
        EntityPositionSystem.InvalidateRoutesAfterTopologyChange(world);
        director.Enqueue(new CassieAnnouncement
        {
            Code = wasParallel ? "ACT-ISO-04" : "ACT-ISO-02",
            Headline = "通知。",
            Message = wasParallel
                ? "经由站内广播：多区域并行隔离已全部解除，走廊通行恢复正常。"
                : "经由站内广播：事故区隔离已解除，走廊通行恢复正常。",
            Priority = CassiePriority.Attention,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f,
            AutonomousAction = $"解除 {wasSealed} 处隔离"
        }, "act:iso:release", 30);
    }

    private static int GetMaxParallelZones(GameWorld world) =>
        CassieNodeRedundancySystem.GetNodeMode(world) switch
        {
            CassieNodeMode.Backup => MaxParallelZonesBackup,
            _ => MaxParallelZonesPrimary
        };

    private sealed record IsolationOrigin(PlacedStructure Room, SiteFloor Floor, CassieZoneScope Scope);
}

/// <summary>
/// One sealed zone. The cells are grid coordinates on Floor. EntryId is generated per instance, so
/// a rebuilt zone gets a new id.
/// </summary>
public sealed class CassieIsolationZoneEntry
{
    public Guid EntryId { get; set; } = Guid.NewGuid();
    public Guid OriginRoomId { get; set; }
    public SiteFloor Floor { get; set; } = SiteFloor.Middle;
    public CassieZoneScope Scope { get; set; }
    public HashSet<(int X, int Y)> SealedCells { get; } = new();
    public long ActivatedMinute { get; set; }

    /// <summary>
    /// Takes no floor; callers must check against Floor themselves.
    /// </summary>
    public bool IsCorridorSealed(int x, int y) => SealedCells.Contains((x, y));
}

/// <summary>
/// Descriptor for a manual command; the required members must be set in the object initializer and
/// are immutable afterwards.
/// </summary>
public sealed class CassieManualCommand
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string Code { get; init; }
    public required string Category { get; init; }
    public string? Hint { get; init; }
    public bool RequiresConfirm { get; init; }
}

/// <summary>
/// Availability of a command with a subtitle, plus a block reason that may be null.
/// </summary>
public readonly record struct CassieCommandStatus(bool Available, string Subtitle, string? BlockReason);
