/*
 * Runs a paid, timed project that enlarges the middle floor's buildable area in up to two tiers.
 * CanStartExpansion checks, in order: nothing is running, a tier remains, its tech is unlocked, an
 * anchor room stands on the middle floor, and the balance covers the cost. TryStartExpansion then
 * charges and sets the work target. Update adds engineer-minutes from working engineers near the
 * anchor. CompleteExpansion applies the new map level and clears the counters.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>远期可选：中层可建造面积扩建。</summary>
public static class SiteExpansionSystem
{
    /// <summary>
    /// Indexed by the current level, so level 0 starts tier 0. The fields are cost, work in
    /// engineer-minutes, target width and height, and the required tech.
    /// </summary>
    public static readonly SiteExpansionTier[] Tiers =
    [
        new(50000, 7200, 72, 48, "tech.site.expansion"),
        new(80000, 10080, 84, 56, "tech.site.expansion2")
    ];

    /// <summary>
    /// Distance from the anchor room's centre within which an engineer counts.
    /// </summary>
    private const float EngineerProximity = 200f;
    private const int MaxLevel = 2;

    public static bool SupportsSiteExpansion(PlacedStructure room, RoomDefinition def)
    {
        return room.DefinitionId is "room.management.control" or "room.system.cassie"
               || def.Tags.HasFlag(RoomTags.Cassie);
    }

    public static SiteExpansionTier? GetNextTier(GameWorld world)
    {
        // MaxLevel equals the tier count, which keeps the index in range.
        if (world.MiddleExpansionLevel >= MaxLevel)
            return null;
        return Tiers[world.MiddleExpansionLevel];
    }

    /// <summary>
    /// A positive work target is the only in-progress marker, and CompleteExpansion zeroes it.
    /// </summary>
    public static bool IsExpanding(GameWorld world) => world.MiddleExpansionWorkRequired > 0;

    public static (bool Ok, string? Reason) CanStartExpansion(GameWorld world, bool checkBalance = true)
    {
        if (IsExpanding(world))
            return (false, "中层扩建已在进行中。");

        var next = GetNextTier(world);
        if (next == null)
            return (false, "中层可建造面积已达上限。");

        var tier = next.Value;
        if (!world.UnlockedTechs.Contains(tier.UnlockTechId))
            return (false, "需先完成对应扩建科研。");

        if (FindExpansionAnchor(world) == null)
            return (false, "需建造控制室或 C.A.S.S.I.E 中枢。");

        // With checkBalance false, every other condition is tested but money is ignored.
        if (checkBalance && world.Balance < tier.Cost)
            return (false, $"余额不足（需要 ¥{tier.Cost:N0}）。");

        return (true, null);
    }

    public static bool TryStartExpansion(GameWorld world)
    {
        var (ok, reason) = CanStartExpansion(world);
        if (!ok)
        {
            if (reason != null)
                world.AddEvent("中层扩建", reason, GameEventSeverity.Warning);
            return false;
        }

        var tier = GetNextTier(world)!.Value;
        // Balance falls by what DeductSpend returns for the tier cost.
        world.Balance -= ProjectBudgetSystem.DeductSpend(world, ProjectBudgetCategory.Construction, tier.Cost);
        world.MiddleExpansionWorkDone = 0;
        world.MiddleExpansionWorkRequired = tier.DurationMinutes;
        world.AddEvent("中层扩建",
            $"中层站点扩建已启动，目标 {tier.TargetWidth}×{tier.TargetHeight}，需工程组施工 {UpgradeSystem.FormatDuration(tier.DurationMinutes)}。",
            GameEventSeverity.Info);
        return true;
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (world.MiddleExpansionWorkRequired <= 0)
            return;

        var anchor = FindExpansionAnchor(world);
        if (anchor == null)
            return;

        var engineers = CountEngineersNear(world, anchor.Value.Structure, anchor.Value.Floor);
        if (engineers <= 0)
            return;

        // Progress is counted in engineer-minutes. Three engineers over a 60-minute tick add 180,
        // so tier 0's 7200 takes 40 game hours. With no anchor or no nearby engineer, work pauses.
        world.MiddleExpansionWorkDone += engineers * deltaMinutes;
        if (world.MiddleExpansionWorkDone < world.MiddleExpansionWorkRequired)
            return;

        CompleteExpansion(world);
    }

    public static int GetRemainingMinutes(GameWorld world)
    {
        if (world.MiddleExpansionWorkRequired <= 0)
            return 0;
        return Math.Max(0, world.MiddleExpansionWorkRequired - world.MiddleExpansionWorkDone);
    }

    public static int EstimateRemainingMinutes(GameWorld world)
    {
        var remaining = GetRemainingMinutes(world);
        if (remaining <= 0)
            return 0;
        var anchor = FindExpansionAnchor(world);
        if (anchor == null)
            return remaining;
        var n = Math.Max(1, CountEngineersNear(world, anchor.Value.Structure, anchor.Value.Floor));
        // Integer division by at least 1, floored at 1 minute: 7200 remaining with 3 engineers
        // gives 2400.
        return Math.Max(1, remaining / n);
    }

    private static void CompleteExpansion(GameWorld world)
    {
        var nextLevel = world.MiddleExpansionLevel + 1;
        // The map is resized before the level is stored, and the event reads the size back for the
        // new level.
        world.Site.ApplyMiddleExpansionLevel(nextLevel);
        world.MiddleExpansionLevel = nextLevel;
        world.MiddleExpansionWorkDone = 0;
        world.MiddleExpansionWorkRequired = 0;
        var (w, h) = SiteFloorStack.GetMiddleMapSize(nextLevel);
        world.AddEvent("中层扩建完成", $"中层可建造区域已扩展至 {w}×{h}。", GameEventSeverity.Info);
    }

    private static (PlacedStructure Structure, SiteFloor Floor)? FindExpansionAnchor(GameWorld world)
    {
        foreach (var (structure, floor) in world.Site.AllRooms())
        {
            // Only finished middle-floor rooms can anchor, and the first qualifying one is used.
            if (floor != SiteFloor.Middle || structure.IsUnderConstruction)
                continue;
            var def = world.RoomRegistry.GetRoom(structure.DefinitionId);
            if (def != null && SupportsSiteExpansion(structure, def))
                return (structure, floor);
        }

        return null;
    }

    private static int CountEngineersNear(GameWorld world, PlacedStructure structure, SiteFloor floor)
    {
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, structure);
        // Counts engineers who are working, not evacuated, on the anchor's floor and strictly
        // inside the radius.
        return world.Personnel.Count(p =>
            p.Type == PersonnelType.Engineer
            && p.State == PersonnelState.Working
            && !p.Evacuated
            && p.Floor == floor
            && Distance(p.PosX, p.PosY, center.X, center.Y) < EngineerProximity);
    }

    private static float Distance(float ax, float ay, float bx, float by)
    {
        var dx = ax - bx;
        var dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}

public readonly record struct SiteExpansionTier(
    int Cost,
    int DurationMinutes,
    int TargetWidth,
    int TargetHeight,
    string UnlockTechId);
