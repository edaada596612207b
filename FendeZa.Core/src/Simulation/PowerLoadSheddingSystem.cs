/*
 * Cuts power to rooms when CASSIE's load-shedding response is on, when generation falls short of
 * consumption, or when forced HCZ shedding is set. Apply runs three passes in order:
 * isolation-wing shedding, forced shedding of non-containment rooms in Heavy Containment, then the
 * ShedOrder categories one at a time. It recalculates world.PowerGenerated and PowerConsumed after
 * each step, so the category loop stops as soon as supply covers demand. Categories that actually
 * cut rooms are collected in PowerNetworkState.ShedCategoriesApplied, which is rebuilt on every
 * call.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;

namespace FendeZa.Core.Simulation;

public static class PowerLoadSheddingSystem
{
    /// <summary>
    /// A room with any one of these tags is exempt from isolation and category shedding; the forced
    /// HCZ pass checks only the Containment tag.
    /// </summary>
    private static readonly RoomTags ProtectedTags =
        RoomTags.PowerSource
        | RoomTags.PowerRelay
        | RoomTags.Containment
        | RoomTags.Security
        | RoomTags.Cassie
        | RoomTags.VerticalConnector
        | RoomTags.Gate
        | RoomTags.Evacuation
        | RoomTags.Shelter
        | RoomTags.Checkpoint
        | RoomTags.VerticalPowerLink
        | RoomTags.WarheadResearch
        | RoomTags.WarheadSilo
        | RoomTags.EthicsOffice
        | RoomTags.MtfBarracks
        | RoomTags.MtfTraining
        | RoomTags.MtfRange
        | RoomTags.MtfCommand;

    public static void Apply(GameWorld world, CassieDirector director)
    {
        var network = world.PowerNetwork;
        // Cleared before the early return, so a call with nothing to shed still reports no
        // categories applied.
        network.ShedCategoriesApplied.Clear();

        var loadSheddingActive = director.ResponseState.LoadSheddingActive;
        // The deficit is judged on the totals as they stand on entry, before any pass here has
        // run.
        var deficit = world.PowerConsumed > world.PowerGenerated;
        var forceHcz = network.ForceHczShedding;

        if (!loadSheddingActive && !deficit && !forceHcz)
        {
            return;
        }

        if (director.ResponseState.IsolationZones.Count > 0 && (loadSheddingActive || deficit))
        {
            ApplyIsolatedWingShedding(world, director);
        }

        if (forceHcz)
        {
            ApplyHczForcedShedding(world, network);
            RecalculateTotals(world);
        }

        // With only forced HCZ shedding set, the category pass is skipped. Otherwise the loop runs
        // only until consumed is at or below generated, so with the flag on and no shortfall left
        // after the passes above, no category is cut.
        if (!loadSheddingActive && !deficit)
        {
            return;
        }

        network.EnsureDefaultShedOrder();
        foreach (var category in network.ShedOrder)
        {
            // Checked before each category, so the categories after the one that closes the gap
            // keep their power.
            if (world.PowerConsumed <= world.PowerGenerated)
            {
                break;
            }

            ShedCategory(world, category, network);
            RecalculateTotals(world);
        }
    }

    private static void ShedCategory(GameWorld world, PowerShedCategory category, PowerNetworkState network)
    {
        var shed = false;
        foreach (var room in world.GetAllRooms())
        {
            if (!room.Powered)
            {
                continue;
            }

            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def is null || IsProtectedFromShedding(def))
            {
                continue;
            }

            if (!MatchesCategory(world, room, def, category))
            {
                continue;
            }

            room.Powered = false;
            shed = true;
        }

        if (shed)
        {
            network.ShedCategoriesApplied.Add(category);
        }
    }

    /// <summary>
    /// The first four categories match by the room's zone on its floor, the rest by definition tag.
    /// A room can match more than one, and the category earliest in ShedOrder cuts it first.
    /// </summary>
    public static bool MatchesCategory(GameWorld world, PlacedStructure room, RoomDefinition def, PowerShedCategory category)
    {
        var floor = world.Site.GetStructureFloor(room);
        var zone = world.Site.GetZoneMap(floor).GetRoomZone(room);
        return category switch
        {
            PowerShedCategory.Support => zone == SiteZone.Support,
            PowerShedCategory.Administrative => zone == SiteZone.Administrative,
            PowerShedCategory.LightContainment => zone == SiteZone.LightContainment,
            PowerShedCategory.Entrance => zone == SiteZone.Entrance,
            PowerShedCategory.Research => def.Tags.HasFlag(RoomTags.Research),
            PowerShedCategory.Housing => def.Tags.HasFlag(RoomTags.Housing),
            PowerShedCategory.Food => def.Tags.HasFlag(RoomTags.Food),
            PowerShedCategory.Production => def.Tags.HasFlag(RoomTags.Production),
            _ => false,
        };
    }

    public static bool IsProtectedFromShedding(RoomDefinition def)
    {
        if ((def.Tags & ProtectedTags) != 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Swaps the category with the one direction places away: direction -1 on Administrative in the
    /// default order swaps it with Support at index 0. An unknown category, or a target outside the
    /// list, is ignored.
    /// </summary>
    public static void MoveShedCategory(PowerNetworkState network, PowerShedCategory category, int direction)
    {
        network.EnsureDefaultShedOrder();
        var index = network.ShedOrder.IndexOf(category);
        if (index < 0)
        {
            return;
        }

        var target = index + direction;
        if (target < 0 || target >= network.ShedOrder.Count)
        {
            return;
        }

        (network.ShedOrder[index], network.ShedOrder[target]) =
            (network.ShedOrder[target], network.ShedOrder[index]);
    }

    private static void ApplyIsolatedWingShedding(GameWorld world, CassieDirector director)
    {
        var zones = director.ResponseState.IsolationZones;
        if (zones.Count == 0)
        {
            return;
        }

        var any = false;
        foreach (var room in world.GetAllRooms())
        {
            if (!room.Powered)
            {
                continue;
            }

            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def is null || IsProtectedFromShedding(def))
            {
                continue;
            }

            var floor = world.Site.GetStructureFloor(room);
            var scope = CassieZoneScope.FromRoom(world, room, floor);
            // A room is cut only if the scope computed from the room and its floor equals the
            // scope of some isolation zone.
            if (!zones.Any(z => z.Scope.Equals(scope)))
            {
                continue;
            }

            room.Powered = false;
            any = true;
        }

        if (any
            && !director.IsOnResponseCooldown("pwr:iso", world.GameMinute, 180))
        {
            director.MarkResponseCooldown("pwr:iso", world.GameMinute);
            // Labels of every isolation zone are listed, not only those of zones where rooms were
            // cut.
            var labels = string.Join(" · ", zones.Select(z => z.Scope.GetShortLabel()));
            director.Enqueue(new CassieAnnouncement
            {
                Code = "PWR-ISO-01",
                Headline = "注意。",
                Message = $"隔离翼优先负荷削减：{labels} 非关键设施已降载。",
                Priority = CassiePriority.Warning,
                GameMinute = world.GameMinute,
                HoldSeconds = 5f,
                AutonomousAction = "隔离翼降载",
            }, "pwr:iso:01", 180);
        }

        // Totals are refreshed even when nothing was cut, so the checks that follow in Apply see
        // current figures.
        RecalculateTotals(world);
    }

    private static void ApplyHczForcedShedding(GameWorld world, PowerNetworkState network)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (!room.Powered)
            {
                continue;
            }

            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def is null)
            {
                continue;
            }

            // Only containment rooms survive here. Other protected tags, PowerSource included, are
            // not checked, so such rooms in Heavy Containment are cut.
            if (def.Tags.HasFlag(RoomTags.Containment))
            {
                continue;
            }

            if (!IsInHeavyContainment(world, room))
            {
                continue;
            }

            room.Powered = false;
        }

        // Support is recorded whether or not any room was cut.
        network.ShedCategoriesApplied.Add(PowerShedCategory.Support);
    }

    private static bool IsInHeavyContainment(GameWorld world, PlacedStructure room)
    {
        var floor = world.Site.GetStructureFloor(room);
        return world.Site.GetZoneMap(floor).GetRoomZone(room) == SiteZone.HeavyContainment;
    }

    /// <summary>
    /// Rebuilds both totals from scratch. A negative effective draw marks a generator, whose output
    /// comes from PowerSystem.GetEffectiveGeneration, and a positive draw is load; either counts
    /// only while the room is powered. Power-bus rooms are skipped, and their consumption is added
    /// once at the end.
    /// </summary>
    private static void RecalculateTotals(GameWorld world)
    {
        var registry = world.RoomRegistry;
        var generated = 0;
        var consumed = 0;

        foreach (var room in world.GetAllRooms())
        {
            var def = registry.GetRoom(room.DefinitionId);
            if (def is null)
            {
                continue;
            }

            if (VerticalConnectorSystem.IsPowerBus(def))
            {
                continue;
            }

            var draw = UpgradeSystem.GetEffectivePowerDraw(def, room);
            if (draw < 0 && room.Powered)
            {
                generated += PowerSystem.GetEffectiveGeneration(world, def, room);
            }
            else if (draw > 0 && room.Powered)
            {
                consumed += draw;
            }
        }

        consumed += VerticalConnectorSystem.GetTotalPowerBusConsumption(world);

        world.PowerGenerated = generated;
        world.PowerConsumed = consumed;
    }
}
