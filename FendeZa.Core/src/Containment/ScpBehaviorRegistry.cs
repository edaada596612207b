/*
 * Holds IScpBehavior instances keyed by ScpId. Register throws on a duplicate id, and Get returns
 * null for unknown ids. Unregister and Clear remove entries, which lets a cleared id be registered
 * again.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Containment;

/// <summary>SCP 行为注册表。</summary>
public sealed class ScpBehaviorRegistry
{
    private readonly Dictionary<string, IScpBehavior> _behaviors = new();

    public IReadOnlyDictionary<string, IScpBehavior> All => _behaviors;

    public void Register(IScpBehavior behavior)
    {
        if (_behaviors.ContainsKey(behavior.ScpId))
            throw new InvalidOperationException($"SCP 行为已注册: {behavior.ScpId}");
        _behaviors[behavior.ScpId] = behavior;
    }

    public IScpBehavior? Get(string scpId) =>
        _behaviors.TryGetValue(scpId, out var b) ? b : null;

    public void Unregister(string scpId) => _behaviors.Remove(scpId);

    public void Clear() => _behaviors.Clear();
}
