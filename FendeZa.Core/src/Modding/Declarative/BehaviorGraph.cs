/*
 * Plain data types for declarative per-SCP state machines. A definition holds named states, each
 * with entry actions and tick transitions, and an instance state tracks one graph's live position
 * in one room. A save form persists that position, with actions and conditions kept as loose
 * string-to-object maps. The save form has no PreviousState, so that value does not survive a
 * save.
 */
namespace FendeZa.Core.Modding.Declarative;

public sealed class BehaviorGraphStateDefinition
{
    public List<Dictionary<string, object?>> OnEnter { get; init; } = [];
    public List<BehaviorGraphTransitionDefinition> OnTick { get; init; } = [];
}

public sealed class BehaviorGraphTransitionDefinition
{
    public Dictionary<string, object?> When { get; init; } = [];
    public List<Dictionary<string, object?>> Do { get; init; } = [];
}

public sealed class BehaviorGraphDefinition
{
    public required string ScpId { get; init; }
    public required string InitialState { get; init; }
    public Dictionary<string, BehaviorGraphStateDefinition> States { get; init; } = new(StringComparer.Ordinal);
    public List<Dictionary<string, object?>> OnBreach { get; init; } = [];
}

public sealed class BehaviorGraphInstanceState
{
    public required string ScpId { get; init; }
    public required Guid RoomId { get; init; }
    /// <summary>
    /// Must match the key BehaviorGraphRuntime builds: the N format prints the Guid as 32 hex
    /// digits without hyphens, followed by a colon and the SCP id.
    /// </summary>
    public string Key => $"{RoomId:N}:{ScpId}";
    public string State { get; set; } = "";
    public int TicksInState { get; set; }
    public string? PreviousState { get; set; }
    public Dictionary<string, int> Vars { get; } = new(StringComparer.Ordinal);
}

public sealed class BehaviorGraphInstanceStateSave
{
    public required string ScpId { get; init; }
    public required Guid RoomId { get; init; }
    public required string State { get; init; }
    public int TicksInState { get; init; }
    public Dictionary<string, int> Vars { get; init; } = new(StringComparer.Ordinal);
}
