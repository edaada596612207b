/*
 * Holds loaded event package definitions by id, compared case-sensitively. Register refuses
 * duplicate ids by throwing InvalidOperationException instead of overwriting. UnregisterMod
 * removes every package whose ModId equals the given id and returns how many were removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeZa.Core.Modding.Declarative;

/// <summary>已加载事件包的注册中心（ID → 定义）。</summary>
public sealed class EventPackageRegistry
{
    private readonly Dictionary<string, EventPackageDefinition> _packages
        = new(StringComparer.Ordinal);

    public IReadOnlyCollection<EventPackageDefinition> All => _packages.Values;

    public void Register(EventPackageDefinition package)
    {
        if (_packages.ContainsKey(package.Id))
            throw new InvalidOperationException($"事件包 ID 已存在: {package.Id}");
        _packages[package.Id] = package;
    }

    public bool TryGet(string id, out EventPackageDefinition package) =>
        _packages.TryGetValue(id, out package!);

    public void Unregister(string id) => _packages.Remove(id);

    /// <summary>移除由指定模组装载的所有事件包。</summary>
    public int UnregisterMod(string modId)
    {
        // Keys are copied into a list first, because removing entries while enumerating the
        // dictionary would throw.
        var remove = _packages.Where(kv => kv.Value.ModId == modId).Select(kv => kv.Key).ToList();
        foreach (var k in remove)
            _packages.Remove(k);
        return remove.Count;
    }

    public void Clear() => _packages.Clear();
}
