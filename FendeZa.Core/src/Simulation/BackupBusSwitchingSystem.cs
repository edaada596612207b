/*
 * Handles manually chosen backup power sources for each floor and trips them when the floor draws
 * too much. TryCycleBusSource moves a floor to the next source. Update then compares each floor's
 * load with the generation of rooms matching that source and calls EmpAftermathSystem when the
 * load is too high. Floors with no entry or set to Auto are never checked.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

public static class BackupBusSwitchingSystem
{
    private const float OverloadRatio = 1.05f;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        foreach (var floor in SiteFloorHelper.All())
        {
            if (!world.PowerNetwork.FloorBusSource.TryGetValue(floor, out var source) || source == FloorBusSource.Auto)
                continue;

            var load = GetFloorLoad(world, floor);
            var capacity = GetFloorSourceCapacity(world, floor, source);
            // A trip needs the load to exceed 105% of capacity. A capacity of zero, such as when
            // no matching generator room is powered, is skipped entirely rather than tripping.
            if (capacity <= 0 || load <= capacity * OverloadRatio)
                continue;

            // More than 20% over gives severity 2. For example, with capacity 100, a load of 106
            // gives severity 1 and a load of 121 gives severity 2.
            var severity = load > capacity * 1.2f ? 2 : 1;
            EmpAftermathSystem.TriggerBusOverloadTrip(world, floor, severity);
        }
    }

    public static bool TryCycleBusSource(GameWorld world, SiteFloor floor, out string message)
    {
        message = null;
        // A floor with no stored source counts as Auto, so the first cycle starts from the source
        // after Auto.
        var current = world.PowerNetwork.FloorBusSource.GetValueOrDefault(floor, FloorBusSource.Auto);
        var next = FloorBusSourceHelper.GetNext(current);
        world.PowerNetwork.FloorBusSource[floor] = next;

        var floorName = SiteFloorHelper.GetDisplayName(floor);
        message = $"{floorName}备用母线已切换为：{FloorBusSourceHelper.GetDisplayName(next)}。";
        world.AddEvent("备用母线", message, GameEventSeverity.Info);
        return true;
    }

    public static FloorBusSource GetBusSource(GameWorld world, SiteFloor floor)
        => world.PowerNetwork.FloorBusSource.GetValueOrDefault(floor, FloorBusSource.Auto);

    /// <summary>
    /// Adds up the positive power draw of powered, finished rooms on the floor. Power bus rooms and
    /// rooms with no registry definition are left out.
    /// </summary>
    public static int GetFloorLoad(GameWorld world, SiteFloor floor)
    {
        var map = world.Site.GetMap(floor);
        int total = 0;
        foreach (var room in map.GetRooms())
        {
            if (!room.Powered || room.IsUnderConstruction)
                continue;
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def == null || VerticalConnectorSystem.IsPowerBus(def))
                continue;
            var draw = UpgradeSystem.GetEffectivePowerDraw(def, room);
            if (draw > 0)
                total += draw;
        }

        return total;
    }

    public static int GetFloorSourceCapacity(GameWorld world, SiteFloor floor, FloorBusSource source)
    {
        // A source with no room id has no capacity of its own, so GetFloorSourceCapacity returns 0
        // and Update skips that floor.
        var roomId = FloorBusSourceHelper.GetRoomId(source);
        if (string.IsNullOrEmpty(roomId))
            return 0;

        var map = world.Site.GetMap(floor);
        int total = 0;
        foreach (var room in map.GetRooms())
        {
            // Only powered, finished rooms whose definition matches the source add their
            // generation.
            if (room.DefinitionId != roomId || room.IsUnderConstruction || !room.Powered)
                continue;
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def == null)
                continue;
            total += PowerSystem.GetEffectiveGeneration(world, def, room);
        }

        return total;
    }
}
