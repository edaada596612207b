/*
 * Keeps per-kind ownership of content ids so that the first mod to register an id keeps it.
 * TryRegister runs the registration callback only when the id is free or already owned by the same
 * mod; otherwise it logs a conflict. UnregisterMod walks the same ownership records to remove a
 * mod's content from the world's registries.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Modding.Declarative;

public sealed class ModRegistrationTracker
{
    /// <summary>
    /// When null, conflicts are still refused but not reported.
    /// </summary>
    public ModConflictReport? ActiveReport { get; set; }

    private readonly Dictionary<ModContentKind, Dictionary<string, string>> _owners = new();

    /// <summary>
    /// Example: mod a owns Room lab; mod b's attempt returns false with an Error entry, while a's
    /// second attempt runs the callback again and returns true.
    /// </summary>
    public bool TryRegister(string modId, ModContentKind kind, string contentId, Action register)
    {
        var map = GetMap(kind);
        if (map.TryGetValue(contentId, out var existingOwner)
            && !string.Equals(existingOwner, modId, StringComparison.Ordinal))
        {
            ActiveReport?.Entries.Add(new ModConflictEntry(
                kind, contentId, existingOwner, modId, ModConflictSeverity.Error,
                $"{kind} ID '{contentId}' 已被模组 '{existingOwner}' 占用，'{modId}' 跳过注册。"));
            return false;
        }

        // The callback runs before the owner is recorded, so a throwing callback leaves no
        // ownership and the exception reaches the caller.
        register();
        map[contentId] = modId;
        return true;
    }

    /// <summary>
    /// Records ownership with no callback and no conflict check, replacing any existing owner.
    /// </summary>
    public void RegisterOwnership(string modId, ModContentKind kind, string contentId)
    {
        GetMap(kind)[contentId] = modId;
    }

    public string? GetOwner(ModContentKind kind, string contentId)
        => GetMap(kind).TryGetValue(contentId, out var owner) ? owner : null;

    public IEnumerable<(ModContentKind Kind, string ContentId)> GetModContent(string modId)
        => _owners.SelectMany(pair => pair.Value
                .Where(entry => entry.Value == modId)
                .Select(entry => (pair.Key, entry.Key)));

    public void UnregisterMod(string modId, GameWorld world)
    {
        // ToList snapshots the pairs first, since the loop removes entries from the maps being
        // enumerated.
        foreach (var (kind, contentId) in GetModContent(modId).ToList())
        {
            switch (kind)
            {
                case ModContentKind.Room:
                    world.RoomRegistry.UnregisterRoom(contentId);
                    break;
                case ModContentKind.Corridor:
                    world.RoomRegistry.UnregisterCorridor(contentId);
                    break;
                case ModContentKind.Scp:
                    world.ScpRegistry.Unregister(contentId);
                    break;
                case ModContentKind.Tech:
                    world.TechRegistry.Unregister(contentId);
                    break;
                case ModContentKind.Event:
                    world.EventRegistry.Unregister(contentId);
                    break;
                case ModContentKind.EventPackage:
                    world.EventPackageRegistry.Unregister(contentId);
                    world.EventPackageStates.Remove(contentId);
                    break;
                case ModContentKind.ScpBehavior:
                    world.ScpBehaviors.Unregister(contentId);
                    break;
                case ModContentKind.ContainmentMeasure:
                    world.ContainmentMeasures.Unregister(contentId);
                    break;
                // Locale removal goes by mod id, dropping all of the mod's locale keys in one
                // call.
                case ModContentKind.Locale:
                    world.LocaleRegistry.UnregisterMod(modId);
                    break;
            }

            _owners[kind].Remove(contentId);
        }
    }

    /// <summary>
    /// Forgets ownership only; world registries keep their content.
    /// </summary>
    public void Clear() => _owners.Clear();

    private Dictionary<string, string> GetMap(ModContentKind kind)
    {
        if (!_owners.TryGetValue(kind, out var map))
        {
            map = new Dictionary<string, string>(StringComparer.Ordinal);
            _owners[kind] = map;
        }

        return map;
    }
}
