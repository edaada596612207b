/*
 * Works out which structures on each floor receive power and records each structure's Powered flag
 * and the site's generated and consumed totals. Update builds a FloorPowerState per floor, links
 * power buses across floors, then applies each state to that floor's structures. Power starts at
 * power-source rooms, hops across unblocked corridor cells to neighbouring rooms, and floods
 * through transmitting corridors and relay rooms. A room generates its negative effective draw
 * scaled by a state-dependent multiplier, and consumes its positive draw. Floor states exist only
 * for the length of one Update call.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;

namespace FendeZa.Core.Simulation;

public static class PowerSystem
{
    /// <summary>
    /// Returns the factor applied to a generator's rated output: 0 or 1 for micro-reactors and
    /// nuclear rooms, the upkeep efficiency for geothermal, otherwise 1.
    /// </summary>
    public static float GetGenerationMultiplier(
        GameWorld world,
        FendeZa.Core.Build.RoomDefinition def,
        FendeZa.Core.Build.PlacedStructure structure)
    {
        // Micro-reactors are independent per-room sources; ignore nuclear maintenance
        if (MicroReactorSystem.IsIndependentSource(def))
        {
            // Reads the Powered flag that ApplyFloorPowerState sets just before it counts
            // generation, so a micro-reactor cut off this tick yields nothing.
            if (!structure.Powered)
                return 0f;
            return 1f;
        }

        // Nuclear Reactor: maintenance is a hard prerequisite
        if (structure.DefinitionId == "room.power.nuclear")
        {
            // When the reactor is generating, control falls through to the final return of 1.
            if (!NuclearMaintenanceSystem.IsGenerating(world, structure))
                return 0f;
        }

        // Geothermal Heat Pump: efficiency scales with upkeep
        if (structure.DefinitionId == "room.power.geothermal")
        {
            // Passed through unclamped; GetEffectiveGeneration's Math.Max keeps a negative result
            // from counting as consumption.
            return GeothermalMaintenanceSystem.GetEfficiency(world, structure.InstanceId);
        }

        return 1f;
    }

    public static int GetEffectiveGeneration(GameWorld world, FendeZa.Core.Build.RoomDefinition def, FendeZa.Core.Build.PlacedStructure structure)
    {
        // Negative draw means the room generates; zero or positive draw gives no generation.
        int draw = UpgradeSystem.GetEffectivePowerDraw(def, structure);
        if (draw >= 0) return 0;

        float mult = GetGenerationMultiplier(world, def, structure);
        // Example: draw -40 at multiplier 0.75 gives 30. Math.Round rounds midpoints to even, so 5
        // × 0.5 = 2.5 gives 2 and 15 × 0.5 = 7.5 gives 8.
        return Math.Max(0, (int)Math.Round((-draw) * mult));
    }

    /// <summary>
    /// Returns the design (rated) generation, independent of current state.
    /// Useful for "design output" displays.
    /// </summary>
    public static int GetRatedGeneration(FendeZa.Core.Build.RoomDefinition def, FendeZa.Core.Build.PlacedStructure structure)
    {
        int draw = UpgradeSystem.GetEffectivePowerDraw(def, structure);
        // Unlike GetEffectiveGeneration, no multiplier is applied, so maintenance, upkeep and
        // Powered have no effect.
        if (draw >= 0) return 0;
        return -draw;
    }

    public static void Update(GameWorld world)
    {
        var registry = world.RoomRegistry;
        // All floors must be built before any bridging, because a bus on one floor can power rooms
        // on another.
        var floorStates = new Dictionary<SiteFloor, FloorPowerState>();

        foreach (var floor in SiteFloorHelper.All())
        {
            var map = world.Site.GetMap(floor);
            floorStates[floor] = BuildFloorPowerState(world, map, registry);
        }

        BridgeVerticalPowerBuses(world, registry, floorStates);

        var generated = 0;
        var consumed = 0;

        foreach (var floor in SiteFloorHelper.All())
        {
            var map = world.Site.GetMap(floor);
            ApplyFloorPowerState(world, floor, map, registry, floorStates[floor], out var floorGenerated, out var floorConsumed);
            generated += floorGenerated;
            consumed += floorConsumed;
        }

        // Power buses are excluded from the per-floor sums and added here once for the whole site.
        consumed += VerticalConnectorSystem.GetTotalPowerBusConsumption(world);

        // These per-floor totals are in place when load shedding runs, which receives the world.
        world.PowerGenerated = generated;
        world.PowerConsumed = consumed;

        PowerLoadSheddingSystem.Apply(world, world.Cassie);
        // Totals are rebuilt from the Powered flags as they stand after load shedding, overwriting
        // the values above. Cassie's boost is added afterwards so this recalculation does not
        // discard it.
        RecalculatePowerTotals(world, registry);

        // Add Cassie's power boost
        world.PowerGenerated += CassiePowerResponse.GetEffectivePowerBoost(world.Cassie, world.GameMinute);
    }

    /// <summary>
    /// Holds one floor's results: room ids that carry power and grid cells the flood has touched.
    /// </summary>
    private sealed class FloorPowerState
    {
        public HashSet<Guid> PoweredRooms { get; } = new();
        /// <summary>
        /// Holds every cell touched by the flood, including empty cells and cells of rooms that did
        /// not join, not only corridor cells.
        /// </summary>
        public HashSet<(int x, int y)> PoweredCells { get; } = new();
    }

    private static FloorPowerState BuildFloorPowerState(GameWorld world, FendeZa.Core.Build.SiteMap map, FendeZa.Core.Build.RoomRegistry registry)
    {
        var state = new FloorPowerState();

        // Seeds the network with finished power sources; these are not checked for EMP-disabled
        // relays.
        foreach (var structure in map.GetRooms()
            .Where(s => !s.IsUnderConstruction))
        {
            var def = registry.GetRoom(structure.DefinitionId);
            if (def is { } && def.Tags.HasFlag(FendeZa.Core.Build.RoomTags.PowerSource))
            {
                state.PoweredRooms.Add(structure.InstanceId);
            }
        }

        // Only corridor cells not blocked by powerline aging can carry the room-to-room hop below.
        var poweredCorridors = map.GetCorridorCells()
            .Where(c => !PowerlineAgingSystem.IsCellBlocked(world, map, c.x, c.y))
            .ToHashSet();

        // This breadth-first pass joins any finished, non-disabled room, not just relays, when it
        // shares an unblocked corridor cell with a room already powered.
        var queue = new Queue<Guid>(state.PoweredRooms);
        var visited = new HashSet<Guid>(state.PoweredRooms);

        while (queue.Count > 0)
        {
            var roomId = queue.Dequeue();
            var room = map.GetStructureById(roomId);
            if (room is null) continue;

            for (int h = 0; h < room.Height; h++)
            {
                for (int w = 0; w < room.Width; w++)
                {
                    int x = room.GridX + w;
                    int y = room.GridY + h;

                    foreach (var (nx, ny) in Neighbors(x, y))
                    {
                        // The hop spans exactly one corridor cell: a source cell, the corridor
                        // cell next to it, then rooms touching that corridor cell.
                        if (poweredCorridors.Contains((nx, ny)))
                        {
                            foreach (var otherRoom in GetAdjacentRooms(map, nx, ny))
                            {
                                // Add returning false means the room was already queued, so each
                                // room is processed at most once. Unfinished rooms and EMP-disabled
                                // relays do not join, as in the flood below.
                                if (!otherRoom.IsUnderConstruction
                                    && !EmpAftermathSystem.IsRelayDisabled(world, otherRoom.InstanceId)
                                    && visited.Add(otherRoom.InstanceId))
                                {
                                    state.PoweredRooms.Add(otherRoom.InstanceId);
                                    queue.Enqueue(otherRoom.InstanceId);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Floods outward from every room found so far; ExpandPower may add further relays to
        // PoweredRooms as it runs.
        foreach (var structure in map.GetRooms().Where(r => state.PoweredRooms.Contains(r.InstanceId)))
        {
            for (int h = 0; h < structure.Height; h++)
            {
                for (int w = 0; w < structure.Width; w++)
                {
                    ExpandPower(world, map, registry, structure.GridX + w, structure.GridY + h, state.PoweredCells, state.PoweredRooms);
                }
            }
        }

        // Single pass in map order: a relay reached only by a later relay's flood is not revisited
        // here.
        foreach (var structure in map.GetRooms().Where(r => !r.IsUnderConstruction))
        {
            var def = registry.GetRoom(structure.DefinitionId);
            if (def is not { } || !def.Tags.HasFlag(FendeZa.Core.Build.RoomTags.PowerRelay))
                continue;
            if (EmpAftermathSystem.IsRelayDisabled(world, structure.InstanceId))
                continue;
            if (state.PoweredRooms.Contains(structure.InstanceId))
                continue;
            if (IsAdjacentToPoweredCorridor(map, structure, state.PoweredCells))
            {
                state.PoweredRooms.Add(structure.InstanceId);
                for (int h = 0; h < structure.Height; h++)
                {
                    for (int w = 0; w < structure.Width; w++)
                    {
                        ExpandPower(world, map, registry, structure.GridX + w, structure.GridY + h, state.PoweredCells, state.PoweredRooms);
                    }
                }
            }
        }

        return state;
    }

    private static void BridgeVerticalPowerBuses(
        GameWorld world,
        FendeZa.Core.Build.RoomRegistry registry,
        Dictionary<SiteFloor, FloorPowerState> floorStates)
    {
        // Groups power-bus rooms by their shared link id across all floors.
        foreach (var group in world.Site.AllRooms()
            .Where(p => VerticalConnectorSystem.IsPowerBus(world.RoomRegistry.GetRoom(p.Structure.DefinitionId))
                        && p.Structure.LinkGroupId is Guid)
            .GroupBy(p => p.Structure.LinkGroupId!.Value))
        {
            // A group confined to one floor has nothing to bridge.
            if (group.Select(p => p.Floor).Distinct().Count() < 2)
                continue;

            // A group is live when any member already carries power or touches a touched cell on
            // its floor.
            if (!group.Any(p =>
            {
                var map = world.Site.GetMap(p.Floor);
                var state = floorStates[p.Floor];
                return state.PoweredRooms.Contains(p.Structure.InstanceId)
                       || IsAdjacentToPoweredCorridor(map, p.Structure, state.PoweredCells);
            }))
                continue;

            // Groups are handled once, in enumeration order, so a group checked before another
            // bridge powered its floor stays unpowered.
            foreach (var (structure, floor) in group)
            {
                var map = world.Site.GetMap(floor);
                var state = floorStates[floor];
                // Members already powered were flooded earlier and are skipped.
                if (!state.PoweredRooms.Add(structure.InstanceId))
                    continue;

                for (int h = 0; h < structure.Height; h++)
                {
                    for (int w = 0; w < structure.Width; w++)
                    {
                        ExpandPower(world, map, registry, structure.GridX + w, structure.GridY + h, state.PoweredCells, state.PoweredRooms);
                    }
                }
            }
        }
    }

    private static void ApplyFloorPowerState(
        GameWorld world,
        SiteFloor floor,
        FendeZa.Core.Build.SiteMap map,
        FendeZa.Core.Build.RoomRegistry registry,
        FloorPowerState state,
        out int generated,
        out int consumed)
    {
        generated = 0;
        consumed = 0;

        foreach (var structure in map.Structures)
        {
            if (structure.IsUnderConstruction)
            {
                // Unfinished structures are forced off and counted in neither total.
                structure.Powered = false;
                continue;
            }

            if (structure.IsCorridor)
            {
                // Corridors are always marked powered, whether or not they transmit or are
                // shorted.
                structure.Powered = true;
                continue;
            }

            var def = registry.GetRoom(structure.DefinitionId);
            // Without a definition the structure's Powered flag is left as it was.
            if (def is null) continue;

            // Touching any cell in PoweredCells, including the room's own cells, also counts as
            // powered.
            var powered = state.PoweredRooms.Contains(structure.InstanceId)
                || IsAdjacentToPoweredCorridor(map, structure, state.PoweredCells);

            // Black-start rules may override the connectivity result through the ref argument.
            FendeZa.Core.Simulation.BlackStartSystem.ApplyPowerRestrictions(world, structure, def, floor, ref powered);

            // Must be set before generation is counted because GetGenerationMultiplier reads
            // Powered for micro-reactors.
            structure.Powered = powered;

            // Buses receive a Powered flag, but their consumption is added once in Update.
            if (VerticalConnectorSystem.IsPowerBus(def))
                continue;

            var draw = UpgradeSystem.GetEffectivePowerDraw(def, structure);

            // Unpowered rooms neither generate nor consume.
            if (draw < 0 && structure.Powered)
            {
                generated += GetEffectiveGeneration(world, def, structure);
            }
            else if (draw > 0 && structure.Powered)
            {
                consumed += draw;
            }
        }
    }

    private static void RecalculatePowerTotals(GameWorld world, FendeZa.Core.Build.RoomRegistry registry)
    {
        int recalcGenerated = 0;
        int recalcConsumed = 0;
        // Uses the same rules as ApplyFloorPowerState, but over every room in the world and with
        // the current Powered flags.
        foreach (var structure in world.GetAllRooms())
        {
            var rd = registry.GetRoom(structure.DefinitionId);
            if (rd is null || VerticalConnectorSystem.IsPowerBus(rd))
                continue;
            var rdDraw = UpgradeSystem.GetEffectivePowerDraw(rd, structure);
            if (rdDraw < 0 && structure.Powered)
            {
                recalcGenerated += GetEffectiveGeneration(world, rd, structure);
            }
            else if (rdDraw > 0 && structure.Powered)
            {
                recalcConsumed += rdDraw;
            }
        }

        recalcConsumed += VerticalConnectorSystem.GetTotalPowerBusConsumption(world);
        world.PowerGenerated = recalcGenerated;
        world.PowerConsumed = recalcConsumed;
    }

    private static void ExpandPower(GameWorld world, FendeZa.Core.Build.SiteMap map, FendeZa.Core.Build.RoomRegistry registry, int x, int y, HashSet<(int, int)> poweredCells, HashSet<Guid> poweredRooms)
    {
        foreach (var (nx, ny) in Neighbors(x, y))
        {
            // Adding each cell once per floor state is what ends the recursion; an already-marked
            // cell is never expanded again.
            if (!poweredCells.Add((nx, ny)))
                continue;

            var structure = map.GetStructureAt(nx, ny);
            if (structure is null) continue;

            if (structure.IsCorridor)
            {
                var corridorDef = registry.GetCorridor(structure.DefinitionId);
                // A corridor passes power on only if its definition transmits and it is not
                // shorted; otherwise the cell stays marked but the flood stops there.
                if (corridorDef?.TransmitsPower == true && !PowerlineAgingSystem.IsShorted(world, structure.InstanceId))
                {
                    ExpandPower(world, map, registry, nx, ny, poweredCells, poweredRooms);
                }
                continue;
            }

            // A room not yet powered passes power on only if it is a finished relay that is not
            // EMP-disabled; other rooms stop the flood at their edge.
            if (!poweredRooms.Contains(structure.InstanceId))
            {
                var def = registry.GetRoom(structure.DefinitionId);
                if (def is null || !def.Tags.HasFlag(FendeZa.Core.Build.RoomTags.PowerRelay)
                    || structure.IsUnderConstruction
                    || EmpAftermathSystem.IsRelayDisabled(world, structure.InstanceId))
                    continue;
            }

            // Every cell of the joined room is then flooded, so power leaves through any side.
            poweredRooms.Add(structure.InstanceId);

            for (int h = 0; h < structure.Height; h++)
            {
                for (int w = 0; w < structure.Width; w++)
                {
                    ExpandPower(world, map, registry, structure.GridX + w, structure.GridY + h, poweredCells, poweredRooms);
                }
            }
        }
    }

    private static bool IsAdjacentToPoweredCorridor(
        FendeZa.Core.Build.SiteMap map,
        FendeZa.Core.Build.PlacedStructure room,
        HashSet<(int x, int y)> poweredCells)
    {
        // Stops at the first neighbouring cell found in poweredCells.
        for (int h = 0; h < room.Height; h++)
        {
            for (int w = 0; w < room.Width; w++)
            {
                int x = room.GridX + w;
                int y = room.GridY + h;

                foreach (var (nx, ny) in Neighbors(x, y))
                {
                    if (poweredCells.Contains((nx, ny)))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private static IEnumerable<FendeZa.Core.Build.PlacedStructure> GetAdjacentRooms(
        FendeZa.Core.Build.SiteMap map,
        int x,
        int y)
    {
        foreach (var (nx, ny) in Neighbors(x, y))
        {
            var structure = map.GetStructureAt(nx, ny);
            // Corridors are filtered out, so only rooms can join through the corridor hop.
            if (structure is not null && !structure.IsCorridor)
            {
                yield return structure;
            }
        }
    }

    /// <summary>
    /// Uses four-way adjacency; diagonal cells never count as neighbours.
    /// </summary>
    private static IEnumerable<(int, int)> Neighbors(int x, int y)
    {
        yield return (x - 1, y);
        yield return (x + 1, y);
        yield return (x, y - 1);
        yield return (x, y + 1);
    }
}
