/*
 * Orders enabled mods with Kahn's algorithm. Each enabled dependency or LoadAfter target becomes
 * an edge from that target to the dependent mod, and a mod is emitted once every predecessor has
 * been emitted. Mods that never become ready are left out of the returned list; instead they are
 * recorded in the report as errors and blocked.
 */
namespace FendeZa.Core.Modding;

/// <summary>
/// 依依赖 + LoadAfter 拓扑排序；并列时按 <paramref name="loadOrderById"/>（来自 mods.json）稳定排序。
/// </summary>
public static class ModLoadOrderResolver
{
    public static IReadOnlyList<ModManifest> Resolve(
        IReadOnlyList<ModManifest> enabledMods,
        IReadOnlyDictionary<string, int> loadOrderById,
        ModConflictReport report)
    {
        var byId = enabledMods.Select(m => m.Id).ToHashSet(StringComparer.Ordinal);
        // ToDictionary throws if two enabled manifests share an Id.
        var manifestById = enabledMods.ToDictionary(m => m.Id, StringComparer.Ordinal);
        var inDegree = byId.ToDictionary(id => id, _ => 0, StringComparer.Ordinal);
        var edges = new Dictionary<string, List<string>>(StringComparer.Ordinal);

        foreach (var id in byId)
            edges[id] = new List<string>();

        foreach (var mod in enabledMods)
        {
            // Targets that are not enabled add no edge. An id listed in both Dependencies and
            // LoadAfter adds two edges, and the two matching decrements later cancel them. A mod
            // naming itself never reaches in-degree zero.
            var afters = mod.Dependencies
                .Concat(mod.LoadAfter)
                .Where(byId.Contains);

            foreach (var after in afters)
            {
                edges[after].Add(mod.Id);
                inDegree[mod.Id]++;
            }
        }

        // Priority is the tuple (load order, id), and mods missing from loadOrderById use 0. For
        // example, with A at order 2, B at order 1 and C at order 0 depending on B, the queue
        // starts with A and B. B comes out first, and that releases C. C at 0 beats A at 2, so the
        // result is B, C, A.
        var queue = new PriorityQueue<string, (int Order, string Id)>();
        foreach (var id in byId)
        {
            if (inDegree[id] == 0)
                queue.Enqueue(id, (loadOrderById.GetValueOrDefault(id, 0), id));
        }

        var ordered = new List<ModManifest>();
        while (queue.Count > 0)
        {
            var id = queue.Dequeue();
            ordered.Add(manifestById[id]);

            foreach (var next in edges[id])
            {
                inDegree[next]--;
                if (inDegree[next] == 0)
                    queue.Enqueue(next, (loadOrderById.GetValueOrDefault(next, 0), next));
            }
        }

        // Leftovers include mods inside a cycle and also every mod that depends on one, directly
        // or through others.
        if (ordered.Count != enabledMods.Count)
        {
            foreach (var manifest in enabledMods)
            {
                if (ordered.Any(m => m.Id == manifest.Id))
                    continue;

                report.Entries.Add(new ModConflictEntry(
                    Declarative.ModContentKind.ModId,
                    manifest.Id,
                    manifest.Id,
                    null,
                    ModConflictSeverity.Error,
                    $"模组 '{manifest.Id}' 参与循环依赖或无效 loadAfter/dependencies 链。"));
                report.BlockedModIds.Add(manifest.Id);
            }
        }

        return ordered;
    }
}
