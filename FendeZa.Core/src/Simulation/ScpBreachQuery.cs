/*
 * Sorts the world's breach state into loose map entities that roam and breached rooms whose
 * contained object has failed in place. An entity roams when it is loose and its definition is
 * missing or of the Entity kind. The game-over subset also drops horde minions. The Where queries
 * are lazy, so every count or check enumerates the world again when it is called.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Derived breach semantics.
/// </summary>
public static class ScpBreachQuery
{
    public static IEnumerable<ScpMapEntity> GetRoamingEntities(GameWorld world)
    {
        return world.ScpEntities.Where(e =>
        {
            if (!e.IsLoose) return false;
            var def = world.ScpRegistry.Get(e.ScpDefinitionId);
            // An entity whose id has no registered definition still counts as roaming.
            return def is null || def.EntityKind == ScpEntityKind.Entity;
        });
    }

    public static IEnumerable<ScpMapEntity> GetGameOverLooseEntities(GameWorld world)
    {
        return GetRoamingEntities(world).Where(e =>
        {
            var def = world.ScpRegistry.Get(e.ScpDefinitionId);
            // Entities without a definition are kept here too.
            return def is null || !def.BehaviorFlags.HasFlag(ScpBehaviorFlags.HordeMinion);
        });
    }

    public static int CountGameOverLooseEntities(GameWorld world) =>
        GetGameOverLooseEntities(world).Count();

    public static IEnumerable<PlacedStructure> GetInPlaceFailures(GameWorld world)
    {
        // Tests the recorded failure kind but never looks up the definition, unlike
        // IsObjectFailureRoom.
        return world.GetAllRooms().Where(r =>
            r.ContainmentStatus == ContainmentStatus.Breach &&
            !string.IsNullOrEmpty(r.AssignedScpId) &&
            r.ObjectFailureKind != ObjectFailureKind.None);
    }

    public static bool HasEntityBreachEmergency(GameWorld world) =>
        GetRoamingEntities(world).Any();

    public static bool HasObjectFailure(GameWorld world) =>
        GetInPlaceFailures(world).Any();

    /// <summary>
    /// Rooms are scanned only when no roaming entity is found.
    /// </summary>
    public static bool HasAnyContainmentEmergency(GameWorld world) =>
        HasEntityBreachEmergency(world) || HasObjectFailure(world);

    public static int CountRoamingEntities(GameWorld world) =>
        GetRoamingEntities(world).Count();

    public static int CountInPlaceFailures(GameWorld world) =>
        GetInPlaceFailures(world).Count();

    public static bool IsObjectFailureRoom(GameWorld world, PlacedStructure room)
    {
        if (room.ContainmentStatus != ContainmentStatus.Breach) return false;
        if (string.IsNullOrEmpty(room.AssignedScpId)) return false;
        var def = world.ScpRegistry.Get(room.AssignedScpId);
        // A room whose assigned id has no registered definition is not an object-failure room.
        return def is not null && ScpBreachSemantics.IsInPlaceFailure(def);
    }

    public static bool IsRecoverableObjectFailure(GameWorld world, PlacedStructure room) =>
        IsObjectFailureRoom(world, room) && room.ObjectFailureKind != ObjectFailureKind.None;
}
