/*
 * Decides whether a photic isolation room is actually isolated, and turns that into a breach-risk
 * multiplier for the room. A room counts as photic through its tag or one of two definition ids.
 * It is isolated when it is powered and, if an SCP is assigned, all of that SCP's containment
 * measures are active.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

/// <summary>
/// (#2919) 避光隔离室。未实施避光的避光室会提高其中 SCP 的突破风险。
/// </summary>
public static class PhoticIsolationSystem
{
    public const string PhoticRoomId = "room.containment.photic";

    public static bool IsPhoticRoom(RoomDefinition? def)
        => def is not null
           && (def.Tags.HasFlag(RoomTags.PhoticIsolation) || def.Id == PhoticRoomId || def.Id == "room.containment.scp-205");

    /// <summary>避光室已通电且收容措施全部生效 → 已实施避光。</summary>
    public static bool IsPhoticIsolated(GameWorld world, PlacedStructure room)
    {
        if (!IsPhoticRoom(world.RoomRegistry.GetRoom(room.DefinitionId)))
            return false;
        if (!room.Powered)
            return false;

        // With no SCP assigned, a powered photic room counts as isolated.
        if (!string.IsNullOrEmpty(room.AssignedScpId)
            && !ContainmentMeasureHelper.AreAllMeasuresActive(world, room, room.AssignedScpId))
        {
            return false;
        }

        return true; // 仓位没挂牌（还未分配 SCP）时按已避光算
    }

    /// <summary>
    /// (#2919) 未实施避光 → 突破风险翻倍；房间断电时为三倍。
    /// </summary>
    public static float GetBreachRiskMultiplier(GameWorld world, PlacedStructure room)
    {
        // Rooms that are not photic never count as isolated, so they also get 2 or 3.
        if (IsPhoticIsolated(world, room))
            return 1f;
        // An unpowered room always fails isolation and gets the highest multiplier.
        if (!room.Powered)
            return 3f;
        return 2f;
    }
}
