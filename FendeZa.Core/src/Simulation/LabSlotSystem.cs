/*
 * Limits how many lab rooms may be placed: two, or three once the lab3 tech is unlocked. It counts
 * concurrent research slots as primary research centers plus labs, and builds the slot label from
 * the active count.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>并行研究槽位与第三座实验室解锁矩阵。</summary>
public static class LabSlotSystem
{
    public const string Lab3TechId = "tech.research.lab3";
    /// <summary>
    /// Read only by MeetsLab3AuditGate; the build limit here does not consult it.
    /// </summary>
    public const int MinAuditForLab3 = 75;
    private const int DefaultMaxLabs = 2;
    private const int ExpandedMaxLabs = 3;

    public static bool HasLab3Unlocked(GameWorld world) =>
        world.UnlockedTechs.Contains(Lab3TechId);

    public static int GetMaxLabBuildCount(GameWorld world) =>
        HasLab3Unlocked(world) ? ExpandedMaxLabs : DefaultMaxLabs;

    public static int GetMaxConcurrentResearch(GameWorld world) =>
        ResearchVisibility.CountPrimaryCenters(world) + ResearchVisibility.CountLabs(world);

    public static bool MeetsLab3AuditGate(GameWorld world) =>
        world.SiteAuditRating >= MinAuditForLab3;

    /// <summary>
    /// Only the lab definition is limited, and any other room is allowed. Example: with 2 labs
    /// placed and no lab3 tech, the build is refused and the message names the expansion research;
    /// once the tech is unlocked, the limit is 3.
    /// </summary>
    public static (bool Allowed, string? Reason) CheckLabBuildLimit(GameWorld world, RoomDefinition room)
    {
        if (room.Id != "room.research.lab")
            return (true, null);

        var placed = BuildAvailability.CountPlaced(world, room.Id);
        var max = GetMaxLabBuildCount(world);
        if (placed >= max)
        {
            if (max < ExpandedMaxLabs)
                return (false, $"全站仅可建造 {max} 个{room.Name}。研究「深层科研实验室扩建」可解锁第三座。");
            return (false, $"全站仅可建造 {max} 个{room.Name}。");
        }

        return (true, null);
    }

    public static string GetSlotStatusLabel(GameWorld world)
    {
        var active = ResearchVisibility.GetActiveResearchCount(world);
        var max = GetMaxConcurrentResearch(world);
        return $"并行槽位 {active}/{max}";
    }
}
