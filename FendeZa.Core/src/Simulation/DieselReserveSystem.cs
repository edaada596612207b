/*
 * Tracks a diesel fuel reserve that stands in for main-grid generation. Each Update refreshes
 * capacity and publishes whether any main source is generating, then takes one of three paths. If
 * the grid is online, HCZ shedding is cleared and engineers top up the fuel. If no main source is
 * built at all, the reserve is held full. If a source is built but down, running diesel rooms burn
 * fuel in proportion to their output. That last path can force HCZ load shedding at empty, send
 * CASSIE warnings under cooldown, and apply a monthly half-tank refill.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Diesel provides emergency power only — never restores main-grid sources (nuclear / hydro / geo).
/// When the main grid is offline, diesel supplies power but depletes fuel until engineers refill.
/// </summary>
public static class DieselReserveSystem
{
    private const string DieselRoomId = "room.power.diesel";
    /// <summary>
    /// Only finished rooms with these ids count as main-grid sources for both the online check and
    /// the installed check.
    /// </summary>
    private static readonly string[] MainSourceIds =
    {
        "room.power.nuclear",
        "room.power.hydro",
        "room.power.geothermal",
    };

    /// <summary>
    /// Fraction of capacity below which the low-fuel warning is raised.
    /// </summary>
    private const float LowReserveRatio = 0.20f;
    /// <summary>
    /// Multiplied by engineer count and deltaMinutes, so this is fuel units per engineer per game
    /// minute.
    /// </summary>
    private const float RechargePerEngineerPerTick = 2f;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        var network = world.PowerNetwork;
        // Capacity is refreshed first because every comparison and clamp below reads it.
        network.RecalculateDieselCapacity(world);

        bool mainOnline = IsMainGridOnline(world);
        network.MainGridOnline = mainOnline;

        if (mainOnline)
        {
            // Clearing shedding here is the only way a depletion-forced shed ends, once main power
            // returns.
            network.ForceHczShedding = false;
            RechargeReserve(world, deltaMinutes);
            return;
        }

        // With no main source built, there is nothing for diesel to bridge, so fuel is kept full
        // and never drained.
        if (!HasInstalledMainGridSource(world))
        {
            network.ForceHczShedding = false;
            if (network.DieselFuelCapacity > 0)
                network.DieselFuelReserve = network.DieselFuelCapacity;
            return;
        }

        // Returning here leaves ForceHczShedding at whatever value it held before.
        if (!HasOperationalDiesel(world))
            return;

        int dieselOutput = GetDieselOutput(world);
        if (dieselOutput <= 0)
            return;

        // Example: diesel rooms yielding 50 total over a 10-minute step burn 500 units, and the
        // reserve is floored at 0.
        int consumption = dieselOutput * deltaMinutes;
        network.DieselFuelReserve = Math.Max(0, network.DieselFuelReserve - consumption);

        if (network.DieselFuelReserve <= 0)
        {
            network.ForceHczShedding = true;
            NotifyDepleted(world);
        }
        else if (network.DieselFuelCapacity > 0
                 && network.DieselFuelReserve / network.DieselFuelCapacity < LowReserveRatio)
        {
            NotifyLowReserve(world, network);
        }

        // 43200 minutes is 30 days; the refill runs only on a tick landing exactly on that
        // boundary and only on this grid-down path.
        if (world.GameMinute > 0 && world.GameMinute % (60 * 24 * 30) == 0)
            RefillMonthly(world);
    }

    public static bool IsMainGridOnline(GameWorld world)
    {
        // Returns true on the first finished, powered main-source room with a known definition
        // that either reports generating through NuclearMaintenanceSystem or has effective
        // generation above zero.
        foreach (var placed in world.GetAllRooms())
        {
            if (placed.IsUnderConstruction || !MainSourceIds.Contains(placed.DefinitionId))
                continue;
            if (!placed.Powered)
                continue;
            var def = world.RoomRegistry.GetRoom(placed.DefinitionId);
            if (def is null)
                continue;
            if (NuclearMaintenanceSystem.IsGenerating(world, placed))
                return true;
            if (PowerSystem.GetEffectiveGeneration(world, def, placed) > 0)
                return true;
        }

        return false;
    }

    public static bool HasInstalledMainGridSource(GameWorld world)
    {
        return world.GetAllRooms().Any(r =>
            !r.IsUnderConstruction && MainSourceIds.Contains(r.DefinitionId));
    }

    public static bool HasOperationalDiesel(GameWorld world)
    {
        return world.GetAllRooms().Any(r =>
            r.DefinitionId == DieselRoomId && !r.IsUnderConstruction && r.Powered);
    }

    /// <summary>
    /// Combines the same three conditions under which Update drains fuel, for callers that only
    /// need the mode.
    /// </summary>
    public static bool IsEmergencyDieselMode(GameWorld world)
        => !IsMainGridOnline(world) && HasInstalledMainGridSource(world) && HasOperationalDiesel(world);

    private static int GetDieselOutput(GameWorld world)
    {
        int total = 0;
        // Sums effective generation over every finished, powered diesel room; this total is also
        // the fuel burned per minute.
        foreach (var placed in world.GetAllRooms())
        {
            if (placed.DefinitionId != DieselRoomId || placed.IsUnderConstruction || !placed.Powered)
                continue;
            var def = world.RoomRegistry.GetRoom(placed.DefinitionId);
            if (def is not null)
                total += PowerSystem.GetEffectiveGeneration(world, def, placed);
        }

        return total;
    }

    private static void RechargeReserve(GameWorld world, int deltaMinutes)
    {
        var network = world.PowerNetwork;
        if (network.DieselFuelReserve >= network.DieselFuelCapacity)
            return;

        int engineerCount = world.Personnel.Count(p => p.Type == PersonnelType.Engineer && !p.Evacuated);
        if (engineerCount <= 0)
            return;

        // Example: 3 engineers over a 5-minute step add 3 × 2 × 5 = 30 units, clamped to capacity.
        network.DieselFuelReserve = Math.Min(
            network.DieselFuelCapacity,
            network.DieselFuelReserve + engineerCount * RechargePerEngineerPerTick * deltaMinutes);
    }

    private static void RefillMonthly(GameWorld world)
    {
        var network = world.PowerNetwork;
        if (network.DieselFuelCapacity <= 0)
            return;

        // Adds half of capacity, clamped, so a nearly full tank gains less than the amount the
        // event reports.
        float refill = network.DieselFuelCapacity * 0.5f;
        network.DieselFuelReserve = Math.Min(network.DieselFuelCapacity, network.DieselFuelReserve + refill);
        world.AddEvent("应急燃料", $"月度补给已补充应急发电燃料 +{(int)refill} 单位。");
    }

    private static void NotifyLowReserve(GameWorld world, PowerNetworkState network)
    {
        const string key = "pwr:dsl:low";
        // The warning repeats at most once per 360 game minutes under this key.
        if (world.Cassie.IsOnResponseCooldown(key, world.GameMinute, 360))
            return;

        world.Cassie.MarkResponseCooldown(key, world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "PWR-DSL-01",
            Headline = "警告。",
            Message = $"主网离线：应急发电燃料低于 20%（剩余 {(int)network.DieselFuelReserve}），请尽快恢复核电/水电/地热供电。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 6f,
            AutonomousAction = "应急燃料预警"
        }, key, 360);
    }

    private static void NotifyDepleted(GameWorld world)
    {
        const string key = "pwr:dsl:empty";
        // The depletion alert uses its own key and a 240-minute cooldown; the event log entry
        // below is skipped whenever the announcement is.
        if (world.Cassie.IsOnResponseCooldown(key, world.GameMinute, 240))
            return;

        world.Cassie.MarkResponseCooldown(key, world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "PWR-DSL-02",
            Headline = "紧急通报。",
            Message = "应急发电燃料已耗尽，已强制削减 HCZ 非收容负载。请立即恢复主网供电。",
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute,
            HoldSeconds = 8f,
            AutonomousAction = "应急燃料耗尽"
        }, key, 240);
        world.AddEvent("应急燃料", "应急发电燃料耗尽，HCZ 非收容设施已强制降载。",
            FendeZa.Core.Events.GameEventSeverity.Critical);
    }
}
