/*
 * Ages powerline corridor segments, lets old ones short out at random, and repairs them with
 * nearby engineers. Each segment's state lives in PowerNetworkState.PowerlineSegments under its
 * structure instance id, so a segment must be registered through RegisterSegment or
 * EnsureRegistered before it can age or short. Update advances repairs on every positive step and
 * rolls for short circuits only on steps that land exactly on a day boundary. A shorted segment
 * blocks its corridor cell through IsCellBlocked until repair work reaches RepairWorkMinutes,
 * which resets its build time and reruns PowerSystem.Update.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 电缆通道老化与短路：服役期满后随机触发短路，工程师须 4 小时更换恢复。
/// </summary>
public static class PowerlineAgingSystem
{
    public const string PowerlineCorridorId = "corridor.powerline";
    private const float EngineerProximity = 200f;

    public const int ServiceLifeDays = 120;
    public const int RepairWorkMinutes = 240;
    /// <summary>
    /// Rolled once per eligible segment on each day check, so a segment past its service life has a
    /// 2% chance of shorting each day.
    /// </summary>
    private const float ShortCircuitChancePerDay = 0.02f;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (deltaMinutes <= 0)
        {
            return;
        }

        ProcessRepairs(world, deltaMinutes);

        // A step that jumps over a multiple of 1440 minutes skips that day's roll entirely.
        if (world.GameMinute % PowerNetworkState.MinutesPerGameDay != 0)
        {
            return;
        }

        foreach (var (structure, _) in world.Site.AllStructures())
        {
            // Segments with pending construction work neither age nor short.
            if (structure.DefinitionId != PowerlineCorridorId || structure.HasPendingWork)
            {
                continue;
            }

            if (!world.PowerNetwork.PowerlineSegments.TryGetValue(structure.InstanceId, out var state))
            {
                continue;
            }

            if (state.IsShorted)
            {
                continue;
            }

            // A segment built at minute 0 becomes eligible at minute 172800, which is 120 days of
            // 1440 minutes.
            var ageDays = (world.GameMinute - state.BuiltAtMinute) / (float)PowerNetworkState.MinutesPerGameDay;
            if (ageDays < ServiceLifeDays)
            {
                continue;
            }

            if (rng.NextDouble() >= ShortCircuitChancePerDay)
            {
                continue;
            }

            TriggerShortCircuit(world, structure, state);
        }
    }

    public static void RegisterSegment(GameWorld world, Guid structureId)
    {
        // Overwrites any existing state, so re-registering restarts the segment's age and clears a
        // short.
        world.PowerNetwork.PowerlineSegments[structureId] = new PowerlineSegmentState
        {
            BuiltAtMinute = world.GameMinute,
        };
    }

    public static void EnsureRegistered(GameWorld world)
    {
        foreach (var (structure, _) in world.Site.AllStructures())
        {
            if (structure.DefinitionId != PowerlineCorridorId || structure.HasPendingWork)
            {
                continue;
            }

            // TryAdd keeps existing entries; only segments missing from the map are added, and
            // they start aging from the current minute.
            world.PowerNetwork.PowerlineSegments.TryAdd(structure.InstanceId, new PowerlineSegmentState
            {
                BuiltAtMinute = world.GameMinute,
            });
        }
    }

    public static bool IsShorted(GameWorld world, Guid structureId)
    {
        return world.PowerNetwork.PowerlineSegments.TryGetValue(structureId, out var state) && state.IsShorted;
    }

    public static bool IsCellBlocked(GameWorld world, SiteMap map, int x, int y)
    {
        // Only shorted powerline corridors block a cell; empty cells, rooms and other corridors
        // never do.
        var structure = map.GetStructureAt(x, y);
        if (structure is null || !structure.IsCorridor)
        {
            return false;
        }

        if (structure.DefinitionId != PowerlineCorridorId)
        {
            return false;
        }

        return IsShorted(world, structure.InstanceId);
    }

    public static int CountShortedSegments(GameWorld world)
    {
        return world.PowerNetwork.PowerlineSegments.Values.Count(s => s.IsShorted);
    }

    public static bool TryQueueRepair(GameWorld world, Guid structureId)
    {
        if (!world.PowerNetwork.PowerlineSegments.TryGetValue(structureId, out var state) || !state.IsShorted)
        {
            return false;
        }

        // Only marks the repair and zeroes its progress; work still advances only while an
        // engineer is near the segment.
        state.RepairQueued = true;
        state.WorkRequiredMinutes = RepairWorkMinutes;
        state.WorkDoneMinutes = 0;
        world.AddEvent("电缆更换", "已排队工程师更换老化电缆。", GameEventSeverity.Info, GameEventCategory.Unknown);
        return true;
    }

    public static float GetServiceLifeRatio(GameWorld world, Guid structureId)
    {
        if (!world.PowerNetwork.PowerlineSegments.TryGetValue(structureId, out var state))
        {
            return 0;
        }

        // Age in days divided by the 120-day service life, clamped to 0..2: 60 days gives 0.5 and
        // 300 days gives 2. Unregistered segments give 0.
        return Math.Clamp((world.GameMinute - state.BuiltAtMinute) / (float)PowerNetworkState.MinutesPerGameDay / ServiceLifeDays, 0f, 2f);
    }

    public static int GetAgeDays(GameWorld world, Guid structureId)
    {
        if (!world.PowerNetwork.PowerlineSegments.TryGetValue(structureId, out var state))
        {
            return 0;
        }

        // Integer division truncates, so 1439 minutes of age reads as 0 days.
        return (int)((world.GameMinute - state.BuiltAtMinute) / PowerNetworkState.MinutesPerGameDay);
    }

    private static void ProcessRepairs(GameWorld world, int deltaMinutes)
    {
        // Iterating over a copy keeps the loop valid even if code called inside it changes the
        // dictionary.
        foreach (var kvp in world.PowerNetwork.PowerlineSegments.ToList())
        {
            var structureId = kvp.Key;
            var state = kvp.Value;
            if (!state.IsShorted)
            {
                continue;
            }

            var structure = world.FindStructure(structureId);
            if (structure is null)
            {
                continue;
            }

            var floor = world.GetStructureFloor(structureId);
            var map = world.Site.GetMap(floor);
            var center = MapEntityHelper.GridCenter(map, structure.GridX, structure.GridY);

            // Counts working, non-evacuated engineers on the segment's floor within 200 units of
            // the segment's grid center; each one adds a full step of work.
            var engineersNearby = world.Personnel.Count(p =>
                p.Type == PersonnelType.Engineer
                && p.State == PersonnelState.Working
                && !p.Evacuated
                && p.Floor == floor
                && Distance(p.PosX, p.PosY, center.X, center.Y) < EngineerProximity);

            if (engineersNearby < 1)
            {
                continue;
            }

            // An engineer arriving starts the repair even if TryQueueRepair was never called.
            if (!state.RepairQueued)
            {
                state.RepairQueued = true;
                state.WorkRequiredMinutes = RepairWorkMinutes;
                state.WorkDoneMinutes = 0;
            }

            // Two engineers over a 30-minute step add 60 minutes, so 240 minutes of work takes
            // four such steps; progress is capped at the required amount.
            state.WorkDoneMinutes = Math.Min(
                state.WorkRequiredMinutes,
                state.WorkDoneMinutes + deltaMinutes * engineersNearby);

            if (state.WorkDoneMinutes >= state.WorkRequiredMinutes)
            {
                state.IsShorted = false;
                state.RepairQueued = false;
                // Restarting the build time gives the replaced cable a fresh 120-day service life.
                state.BuiltAtMinute = world.GameMinute;
                state.WorkRequiredMinutes = 0;
                state.WorkDoneMinutes = 0;
                world.AddEvent("电缆更换", "老化电缆已更换，输电恢复。", GameEventSeverity.Info, GameEventCategory.Unknown);
                PowerSystem.Update(world);
            }
        }
    }

    private static void TriggerShortCircuit(GameWorld world, PlacedStructure structure, PowerlineSegmentState state)
    {
        // Any queued repair and its progress are discarded; the short starts with no work required
        // until a repair is queued or an engineer arrives.
        state.IsShorted = true;
        state.RepairQueued = false;
        state.WorkDoneMinutes = 0;
        state.WorkRequiredMinutes = 0;

        world.AddEvent(
            "电缆短路",
            $"电缆通道 ({structure.GridX},{structure.GridY}) 因老化短路，须工程师更换。",
            GameEventSeverity.Warning,
            GameEventCategory.Unknown);

        // The event is always logged, but the announcement is limited to one per 360 minutes.
        if (!world.Cassie.IsOnResponseCooldown("pwr:cbl", world.GameMinute, 360))
        {
            world.Cassie.MarkResponseCooldown("pwr:cbl", world.GameMinute);
            world.Cassie.Enqueue(new FendeZa.Core.Cassie.CassieAnnouncement
            {
                Code = "PWR-CBL-01",
                Headline = "警告。",
                Message = "检测到电缆通道老化短路，局部输电中断。请派遣工程师更换。",
                Priority = FendeZa.Core.Cassie.CassiePriority.Warning,
                GameMinute = world.GameMinute,
                HoldSeconds = 6f,
                AutonomousAction = "电缆老化预警",
            }, "pwr:cbl", 360);
        }
    }

    private static float Distance(float ax, float ay, float bx, float by)
    {
        var dx = ax - bx;
        var dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}

public sealed class PowerlineSegmentState
{
    public long BuiltAtMinute { get; set; }

    public bool IsShorted { get; set; }

    public bool RepairQueued { get; set; }

    public long WorkRequiredMinutes { get; set; }

    public long WorkDoneMinutes { get; set; }

    /// <summary>
    /// True only while a shorted segment has a queued repair with work still outstanding.
    /// </summary>
    public bool HasPendingRepair => IsShorted && RepairQueued && WorkDoneMinutes < WorkRequiredMinutes;
}
