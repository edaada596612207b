/*
 * Announces once per link group when that group first spans three distinct floors, through a
 * CASSIE broadcast and a game event. The world's set of announced groups makes each group fire
 * only once.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>新竖井通高连通首次播报。</summary>
public static class VerticalLinkAnnounceSystem
{
    public static void OnConnectorPlaced(GameWorld world, PlacedStructure structure)
    {
        if (structure.LinkGroupId is not { } groupId)
            return;

        if (world.AnnouncedVerticalLinkGroups.Contains(groupId))
            return;

        var floors = VerticalConnectorSystem.GetLinkedConnectors(world, groupId)
            .Select(p => p.Floor)
            .Distinct()
            .OrderBy(f => f)
            .ToList();

        // Returns without marking the group, so the check runs again on the next placement in the
        // same group.
        if (floors.Count < 3)
            return;

        // The group is marked before enqueuing, so later placements in this group stay silent.
        world.AnnouncedVerticalLinkGroups.Add(groupId);

        var def = world.RoomRegistry.GetRoom(structure.DefinitionId);
        var typeLabel = VerticalConnectorSystem.IsStairwell(def) ? "楼梯竖井" :
            VerticalConnectorSystem.IsElevator(def) ? "电梯竖井" : "垂直通道";
        // Floors were sorted, so the labels appear in enum order joined by dashes.
        var floorLabels = string.Join("—", floors.Select(SiteFloorHelper.GetDisplayName));

        // Passes a key built from the group id in N format alongside the announcement.
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "ACT-VL-01",
            Headline = "通知。",
            Message = $"{typeLabel} 已完成三层连通（{floorLabels}），垂直交通网络就绪。",
            Priority = CassiePriority.Attention,
            GameMinute = world.GameMinute,
            HoldSeconds = 6f,
            AutonomousAction = "竖井三层连通"
        }, $"act:vertlink:{groupId:N}", 10080);

        world.AddEvent(
            "竖井连通",
            $"{typeLabel} 已贯通 {floorLabels}。",
            GameEventSeverity.Info);
    }
}
