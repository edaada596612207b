/*
 * Stores containment measures keyed by Id with ordinal comparison, and registering an existing Id
 * replaces the earlier definition. UnregisterMod collects the matching keys into a list before
 * removing them, because the dictionary can't be changed while it is being enumerated, and it
 * returns how many were removed.
 */
namespace FendeZa.Core.Containment;

/// <summary>
/// 收容措施注册表；可按 MOD 批量注销。
/// </summary>
public sealed class ContainmentMeasureRegistry
{
    private readonly Dictionary<string, ContainmentMeasureDefinition> _byId =
        new(StringComparer.Ordinal);

    public void Register(ContainmentMeasureDefinition measure)
    {
        _byId[measure.Id] = measure;
    }

    public void Unregister(string id) => _byId.Remove(id);

    public int UnregisterMod(string modId)
    {
        var removed = _byId
            .Where(kv => kv.Value.ModId == modId)
            .Select(kv => kv.Key)
            .ToList();
        foreach (var id in removed) _byId.Remove(id);
        return removed.Count;
    }

    public ContainmentMeasureDefinition? Get(string id) =>
        _byId.TryGetValue(id, out var m) ? m : null;

    /// <summary>
    /// Scans every stored measure on each call.
    /// </summary>
    public IEnumerable<ContainmentMeasureDefinition> GetForScp(string scpId) =>
        _byId.Values.Where(m => m.ScpId == scpId);

    public IEnumerable<ContainmentMeasureDefinition> All => _byId.Values;
}
