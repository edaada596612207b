/*
 * Keeps BehaviorGraphInstanceState objects in the world's BehaviorGraphStates map, keyed by room
 * Guid and SCP id, and converts them to and from save records.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Modding.Declarative;

public static class BehaviorGraphRuntime
{
    /// <summary>
    /// Returns the stored instance when one exists, so initialState only takes effect on first
    /// creation; a new instance starts with TicksInState 0 and no vars.
    /// </summary>
    public static BehaviorGraphInstanceState GetOrCreate(GameWorld world, PlacedStructure room, string scpId, string initialState)
    {
        var key = $"{room.InstanceId:N}:{scpId}";
        if (world.BehaviorGraphStates.TryGetValue(key, out var existing))
        {
            return existing;
        }

        var state = new BehaviorGraphInstanceState { ScpId = scpId, RoomId = room.InstanceId, State = initialState };
        world.BehaviorGraphStates[key] = state;
        return state;
    }

    public static void Restore(GameWorld world, IEnumerable<BehaviorGraphInstanceStateSave> saves)
    {
        // Clearing first makes a restore a full replacement; if two saves share a room and SCP id,
        // the later one overwrites the earlier.
        world.BehaviorGraphStates.Clear();
        foreach (var save in saves)
        {
            var key = $"{save.RoomId:N}:{save.ScpId}";
            var state = new BehaviorGraphInstanceState
            {
                ScpId = save.ScpId,
                RoomId = save.RoomId,
                State = save.State,
                TicksInState = save.TicksInState
            };
            foreach (var (k, v) in save.Vars)
            {
                state.Vars[k] = v;
            }

            world.BehaviorGraphStates[key] = state;
        }
    }

    /// <summary>
    /// Vars is copied into a new dictionary so later changes to live state do not alter an exported
    /// save.
    /// </summary>
    public static List<BehaviorGraphInstanceStateSave> Export(GameWorld world) =>
        world.BehaviorGraphStates.Values.Select(s => new BehaviorGraphInstanceStateSave
        {
            ScpId = s.ScpId,
            RoomId = s.RoomId,
            State = s.State,
            TicksInState = s.TicksInState,
            Vars = new Dictionary<string, int>(s.Vars, StringComparer.Ordinal)
        }).ToList();
}
