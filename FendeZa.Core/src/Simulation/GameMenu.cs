namespace FendeZa.Core.Simulation;

/// <summary>
/// What the in-game menus may list of the world: only what the site has come to know of. A new
/// game knows SCP-999 alone (ScpReportSystem.InitializeNewGame); the rest of the registry comes
/// into the menus as it is reported, transferred or housed.
/// </summary>
public sealed class GameMenu
{
    public GameMenu(GameWorld world) => World = world;

    public GameWorld World { get; }
}

public static class GameMenuFilter
{
    /// <summary>
    /// The containment catalog lists an SCP that is housed in a room, on the map, pending transfer
    /// or reported; an unreported registry entry stays out of it.
    /// </summary>
    public static bool ShowScpInCatalog(GameMenu menu, string scpId)
    {
        var world = menu.World;
        if (world.GetAllRooms().Any(r => r.AssignedScpId == scpId)) return true;
        if (world.ScpEntities.Any(e => e.ScpDefinitionId == scpId)) return true;
        if (world.PendingScpIds.Contains(scpId)) return true;
        // Rooms, entities and pending transfers are checked before the report system, so any of
        // them keeps the SCP listed even if the report is withdrawn.
        return ScpReportSystem.IsReported(world, scpId);
    }
}
