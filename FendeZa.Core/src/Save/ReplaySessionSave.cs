/*
 * Records replay sessions as metadata plus a before list and an after list of map snapshots.
 * Capture reads a GameWorld once, taking the game time, the memetic breach state, every room with
 * its floor, each loose SCP entity, and the flesh corridor cells parsed from their string keys.
 * Enum values are stored by name, so the snapshots hold only strings and numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Save;

public sealed class ReplaySessionMeta
{
    public string Id { get; set; } = "";
    public string ScpId { get; set; } = "";
    public int GameDay { get; set; }
    /// <summary>
    /// The initializer runs at construction; a deserialized value replaces it when present.
    /// </summary>
    public DateTime RecordedAtUtc { get; set; } = DateTime.UtcNow;
    public string RoomLabel { get; set; }
}

public sealed class ReplaySession
{
    public ReplaySessionMeta Meta { get; set; } = new();
    public List<MapReplaySnapshot> BeforeFrames { get; set; } = new();
    public List<MapReplaySnapshot> AfterFrames { get; set; } = new();
}

public sealed class MapReplayRoomSnapshot
{
    public Guid InstanceId { get; set; }
    public string Floor { get; set; } = "Middle";
    public int GridX { get; set; }
    public int GridY { get; set; }
    public string AssignedScpId { get; set; }
    public string ContainmentStatus { get; set; } = "Normal";
}

public sealed class MapReplayLooseSnapshot
{
    public string ScpDefinitionId { get; set; } = "";
    public string Floor { get; set; } = "Middle";
    public float PosX { get; set; }
    public float PosY { get; set; }
}

public sealed class MapReplayFleshCellSnapshot
{
    public string Floor { get; set; } = "Middle";
    public int X { get; set; }
    public int Y { get; set; }
}

public sealed class MapReplaySnapshot
{
    public long GameMinute { get; set; }
    public int GameDay { get; set; }
    /// <summary>
    /// Null when Capture is called without a trigger id.
    /// </summary>
    public string? TriggerScpId { get; set; }
    public bool MemeticBreachActive { get; set; }
    public string? MemeticScpId { get; set; }
    public List<MapReplayRoomSnapshot> Rooms { get; set; } = new();
    public List<MapReplayLooseSnapshot> LooseEntities { get; set; } = new();
    public List<MapReplayFleshCellSnapshot> FleshCells { get; set; } = new();

    public static MapReplaySnapshot Capture(GameWorld world, string? triggerScpId = null)
    {
        var snap = new MapReplaySnapshot
        {
            GameMinute = world.GameMinute,
            GameDay = world.GameDay,
            TriggerScpId = triggerScpId,
            MemeticBreachActive = world.MemeticBreach.IsActive,
            MemeticScpId = world.MemeticBreach.ActiveScpId
        };

        // Every room is recorded with its floor name, grid position, assigned id and containment
        // status.
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            snap.Rooms.Add(new MapReplayRoomSnapshot
            {
                InstanceId = room.InstanceId,
                Floor = floor.ToString(),
                GridX = room.GridX,
                GridY = room.GridY,
                AssignedScpId = room.AssignedScpId,
                ContainmentStatus = room.ContainmentStatus.ToString()
            });
        }

        // Only entities flagged loose are recorded.
        foreach (var entity in world.ScpEntities.Where(e => e.IsLoose))
        {
            snap.LooseEntities.Add(new MapReplayLooseSnapshot
            {
                ScpDefinitionId = entity.ScpDefinitionId,
                Floor = entity.Floor.ToString(),
                PosX = entity.PosX,
                PosY = entity.PosY
            });
        }

        // Only the keys are read; each cell's value is ignored.
        foreach (var (key, _) in world.FleshCorridorCells)
        {
            // A key such as "1:4:7" becomes floor 1, X 4, Y 7. A key that is not three integers is
            // skipped. A floor number not defined in SiteFloor is stored as "Middle".
            var parts = key.Split(':');
            if (parts.Length == 3 && int.TryParse(parts[0], out var f)
                && int.TryParse(parts[1], out var x) && int.TryParse(parts[2], out var y))
            {
                snap.FleshCells.Add(new MapReplayFleshCellSnapshot
                {
                    Floor = Enum.IsDefined(typeof(SiteFloor), f) ? ((SiteFloor)f).ToString() : "Middle",
                    X = x,
                    Y = y
                });
            }
        }

        return snap;
    }
}
