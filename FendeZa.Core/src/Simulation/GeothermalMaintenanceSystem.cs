/*
 * Keeps an efficiency value in the power network for each finished geothermal room and changes it
 * once per game day. A room with at least one working, non-evacuated engineer within 200 units of
 * its centre on the same floor gains 0.05. A room without one loses 0.1, and the result is clamped
 * to 0..1. Threshold crossings raise events and CASSIE announcements with a 720-minute cooldown.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>深层地热井效率 — 缺派工程师时衰减，驻场时慢恢复。</summary>
public static class GeothermalMaintenanceSystem
{
    public const string GeothermalRoomId = "room.power.geothermal";
    private const float EngineerProximity = 200f;
    private const float DecayPerDay = 0.1f;
    private const float RecoveryPerDay = 0.05f;
    private const float LowEfficiencyThreshold = 0.5f;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        // Only ticks where GameMinute is an exact multiple of 1440 apply the daily change.
        if (world.GameMinute % 1440 != 0)
            return;

        foreach (var (structure, floor) in world.Site.AllRooms())
        {
            if (structure.DefinitionId != GeothermalRoomId || structure.IsUnderConstruction)
                continue;

            var pn = world.PowerNetwork;
            if (!pn.GeothermalEfficiency.TryGetValue(structure.InstanceId, out var eff))
                eff = 1f;

            bool staffed = CountEngineersNear(world, structure, floor) > 0;
            float prev = eff;

            // Example: an unstaffed room at 0.55 drops to 0.45 and crosses the 0.5 threshold.
            // Staffed, it would rise to 0.6 instead.
            if (staffed)
                eff = Math.Min(1f, eff + RecoveryPerDay);
            else
                eff = Math.Max(0f, eff - DecayPerDay);

            pn.GeothermalEfficiency[structure.InstanceId] = eff;
            NotifyEfficiencyChange(world, structure, prev, eff);
        }
    }

    public static void EnsureRegistered(GameWorld world)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (room.DefinitionId != GeothermalRoomId || room.IsUnderConstruction)
                continue;
            // TryAdd leaves an existing efficiency untouched, so this can run repeatedly.
            world.PowerNetwork.GeothermalEfficiency.TryAdd(room.InstanceId, 1f);
        }
    }

    public static float GetEfficiency(GameWorld world, Guid roomId)
        => world.PowerNetwork.GeothermalEfficiency.GetValueOrDefault(roomId, 1f);

    public static bool HasEngineerOnSite(GameWorld world, PlacedStructure room, SiteFloor floor)
        => CountEngineersNear(world, room, floor) > 0;

    private static int CountEngineersNear(GameWorld world, PlacedStructure structure, SiteFloor floor)
    {
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, structure);
        return world.Personnel.Count(p =>
            p.Type == PersonnelType.Engineer &&
            p.State == PersonnelState.Working &&
            !p.Evacuated &&
            p.Floor == floor &&
            Distance(p.PosX, p.PosY, center.X, center.Y) < EngineerProximity);
    }

    /// <summary>
    /// Euclidean distance, compared against EngineerProximity with a strict less-than.
    /// </summary>
    private static float Distance(float ax, float ay, float bx, float by)
    {
        var dx = ax - bx;
        var dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }

    private static void NotifyEfficiencyChange(GameWorld world, PlacedStructure room, float prev, float current)
    {
        // A drop to zero reports only the stop and returns, so the low-efficiency warning is not
        // also sent that day.
        if (current <= 0f && prev > 0f)
        {
            world.AddEvent("地热发电", "深层地热井因缺员维护已停转。", GameEventSeverity.Critical);
            EnqueueCassie(world, "PWR-GEO-02", "深层地热井因工程师缺岗已停转，请立即派驻维护人员。",
                CassiePriority.Critical, "pwr:geo:stop");
            return;
        }

        // Fires only on the day efficiency first falls below 0.5, not on every later low day.
        if (current < LowEfficiencyThreshold && prev >= LowEfficiencyThreshold)
        {
            world.AddEvent("地热发电", $"地热井效率降至 {(int)(current * 100)}%，须工程师常驻维护。", GameEventSeverity.Warning);
            EnqueueCassie(world, "PWR-GEO-01", $"深层地热井效率降至 {(int)(current * 100)}%，请派驻工程师维护。",
                CassiePriority.Warning, "pwr:geo:low");
        }
    }

    private static void EnqueueCassie(
        GameWorld world,
        string code,
        string message,
        CassiePriority priority,
        string cooldownKey)
    {
        // An announcement under the same key is dropped within 720 minutes of the last one. The
        // key is marked before enqueueing.
        if (world.Cassie.IsOnResponseCooldown(cooldownKey, world.GameMinute, 720))
            return;

        world.Cassie.MarkResponseCooldown(cooldownKey, world.GameMinute);
        // Priorities at or above Critical get the emergency headline, and lower ones get the
        // warning headline.
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = (int)priority >= (int)CassiePriority.Critical ? "紧急通报。" : "警告。",
            Message = message,
            Priority = priority,
            GameMinute = world.GameMinute,
            HoldSeconds = 6f,
            AutonomousAction = "地热维护预警"
        }, cooldownKey, cooldownMinutes: 720);
    }
}
