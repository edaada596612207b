/*
 * Tracks how old each finished structure is and turns that age into a maintenance surcharge.
 * BuiltAtMinute is the age clock. It is stamped on completion and on upgrade, and back-filled by
 * EnsureRegistered. A value of zero or below counts as unregistered and is left out.
 * ComputeDepreciationSurcharge caches its result on world.Finance, and GetStatusLabel reads that
 * cached value. The label is therefore only current after the surcharge has been computed.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

public static class AssetDepreciationSystem
{
    public const int DepreciationStartDays = 90;
    public const int DepreciationStepDays = 30;
    public const float DepreciationStepRate = 0.02f;
    public const float MaxDepreciationRate = 0.4f;

    private const int MinutesPerGameDay = 24 * 60;

    /// <summary>
    /// Stamps finished structures that have no build time yet with the current minute, so their age
    /// starts counting from now instead of being treated as unknown.
    /// </summary>
    public static void EnsureRegistered(GameWorld world)
    {
        foreach (var (s, _) in world.Site.AllStructures())
        {
            if (!s.HasPendingWork && s.BuiltAtMinute <= 0)
                s.BuiltAtMinute = world.GameMinute;
        }
    }

    public static void OnStructureCompleted(GameWorld world, PlacedStructure structure)
    {
        structure.BuiltAtMinute = world.GameMinute;
    }

    /// <summary>
    /// An upgrade resets the age clock, so an upgraded structure starts again with no depreciation.
    /// </summary>
    public static void OnStructureUpgraded(GameWorld world, PlacedStructure structure)
    {
        structure.BuiltAtMinute = world.GameMinute;
    }

    /// <summary>
    /// The multiplier is 1 plus the average rate over finished, registered structures. For example,
    /// two structures at 0 and 0.04 give 1.02. With no such structures the result is 1.
    /// </summary>
    public static float ComputeMaintenanceMultiplier(GameWorld world)
    {
        var active = world.Site.AllStructures()
            .Where(p => !p.Item1.HasPendingWork && p.Item1.BuiltAtMinute > 0)
            .Select(p => p.Item1)
            .ToList();
        if (active.Count == 0)
            return 1f;

        float rateSum = 0f;
        foreach (var s in active)
            rateSum += GetStructureDepreciationRate(world, s);
        var avgRate = rateSum / active.Count;
        return 1f + avgRate;
    }

    public static decimal ComputeDepreciationSurcharge(GameWorld world, decimal baseMaintenance)
    {
        var mult = ComputeMaintenanceMultiplier(world);
        // A multiplier of 1 means no structure has aged past 90 days. The cached surcharge is
        // cleared here so the status label does not keep an old amount.
        if (mult <= 1f)
        {
            world.Finance.LastDepreciationSurcharge = 0m;
            return 0m;
        }

        // Only the extra part of the multiplier is charged. For example, a base of 10,000 at
        // multiplier 1.04 gives 400.
        var surcharge = baseMaintenance * (decimal)(mult - 1f);
        world.Finance.LastDepreciationSurcharge = surcharge;
        return surcharge;
    }

    public static int GetStructureAgeDays(GameWorld world, PlacedStructure structure)
    {
        if (structure.BuiltAtMinute <= 0)
            return 0;
        var elapsed = world.GameMinute - structure.BuiltAtMinute;
        // Whole days only: the elapsed minutes are divided by 1440 and truncated.
        return (int)(elapsed / MinutesPerGameDay);
    }

    /// <summary>
    /// Nothing is charged through day 90. After that, 0.02 is added per full 30 days, capped at
    /// 0.4. For example, age 150 gives (150 − 90) / 30 = 2 steps, so 0.04. The cap is reached at 20
    /// steps, which is age 690.
    /// </summary>
    public static float GetStructureDepreciationRate(GameWorld world, PlacedStructure structure)
    {
        var age = GetStructureAgeDays(world, structure);
        if (age <= DepreciationStartDays)
            return 0f;
        var steps = (age - DepreciationStartDays) / DepreciationStepDays;
        return Math.Min(MaxDepreciationRate, steps * DepreciationStepRate);
    }

    public static IReadOnlyList<string> GetOldestStructureSummaries(GameWorld world, int count = 3)
    {
        return world.Site.AllStructures()
            .Where(p => !p.Item1.HasPendingWork && p.Item1.BuiltAtMinute > 0)
            .OrderByDescending(p => GetStructureAgeDays(world, p.Item1))
            .Take(count)
            .Select(p =>
            {
                // If the registry has no entry for the definition, the raw DefinitionId is shown
                // as the name instead.
                var name = p.Item1.IsCorridor
                    ? world.RoomRegistry.GetCorridor(p.Item1.DefinitionId)?.Name ?? p.Item1.DefinitionId
                    : world.RoomRegistry.GetRoom(p.Item1.DefinitionId)?.Name ?? p.Item1.DefinitionId;
                var age = GetStructureAgeDays(world, p.Item1);
                // The rate is shown as a whole percent, truncated. For example, 0.04 becomes 4.
                var rate = (int)(GetStructureDepreciationRate(world, p.Item1) * 100f);
                return $"{name} · {age} 日 · +{rate}%";
            })
            .ToList();
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (world.Finance.LastDepreciationSurcharge <= 0)
            return "折旧附加费 ¥0";
        return $"折旧附加费 ¥{world.Finance.LastDepreciationSurcharge:N0}";
    }
}
