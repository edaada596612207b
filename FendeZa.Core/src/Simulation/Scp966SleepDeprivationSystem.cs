/*
 * Applies SCP-966 sleep-deprivation effects and controls how its entity appears on the threat
 * radar. Each Update call drains fatigue for staff in the same sector as a secure, fully built
 * containment room, and drains fatigue and mental state within 400 units of a loose instance. Both
 * paths stamp cells into world.SleepDeprivationCells, and PruneOverlay removes cells not refreshed
 * for more than three days. On a day boundary TickDaily applies daily mental-state loss, the
 * overdue sleep-check audit and alert, and an infrared-failure alert. Sealed containment, meaning
 * all measures active and the room powered, halves every deprivation multiplier and keeps the
 * entity radar-visible.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class Scp966SleepDeprivationSystem
{
    private const string Scp966Id = "scp-966";
    private const float LooseRadius = 400f;
    private const int SleepCheckIntervalDays = 7;

    /// <summary>
    /// The contained and loose effects are independent, so a secure room and a loose instance can
    /// both apply in the same call.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        var containedRoom = Get966Room(world);
        var loose966 = world.ScpEntities.FirstOrDefault(e =>
            e.IsLoose && e.ScpDefinitionId == Scp966Id);

        if (containedRoom is not null &&
            containedRoom.ContainmentStatus == ContainmentStatus.Secure)
        {
            ApplyContainedDeprivation(world, containedRoom, deltaMinutes);
        }

        if (loose966 is not null)
        {
            ApplyLooseDeprivation(world, loose966, deltaMinutes);
        }

        if (world.GameMinute % 1440 == 0)
        {
            TickDaily(world, containedRoom);
        }

        PruneOverlay(world);
    }

    /// <summary>
    /// Non-966 entities always show on radar. For SCP-966, the reveal flag set by OnCasualtyNear966
    /// overrides everything else. Otherwise the entity is visible only while its containment room
    /// has all measures active and power, and it is hidden when no room can be found.
    /// </summary>
    public static bool IsRadarVisible(GameWorld world, ScpMapEntity entity)
    {
        if (entity.ScpDefinitionId != Scp966Id)
        {
            return true;
        }

        if (world.Scp966Sleep.RadarRevealActive)
        {
            return true;
        }

        var containmentRoom = Resolve966Room(world, entity);
        if (containmentRoom is null)
        {
            return false;
        }

        return ContainmentMeasureHelper.AreAllMeasuresActive(world, containmentRoom, Scp966Id)
               && containmentRoom.Powered;
    }

    /// <summary>
    /// Prefers the entity's own ContainmentRoomId when that id resolves to a structure. Otherwise
    /// it falls back to the first room assigned to SCP-966, and this lookup does not exclude rooms
    /// under construction.
    /// </summary>
    private static PlacedStructure? Resolve966Room(GameWorld world, ScpMapEntity? entity = null)
    {
        if (entity?.ContainmentRoomId is { } roomId)
        {
            var room = world.FindStructure(roomId);
            if (room is not null)
            {
                return room;
            }
        }

        return world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp966Id);
    }

    /// <summary>
    /// Visible 966 entities are drawn at 0.6 intensity and hidden ones at 0.
    /// </summary>
    public static float GetRadarIntensityMultiplier(GameWorld world, ScpMapEntity entity)
    {
        if (entity.ScpDefinitionId != Scp966Id)
        {
            return 1f;
        }

        return IsRadarVisible(world, entity) ? 0.6f : 0f;
    }

    /// <summary>
    /// The overlay count is the size of the whole SleepDeprivationCells dictionary, not just the
    /// cells belonging to this room.
    /// </summary>
    public static string GetStatusLabel(GameWorld world, PlacedStructure room)
    {
        if (room.AssignedScpId != Scp966Id)
        {
            return "";
        }

        var infraredActive = ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp966Id)
                             && room.Powered;
        var overlayCells = world.SleepDeprivationCells.Count;

        if (!infraredActive)
        {
            return "红外失效 · 威胁雷达幽灵模式";
        }

        return $"睡眠剥夺区活跃 · overlay {overlayCells} 格";
    }

    public static void OnCasualtyNear966(GameWorld world)
    {
        world.Scp966Sleep.RadarRevealActive = true;
    }

    /// <summary>
    /// Only staff whose sector key matches the sector of the room's centre are affected. With
    /// sealed containment the multiplier is 0.5, so a 10-minute step removes 0.02*0.5*10 = 0.1
    /// fatigue, never going below 0.
    /// </summary>
    private static void ApplyContainedDeprivation(
        GameWorld world,
        PlacedStructure room,
        int deltaMinutes)
    {
        var multiplier = GetDeprivationMultiplier(world, room, loose: false);
        var roomSectorKey = GetRoomSectorKey(world, room);

        foreach (var person in world.Personnel.Where(p => !p.Evacuated))
        {
            var personSector = GetPersonSectorKey(world, person);
            if (personSector != roomSectorKey)
            {
                continue;
            }

            person.Fatigue = Math.Max(0f, person.Fatigue - 0.02f * multiplier * deltaMinutes);
        }

        StampOverlay(world, room, intensity: 1);
    }

    private static void ApplyLooseDeprivation(
        GameWorld world,
        ScpMapEntity entity,
        int deltaMinutes)
    {
        // The loose factor of 2 is applied on top of GetDeprivationMultiplier's own loose base of
        // 2. An unsealed room gives 4 and a sealed room gives 2, and without any assigned room the
        // factor is 2.
        const float looseMultiplier = 2f;
        const float radius = LooseRadius;

        var baseMultiplier = looseMultiplier;
        var room966 = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp966Id);
        if (room966 is not null)
        {
            baseMultiplier *= GetDeprivationMultiplier(world, room966, loose: true);
        }

        var personsInRange = world.Personnel
            .Where(p => !p.Evacuated && p.Floor == entity.Floor)
            .Where(p =>
            {
                var dx = p.PosX - entity.PosX;
                var dy = p.PosY - entity.PosY;
                // Compares squared distances to avoid a square root. Only staff on the entity's
                // floor are considered.
                return dx * dx + dy * dy <= radius * radius;
            });

        // At a multiplier of 4 over 10 minutes, each person in range loses 1.6 fatigue and 0.4
        // mental state, both floored at 0.
        foreach (var person in personsInRange)
        {
            person.Fatigue = Math.Max(0f, person.Fatigue - 0.04f * baseMultiplier * deltaMinutes);
            person.MentalState = Math.Max(0f, person.MentalState - 0.01f * baseMultiplier * deltaMinutes);
        }

        var map = world.Site.GetMap(entity.Floor);
        var gridX = (int)(entity.PosX / map.CellSize);
        var gridY = (int)(entity.PosY / map.CellSize);
        var key = $"{entity.Floor}:{gridX}:{gridY}";

        // Overwrites the cell under the entity with intensity 2 on every call, refreshing its day
        // so that pruning keeps it.
        world.SleepDeprivationCells[key] = new SleepDeprivationCellState
        {
            Floor = (int)entity.Floor,
            X = gridX,
            Y = gridY,
            Intensity = 2,
            LastUpdatedDay = world.GameDay
        };
    }

    /// <summary>
    /// Does nothing without a fully built SCP-966 room, even if a loose instance exists. Staff in
    /// the room's sector lose 2 mental state per day if it is unsealed, or 1 if sealed. A medic
    /// shortage adds a flat 3 on top.
    /// </summary>
    private static void TickDaily(GameWorld world, PlacedStructure? containedRoom)
    {
        if (containedRoom is null)
        {
            return;
        }

        var roomSectorKey = GetRoomSectorKey(world, containedRoom);
        foreach (var person in world.Personnel.Where(p => !p.Evacuated))
        {
            var personSector = GetPersonSectorKey(world, person);
            if (personSector != roomSectorKey)
            {
                continue;
            }

            person.MentalState = Math.Max(0f, person.MentalState - 2f * GetDeprivationMultiplier(world, containedRoom, loose: false));
        }

        if (ShiftScheduleSystem.IsTypeUnderstaffed(world, PersonnelType.Medic))
        {
            foreach (var person in world.Personnel.Where(p => !p.Evacuated))
            {
                var personSector = GetPersonSectorKey(world, person);
                if (personSector != roomSectorKey)
                {
                    continue;
                }

                person.MentalState = Math.Max(0f, person.MentalState - 3f);
            }
        }

        // Applies only after the SCP-966 procedure is researched. Once seven or more days have
        // passed since RecordSleepCheck, every daily tick costs 2 audit rating and re-broadcasts
        // the alert until a check is recorded.
        if (world.UnlockedTechs.Contains(ResearchNodeIds.Procedure(Scp966Id)) &&
            world.GameDay - world.Scp966Sleep.LastSleepCheckDay >= SleepCheckIntervalDays)
        {
            AuditSystem.AdjustRating(world, -2, "SCP-966 强制睡眠检查逾期");
            CassieAlertHelper.Broadcast(
                world,
                "SLP-966-01",
                CassiePriority.Warning,
                "SCP-966 sleep check overdue. Deploy medical inspection.",
                "slp:966:01",
                1440,
                5f);
        }

        var infraredActive = ContainmentMeasureHelper.AreAllMeasuresActive(world, containedRoom, Scp966Id)
                             && containedRoom.Powered;
        // Throttled to more than 720 minutes since the last infrared alert. The minute is stored
        // before broadcasting.
        if (!infraredActive &&
            world.GameMinute - world.Scp966Sleep.LastInfraredFailAlertMinute > 720)
        {
            world.Scp966Sleep.LastInfraredFailAlertMinute = world.GameMinute;
            CassieAlertHelper.Broadcast(
                world,
                "SLP-966-02",
                CassiePriority.Warning,
                "SCP-966 infrared containment degraded. Threat radar blind spot active.",
                "slp:966:02",
                720,
                5f);
        }
    }

    public static void RecordSleepCheck(GameWorld world)
    {
        world.Scp966Sleep.LastSleepCheckDay = world.GameDay;
    }

    /// <summary>
    /// Returns 1 or 2 depending on whether the effect is contained or loose, halved to 0.5 or 1
    /// when the room is sealed.
    /// </summary>
    private static float GetDeprivationMultiplier(GameWorld world, PlacedStructure room, bool loose)
    {
        var multiplier = loose ? 2f : 1f;
        var atmosphereSealed = ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp966Id)
                               && room.Powered;
        if (atmosphereSealed)
        {
            multiplier *= 0.5f;
        }

        return multiplier;
    }

    /// <summary>
    /// The centre is in grid cells using integer division: GridX 10 with Width 5 gives 12. Each
    /// call replaces that cell with a fresh day stamp.
    /// </summary>
    private static void StampOverlay(GameWorld world, PlacedStructure room, int intensity)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        var centerX = room.GridX + room.Width / 2;
        var centerY = room.GridY + room.Height / 2;
        var key = $"{floor}:{centerX}:{centerY}";

        world.SleepDeprivationCells[key] = new SleepDeprivationCellState
        {
            Floor = (int)floor,
            X = centerX,
            Y = centerY,
            Intensity = intensity,
            LastUpdatedDay = world.GameDay
        };
    }

    /// <summary>
    /// A cell last updated on day 10 survives through day 13 and is removed on day 14. Removal is
    /// deferred until after enumeration.
    /// </summary>
    private static void PruneOverlay(GameWorld world)
    {
        var expiredKeys = new List<string>();
        foreach (var entry in world.SleepDeprivationCells)
        {
            if (world.GameDay - entry.Value.LastUpdatedDay > 3)
            {
                expiredKeys.Add(entry.Key);
            }
        }

        foreach (var key in expiredKeys)
        {
            world.SleepDeprivationCells.Remove(key);
        }
    }

    private static string GetRoomSectorKey(GameWorld world, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, room);
        return SectorHelper.BuildSectorKey(world, floor, center.X, center.Y);
    }

    /// <summary>
    /// Staff are matched to rooms by comparing the sector keys built by SectorHelper for each
    /// position.
    /// </summary>
    private static string GetPersonSectorKey(GameWorld world, StaffMember person)
    {
        return SectorHelper.BuildSectorKey(world, person.Floor, person.PosX, person.PosY);
    }

    /// <summary>
    /// Unlike Resolve966Room, this lookup skips rooms still under construction.
    /// </summary>
    private static PlacedStructure? Get966Room(GameWorld world)
    {
        return world.GetAllRooms()
            .FirstOrDefault(r => r.AssignedScpId == Scp966Id && !r.IsUnderConstruction);
    }
}
