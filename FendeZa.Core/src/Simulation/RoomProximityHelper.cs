/*
 * Measures staff-to-room and room-to-room distances. The staff distance is Euclidean, runs from
 * the person's position to the room centre and applies only on a shared floor. The room distance
 * counts grid steps between two structures.
 */
using FendeZa.Core.Build;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 异常朝向某房间时，判断玩家是否在「切片自己所在楼层」上看得见。
/// <para>刻意<b>不扫描</b>同网格上其它楼层：否则会出现「玩家在 −1 观察站、SCP 在 F1 航站」时仍被判定可见，
/// 等光污染倒计时到点自动越界。已登记的越层可见见
/// <see cref="FendeZa.Core.Containment.CrossFloorObservationSystem"/>。</para>
/// </summary>
internal static class RoomProximityHelper
{
    public static float DistanceToRoom(GameWorld world, Personnel.StaffMember person, PlacedStructure room)
    {
        var roomFloor = world.GetStructureFloor(room.InstanceId);
        // Different floors return the 9999 sentinel, so any nearby-range check treats the room as
        // unreachable.
        if (person.Floor != roomFloor)
            return 9999f;

        var map = world.Site.GetMap(roomFloor);
        var center = MapEntityHelper.RoomCenter(map, room);
        float dx = person.PosX - center.X;
        float dy = person.PosY - center.Y;
        return MathF.Sqrt(dx * dx + dy * dy);
    }

    public static int ManhattanGridDistance(PlacedStructure a, PlacedStructure b)
    {
        // Floor is ignored here. For example, (2,3) to (5,1) gives 3 + 2 = 5.
        return Math.Abs(a.GridX - b.GridX) + Math.Abs(a.GridY - b.GridY);
    }
}
