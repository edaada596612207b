/*
 * Tracks an anomalous-waste stockpile against a storage capacity that is rebuilt from the site's
 * rooms. OnBreach adds waste scaled by the breaching SCP's threat level and runs the overflow
 * handler when the stockpile then exceeds capacity. The overflow handler queues a rate-limited
 * CASSIE alert, pollutes the grid cells beside the breach room and cuts the audit rating. Update,
 * called with elapsed minutes, recomputes capacity and lets working, non-evacuated engineers
 * remove waste.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>有害废物：突破产生异常废料，容量满则站点失控。</summary>
public static class HazardousWasteSystem
{
    /// <summary>
    /// Each finished hazard-storage room adds 50 units whether or not it is powered, and each
    /// powered warehouse adds 25.
    /// </summary>
    private const int HazardRoomCapacity = 50;
    private const int WarehouseHazardCapacity = 25;
    private const float EngineerProximity = 200f;
    /// <summary>
    /// Disposal rate is one unit per engineer for every 30 elapsed minutes.
    /// </summary>
    private const long DisposeMinutesPerUnit = 30;
    /// <summary>
    /// 480 minutes must pass between overflow responses that share the "log:haz" key.
    /// </summary>
    private const int CooldownMinutes = 8 * 60;

    public static void OnBreach(GameWorld world, string scpId, Guid roomId)
    {
        var def = world.ScpRegistry.Get(scpId);
        if (def is null)
            return;

        // Integer division with a floor of 1: threat 5 gives 2 units, and threat 1 gives 0, which
        // is raised to 1, so every breach adds waste.
        var waste = Math.Max(1, def.ThreatLevel / 2);
        world.Logistics.HazardousWasteStockpile += waste;
        // Capacity is rebuilt before the comparison so newly finished or newly unpowered rooms are
        // already counted.
        RecalculateCapacity(world);

        world.AddEvent("有害废物", $"{def.Name} 突破产生异常废料 +{waste}。须专用存储处置。", GameEventSeverity.Warning);

        // The test is strict, so a stockpile exactly equal to capacity is not an overflow.
        if (world.Logistics.HazardousWasteStockpile > world.Logistics.HazardousWasteCapacity)
            OnOverflow(world, roomId);
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        RecalculateCapacity(world);

        if (world.Logistics.HazardousWasteStockpile <= 0)
            return;

        var engineers = world.Personnel.Count(p => p.Type == PersonnelType.Engineer
            && p.State == PersonnelState.Working
            && !p.Evacuated);

        if (engineers < 1)
            return;

        // This is long arithmetic and the remainder is dropped on every call. For example, 3
        // engineers over 60 minutes give 180 / 30 = 6 units, but 2 engineers over 10 minutes give
        // 0, so short ticks with few engineers dispose of nothing.
        var disposed = engineers * deltaMinutes / DisposeMinutesPerUnit;
        if (disposed < 1)
            return;

        // Clamping to the stockpile keeps it from going below zero.
        var actual = Math.Min(world.Logistics.HazardousWasteStockpile, (int)disposed);
        if (actual <= 0)
            return;

        world.Logistics.HazardousWasteStockpile -= actual;
        // The completion event fires only on the call that brings the stockpile to exactly zero.
        if (world.Logistics.HazardousWasteStockpile == 0)
            world.AddEvent("有害废物", "异常废料处置完成。", GameEventSeverity.Info);
    }

    public static void RecalculateCapacity(GameWorld world)
    {
        var cap = 0;
        foreach (var room in world.GetAllRooms())
        {
            if (room.IsUnderConstruction)
                continue;

            // For example, one hazard room plus two powered warehouses gives 50 + 25 + 25 = 100.
            if (room.DefinitionId == "room.storage.hazard")
                cap += HazardRoomCapacity;
            else if (room.DefinitionId == "room.storage.warehouse" && room.Powered)
                cap += WarehouseHazardCapacity;
        }

        world.Logistics.HazardousWasteCapacity = cap;
    }

    private static void OnOverflow(GameWorld world, Guid roomId)
    {
        // While the cooldown is running, the whole handler returns early, so repeat overflows add
        // no pollution and no audit penalty.
        if (world.Cassie.IsOnResponseCooldown("log:haz", world.GameMinute, CooldownMinutes))
            return;

        world.Cassie.MarkResponseCooldown("log:haz", world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "LOG-HAZ-01",
            Headline = "警告。",
            Message = "有害废物存储超载。相邻区域污染风险上升。请扩建专用存储或派遣工程师处置。",
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute,
            HoldSeconds = 5
        }, "log:haz", CooldownMinutes);

        var floor = world.GetStructureFloor(roomId);
        var room = world.GetAllRooms().FirstOrDefault(r => r.InstanceId == roomId);
        // If the room is not found, the announcement has already been queued, but no cells are
        // polluted and the rating is not changed.
        if (room is null)
            return;

        var map = world.Site.GetMap(floor);
        // Only the four orthogonal neighbours of the room's grid cell on its floor are affected,
        // and any neighbour outside the map bounds is skipped.
        foreach (var (dx, dy) in new[] { (0, 1), (0, -1), (1, 0), (-1, 0) })
        {
            var nx = room.GridX + dx;
            var ny = room.GridY + dy;
            if (nx < 0 || ny < 0 || nx >= map.Width || ny >= map.Height)
                continue;

            var cellKey = TopologyHelper.BuildPollutionCellKey(floor, nx, ny);
            // Cells that are already polluted keep their current state and are neither reset nor
            // intensified.
            if (world.PollutedCells.ContainsKey(cellKey))
                continue;

            world.PollutedCells[cellKey] = new PollutionCellState
            {
                Intensity = 1,
                WorkRequiredMinutes = 360,
                WorkDoneMinutes = 0,
                PurgeQueued = true,
                Source = PollutionSource.HazardousWaste
            };
        }

        // The -3 rating cut applies only to overflows that pass the cooldown and the room lookup.
        AuditSystem.AdjustRating(world, -3, "有害废物超载");
    }
}
