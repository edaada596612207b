/*
 * Checks whether rooms holding SCP-1171 have exterior shield coverage and logs a warning once per
 * game day for each room that lacks it. Coverage means a corridor cell in the one-cell ring around
 * the room whose definition has the ExteriorShield tag or the shield corridor id.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class ExteriorShieldSystem
{
    public const string ShieldCorridorId = "corridor.exterior.shield";

    public static bool HasExteriorShieldCoverage(GameWorld world, PlacedStructure room, SiteFloor floor)
    {
        var map = world.Site.GetMap(floor);
        // The loops run from one cell before the room to one cell past it. A 2x2 room at (5,5)
        // scans 4 to 7 on both axes and skips the 4 inner cells, leaving 12 ring cells.
        for (var x = room.GridX - 1; x <= room.GridX + room.Width; x++)
        {
            for (var y = room.GridY - 1; y <= room.GridY + room.Height; y++)
            {
                if (x >= room.GridX && x < room.GridX + room.Width && y >= room.GridY && y < room.GridY + room.Height)
                    continue;
                var cell = map.GetStructureAt(x, y);
                if (cell is null || !cell.IsCorridor)
                    continue;
                var def = world.RoomRegistry.GetCorridor(cell.DefinitionId);
                if (def?.Tags.HasFlag(RoomTags.ExteriorShield) == true ||
                    def?.Id == ShieldCorridorId)
                    return true;
            }
        }

        return false;
    }

    public static void UpdateDaily(GameWorld world)
    {
        // Only runs on steps that end exactly on a day boundary.
        if (world.GameMinute % 1440 != 0)
            return;

        // Rooms on every floor are checked, and each uncovered SCP-1171 room adds its own warning.
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (room.AssignedScpId != "scp-1171")
                continue;
            if (!HasExteriorShieldCoverage(world, room, floor))
                world.AddEvent("外墙屏蔽", "SCP-1171 收容单元缺少外墙屏蔽覆盖，「对面窗内」观察风险上升。", GameEventSeverity.Warning);
        }
    }
}
