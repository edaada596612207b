/*
 * Holds the inputs a declarative script condition or effect is evaluated against: world, random
 * source, mod id, and optional room, graph, package and event-cooldown details. Only PackageState
 * and PackageId can change after creation.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Modding.Declarative;

/// <summary>
///     脚本评估上下文
/// </summary>
public sealed class ScriptEvaluationContext
{
    public required GameWorld World { get; init; }
    public required Random Rng { get; init; }
    public int DeltaMinutes { get; init; }
    public string? ModId { get; init; }
    public PlacedStructure? Room { get; init; }
    public string? ScpId { get; init; }
    public BehaviorGraphInstanceState? GraphState { get; init; }
    public EventPackageInstanceState? PackageState { get; set; }
    public string? PackageId { get; set; }

    // 事件脚本相关
    public string? EventId { get; init; }
    public int CooldownMinutes { get; init; }
    public bool OncePerDay { get; init; }
}
