/*
 * Answers dependency questions about research nodes: direct and transitive prerequisites or
 * dependents, per-prerequisite unlock status for display, the reason a node with met prerequisites
 * still cannot start, and whether a node has a prerequisite in another category. Forward and
 * backward adjacency maps are built lazily from the registry on the first graph query and kept in
 * static fields. Later queries reuse them even if the registry changes, until InvalidateCache is
 * called. The status and cross-category helpers read prerequisite IDs straight from the node and
 * the registry, so they do not depend on the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Research;

/// <summary>
/// 课题依赖关系图 — 基于 TechRegistry 的正向/反向查询。
/// 游戏运行时零网络请求。
/// </summary>
public static class ResearchDependencyGraph
{
    /// <summary>
    /// Both maps are built together by EnsureBuilt and cleared together, so a non-null _forward
    /// implies _backward is ready as well.
    /// </summary>
    private static Dictionary<string, List<string>>? _forward;  // prerequisite → dependents
    private static Dictionary<string, List<string>>? _backward; // dependent → prerequisites

    /// <summary>清除缓存（MOD 加载后调用）。</summary>
    public static void InvalidateCache()
    {
        // The next query after this rebuilds both maps from whatever registry is passed in.
        _forward = null;
        _backward = null;
    }

    /// <summary>直接前置课题 ID 列表。</summary>
    public static IReadOnlyList<string> GetDirectPrerequisites(GameWorld world, string techId)
    {
        EnsureBuilt(world.TechRegistry);
        // The cached list itself is returned behind a read-only interface. An ID the registry has
        // never seen gets an empty collection instead of an error.
        return _backward!.TryGetValue(techId, out var list) ? list : [];
    }

    /// <summary>直接后继课题 ID 列表。</summary>
    public static IReadOnlyList<string> GetDirectDependents(GameWorld world, string techId)
    {
        EnsureBuilt(world.TechRegistry);
        return _forward!.TryGetValue(techId, out var list) ? list : [];
    }

    /// <summary>递归获取所有前置课题 ID（传递闭包）。</summary>
    public static HashSet<string> GetAncestors(GameWorld world, string techId)
    {
        EnsureBuilt(world.TechRegistry);
        // Breadth-first walk. A node already in result is not expanded again, so shared ancestors
        // (diamonds) are visited once and a cycle cannot loop forever. In a cycle the starting ID
        // itself can end up in the result.
        var result = new HashSet<string>(StringComparer.Ordinal);
        var queue = new Queue<string>();
        foreach (var pre in GetDirectPrerequisites(world, techId))
            queue.Enqueue(pre);
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            if (!result.Add(current)) continue;
            foreach (var pre in GetDirectPrerequisites(world, current))
                queue.Enqueue(pre);
        }
        return result;
    }

    /// <summary>递归获取所有后继课题 ID（传递闭包）。</summary>
    public static HashSet<string> GetDescendants(GameWorld world, string techId)
    {
        EnsureBuilt(world.TechRegistry);
        // Same walk as GetAncestors over the forward map. For the silo nodes this reaches
        // "tech.warhead.o5_protocol".
        var result = new HashSet<string>(StringComparer.Ordinal);
        var queue = new Queue<string>();
        foreach (var dep in GetDirectDependents(world, techId))
            queue.Enqueue(dep);
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            if (!result.Add(current)) continue;
            foreach (var dep in GetDirectDependents(world, current))
                queue.Enqueue(dep);
        }
        return result;
    }

    /// <summary>获取每个直接前置课题的解锁状态。</summary>
    public static IReadOnlyList<PrerequisiteEntry> GetPrerequisiteEntries(GameWorld world, TechDefinition node)
    {
        // The unlock state is computed fresh on every call, because it changes as research
        // completes.
        var registry = world.TechRegistry;
        var entries = new List<PrerequisiteEntry>();

        foreach (var preId in node.GetPrerequisiteIds())
        {
            var preNode = registry.Get(preId);
            if (preNode is null)
            {
                // A prerequisite ID with no registered node is shown by its raw ID and counted as
                // Missing.
                entries.Add(new PrerequisiteEntry(preId, preId, PrerequisiteStatus.Missing));
                continue;
            }

            // Example: a classified senior node that is not yet unlocked is reported as Hidden.
            // Once unlocked it becomes Met with its real display name.
            bool unlocked = world.UnlockedTechs.Contains(preId);
            PrerequisiteStatus status;
            // Unlocked wins over redaction, so a finished classified prerequisite is never
            // reported as Hidden.
            if (unlocked)
                status = PrerequisiteStatus.Met;
            else if (ResearchDescriptionResolver.ShouldRedact(world, preNode))
                status = PrerequisiteStatus.Hidden;
            else
                status = PrerequisiteStatus.Missing;

            entries.Add(new PrerequisiteEntry(
                preId,
                ResearchDescriptionResolver.GetDisplayName(world, preNode),
                status));
        }

        return entries;
    }

    /// <summary>前置已满足时的卡点原因简述（复用 ResearchSystem.GetStartFailureReason）。</summary>
    public static string? GetBlockingReason(GameWorld world, TechDefinition node)
    {
        // Null means either "nothing blocks" (already unlocked) or "prerequisites still unmet".
        // Callers show prerequisite status separately through GetPrerequisiteEntries.
        if (world.UnlockedTechs.Contains(node.Id)) return null; // 已解锁无阻塞
        // Only when the dependency chain is satisfied is the start-condition check delegated. Its
        // result, possibly null, is returned unchanged.
        if (ResearchVisibility.ArePrerequisitesMet(world, node))
        {
            // 前置已满足 → 检查其他启动条件
            return ResearchSystem.GetStartFailureReason(world, node);
        }

        return null;
    }

    /// <summary>课题是否有跨分类前置（categoryGraph 边界桥接边）。</summary>
    public static bool HasCrossCategoryPrerequisite(TechDefinition node, TechRegistry registry, string currentCategory)
    {
        foreach (var preId in node.GetPrerequisiteIds())
        {
            var preNode = registry.Get(preId);
            // A prerequisite that is not registered is skipped, so it never counts as a
            // cross-category link. Categories are compared exactly, case-sensitively.
            if (preNode is not null && !string.Equals(preNode.Category, currentCategory, StringComparison.Ordinal))
                return true;
        }
        return false;
    }

    /// <summary>获取首个跨分类前置的名称（供 UI 显示）。</summary>
    public static string? GetFirstCrossCategoryPrerequisiteName(GameWorld world, TechDefinition node, string currentCategory)
    {
        // Same scan as HasCrossCategoryPrerequisite. The name goes through the redaction resolver,
        // so a classified prerequisite may come back masked.
        foreach (var preId in node.GetPrerequisiteIds())
        {
            var preNode = world.TechRegistry.Get(preId);
            if (preNode is not null && !string.Equals(preNode.Category, currentCategory, StringComparison.Ordinal))
                return ResearchDescriptionResolver.GetDisplayName(world, preNode);
        }
        return null;
    }

    /// <summary>
    /// Only the first call after an invalidation does the work. The registry passed on later calls
    /// is ignored while the cache exists.
    /// </summary>
    private static void EnsureBuilt(TechRegistry registry)
    {
        if (_forward is not null) return;

        _forward = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        _backward = new Dictionary<string, List<string>>(StringComparer.Ordinal);

        foreach (var (id, node) in registry.All)
        {
            // Every registered node gets an entry in both maps even with no edges, so leaf nodes
            // and roots return their own empty lists.
            if (!_forward.ContainsKey(id)) _forward[id] = [];
            if (!_backward.ContainsKey(id)) _backward[id] = [];

            foreach (var preId in node.GetPrerequisiteIds())
            {
                // preId → id (forward)
                if (!_backward.TryGetValue(id, out var backList))
                {
                    backList = [];
                    _backward[id] = backList;
                }
                // Contains checks keep a prerequisite listed twice on a node from producing
                // duplicate edges.
                if (!backList.Contains(preId)) backList.Add(preId);

                // A prerequisite ID that is not itself registered still gets a forward entry here.
                // Its dependents can therefore be found even though the node itself is absent.
                if (!_forward.TryGetValue(preId, out var fwdList))
                {
                    fwdList = [];
                    _forward[preId] = fwdList;
                }
                if (!fwdList.Contains(id)) fwdList.Add(id);
            }
        }
    }
}
