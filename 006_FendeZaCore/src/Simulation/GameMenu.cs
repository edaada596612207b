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
    public static bool ShowScpInCatalog(GameMenu menu, string scpId) =>
        menu.World.IsScpContained(scpId)
        || menu.World.ScpEntities.Any(e => e.ScpDefinitionId == scpId)
        || menu.World.PendingScpIds.Contains(scpId)
        || menu.World.IsScpReported(scpId);
}
