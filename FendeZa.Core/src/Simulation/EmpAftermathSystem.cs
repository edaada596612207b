/*
 * Tracks which power relays an electromagnetic pulse or a bus overload has knocked out and brings
 * them back online over time. Every outage is stored as an expiry game minute per relay room in
 * the power network's RelayDisabledUntil map. The trigger methods choose the target relays, and
 * DisableRelay writes the entries. Update is meant to run each tick: it removes entries whose
 * minute has passed. The query methods read the same map and compare against the current game
 * minute.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class EmpAftermathSystem
{
    private const int DefaultDurationMinutes = 60 * 6;
    private const int BusTripDurationMinutes = 60;

    public const string RelayRoomId = "room.power.relay";

    public static void Update(GameWorld world, int deltaMinutes)
    {
        var net = world.PowerNetwork;
        // The expired keys are copied with ToList first because the loop removes entries from the
        // dictionary it is reading. The recovery event is posted only if the structure still
        // exists and is still a relay. A missing room loses its entry with no message.
        foreach (var id in net.RelayDisabledUntil
                     .Where(kv => kv.Value <= world.GameMinute)
                     .Select(kv => kv.Key)
                     .ToList())
        {
            net.RelayDisabledUntil.Remove(id);
            var room = world.FindStructure(id);
            if (room?.DefinitionId == RelayRoomId)
            {
                world.AddEvent(
                    "电力中继",
                    "受电磁脉冲影响的中继已恢复运行。",
                    GameEventSeverity.Info);
            }
        }
    }

    public static bool IsRelayDisabled(GameWorld world, Guid roomId)
    {
        if (!world.PowerNetwork.RelayDisabledUntil.TryGetValue(roomId, out var until))
            return false;

        // An entry that has expired but that Update has not yet removed already counts as enabled.
        return until > world.GameMinute;
    }

    public static int CountDisabledRelays(GameWorld world)
    {
        return world.PowerNetwork.RelayDisabledUntil
            .Count(kv => kv.Value > world.GameMinute);
    }

    public static long GetDisabledUntil(GameWorld world, Guid roomId)
    {
        // Returns 0 for a room that has no entry.
        return world.PowerNetwork.RelayDisabledUntil
            .GetValueOrDefault(roomId);
    }

    public static void DisableRelay(
        GameWorld world,
        Guid roomId,
        int durationMinutes,
        string reason)
    {
        // Any existing expiry is overwritten, even a later one. The entry is written before the
        // null check, so an unknown room id still counts as disabled.
        world.PowerNetwork.RelayDisabledUntil[roomId] =
            world.GameMinute + durationMinutes;

        var room = world.FindStructure(roomId);
        if (room is null)
            return;

        world.AddEvent(
            "电力中继",
            $"{GetRelayLabel(room)} {reason}，预计 {durationMinutes / BusTripDurationMinutes} 小时内恢复。",
            GameEventSeverity.Warning);
    }

    public static SiteFloor FindFloor(GameWorld world, PlacedStructure room)
    {
        // Scans every room on every floor and matches by instance id. A room that is not found
        // falls back to SiteFloor.Middle.
        foreach (var (r, floor) in world.Site.AllRooms())
        {
            if (r.InstanceId == room.InstanceId)
                return floor;
        }

        return SiteFloor.Middle;
    }

    public static void TriggerFromScp079(
        GameWorld world,
        PlacedStructure sourceRoom,
        SiteFloor floor)
    {
        // Disables the 3 relays nearest the source room for 360 minutes, then passes both the
        // compromise and the aftermath notices to the CASSIE redundancy system.
        TriggerEmp(world, sourceRoom, floor, relayCount: 3, durationMinutes: DefaultDurationMinutes,
            "电磁脉冲", "SCP-079 网络渗透引发局部电磁脉冲，部分电力中继暂时失效。");
        CassieNodeRedundancySystem.NotifyScp079Compromise(world);
        CassieNodeRedundancySystem.NotifyEmpAftermath(world);
    }

    public static void TriggerFromCiAttack(GameWorld world)
    {
        var anchor = FindCiEmpAnchor(world);
        // Returns with nothing disabled when the site has no rooms at all.
        if (anchor is null)
            return;

        TriggerEmp(world, anchor.Value.Room, anchor.Value.Floor, relayCount: 2, durationMinutes: 180,
            "CI 电磁干扰", "混沌分裂者袭击余波导致部分电力中继暂时失效。");
        CassieNodeRedundancySystem.NotifyEmpAftermath(world);
    }

    public static bool TryTriggerFromMod(
        GameWorld world,
        SiteFloor floor,
        int gridX,
        int gridY,
        int relayCount,
        int durationMinutes)
    {
        var map = world.Site.GetMap(floor);
        // A 1x1 placeholder structure at the given cell. TriggerEmp uses it only to find the
        // center that relay distances are measured from.
        var syntheticAnchor = new PlacedStructure
        {
            DefinitionId = "mod.emp.anchor",
            GridX = gridX,
            GridY = gridY,
            Width = 1,
            Height = 1
        };

        TriggerEmp(world, syntheticAnchor, floor, relayCount, durationMinutes,
            "电磁脉冲", "模组触发的电磁脉冲余波。");
        return true;
    }

    public static void TriggerBusOverloadTrip(
        GameWorld world,
        SiteFloor floor,
        int relayCount)
    {
        var relays = GetRelaysOnFloor(world, floor);
        if (relays.Count == 0)
            return;

        // The seed is the current minute XOR the floor value. The same floor in the same minute
        // therefore always shuffles to the same relays.
        var rng = new Random((int)(world.GameMinute ^ (int)floor));
        var targets = relays
            .OrderBy(_ => rng.Next())
            .Take(relayCount)
            .ToList();

        foreach (var relay in targets)
        {
            // Each tripped relay gets its own Warning event from DisableRelay, and a single
            // Critical summary follows after the loop.
            DisableRelay(world, relay.InstanceId, BusTripDurationMinutes,
                "因备用母线过载跳闸");
        }

        world.AddEvent(
            "备用母线",
            $"{SiteFloorHelper.GetDisplayName(floor)}备用母线过载跳闸，{targets.Count} 处中继暂时断电。",
            GameEventSeverity.Critical);
    }

    private static void TriggerEmp(
        GameWorld world,
        PlacedStructure sourceRoom,
        SiteFloor floor,
        int relayCount,
        int durationMinutes,
        string eventTitle,
        string eventMessage)
    {
        var targets = FindNearestRelays(world, sourceRoom, floor, relayCount);
        if (targets.Count == 0)
        {
            // Fallback when the floor has no usable relay: it takes the first relayCount finished
            // relays across the whole site, in AllRooms order, and ignores distance.
            targets = world.Site.AllRooms()
                .Where(p => p.Item1.DefinitionId == RelayRoomId && !p.Item1.IsUnderConstruction)
                .Take(relayCount)
                .Select(p => p.Item1)
                .ToList();
        }

        foreach (var relay in targets)
        {
            DisableRelay(world, relay.InstanceId, durationMinutes, "受电磁脉冲影响");
        }

        // This Critical event is posted even when no relay was disabled.
        world.AddEvent(eventTitle, eventMessage, GameEventSeverity.Critical);

        // CASSIE announces at most once per 240 game minutes under the "pwr:emp" key. Later EMPs
        // inside that window still disable relays but stay silent.
        if (world.Cassie.IsOnResponseCooldown("pwr:emp", world.GameMinute, 240))
            return;

        world.Cassie.MarkResponseCooldown("pwr:emp", world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "PWR-EMP-01",
            Headline = "紧急通报。",
            Message = $"检测到电磁脉冲余波，{targets.Count} 处电力中继暂时离线，请工程师排查。",
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute,
            HoldSeconds = 7,
            AutonomousAction = "电磁脉冲响应"
        }, "pwr:emp", 240);
    }

    private static (PlacedStructure Room, SiteFloor Floor)? FindCiEmpAnchor(GameWorld world)
    {
        foreach (var floor in SiteFloorHelper.All())
        {
            foreach (var room in world.Site.GetMap(floor).GetRooms())
            {
                // The first room whose definition id contains "gate" or "security", ignoring case,
                // is chosen, searching floors in SiteFloorHelper.All order.
                if (room.DefinitionId.Contains("gate", StringComparison.OrdinalIgnoreCase) ||
                    room.DefinitionId.Contains("security", StringComparison.OrdinalIgnoreCase))
                {
                    return (room, floor);
                }
            }
        }

        var first = world.Site.AllRooms().FirstOrDefault();
        // A default tuple from an empty site has a null room, which becomes a null result.
        return first.Item1 is null ? null : (first.Item1, first.Item2);
    }

    private static List<PlacedStructure> FindNearestRelays(
        GameWorld world,
        PlacedStructure source,
        SiteFloor floor,
        int count)
    {
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, source);

        return GetRelaysOnFloor(world, floor)
            .OrderBy(r =>
            {
                var point = MapEntityHelper.RoomCenter(map, r);
                var dx = point.X - center.X;
                var dy = point.Y - center.Y;
                // Squared distance is enough to rank relays and avoids a square root. For example,
                // offsets (3,4) give 25 and rank ahead of (5,1), which gives 26.
                return dx * dx + dy * dy;
            })
            .Take(count)
            .ToList();
    }

    private static List<PlacedStructure> GetRelaysOnFloor(GameWorld world, SiteFloor floor)
    {
        // Relays still under construction are excluded, so they can never be targeted.
        return world.Site.GetMap(floor).GetRooms()
            .Where(r => r.DefinitionId == RelayRoomId && !r.IsUnderConstruction)
            .ToList();
    }

    private static string GetRelayLabel(PlacedStructure room)
    {
        return $"中继 ({room.GridX},{room.GridY})";
    }
}
