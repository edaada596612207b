/*
 * Computes the money returned when a placed room or corridor is demolished, as its build cost
 * times a rate between 10% and 30%. GetRefundRate picks the rate from the structure's kind.
 * Corridors get a fixed value. Rooms are checked first for containment level, then for tag groups,
 * and finally fall back to a per-category table. CalculateRefund combines cost and rate, and
 * FormatRateLabel turns the rate into a percent string for display.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Refund on deletion scales with build cost + facility tier.
/// </summary>
public static class DemolitionRefundSystem
{
    public static readonly decimal MinRate = 0.10m;
    public static readonly decimal MaxRate = 0.30m;

    /// <summary>
    /// Fallback rates keyed by the room definition's Category string; a category missing from this
    /// table gets 0.16.
    /// </summary>
    private static readonly Dictionary<string, decimal> CategoryRates = new()
    {
        ["基础设施"] = 0.12m,
        ["垂直交通"] = 0.12m,
        ["后勤"] = 0.16m,
        ["生产"] = 0.20m,
        ["科研"] = 0.22m,
        ["管理"] = 0.18m,
        ["地表设施"] = 0.15m,
        ["收容"] = 0.28m,
        ["轻收容区"] = 0.26m,
        ["重收容区"] = 0.30m,
    };

    public static int GetBuildCost(PlacedStructure structure, RoomRegistry registry)
    {
        if (structure.IsCorridor)
            return registry.GetCorridor(structure.DefinitionId)?.Cost ?? 0;
        return registry.GetRoom(structure.DefinitionId)?.Cost ?? 0;
    }

    public static decimal GetRefundRate(PlacedStructure structure, RoomRegistry registry)
    {
        if (structure.IsCorridor)
        {
            var corridor = registry.GetCorridor(structure.DefinitionId);
            // Composite corridors return 11% and plain corridors 10%.
            return corridor?.Tags.HasFlag(RoomTags.CompositeCorridor) == true ? 0.11m : 0.10m;
        }

        var def = registry.GetRoom(structure.DefinitionId);
        // A room id missing from the registry falls to the 10% floor.
        if (def is null)
            return MinRate;

        if (def.Tags.HasFlag(RoomTags.Containment))
        {
            // Level 3 and above gives 30%, level 2 gives 28%, and anything lower, including 0,
            // gives 25%.
            return def.ContainmentLevel switch
            {
                >= 3 => 0.30m,
                2 => 0.28m,
                _ => 0.25m,
            };
        }

        // The tag checks run in order, so a room with both a containment tag and a gate tag is
        // already priced by the branch above.
        if (def.Tags.HasFlag(RoomTags.Gate) || def.Tags.HasFlag(RoomTags.Checkpoint))
            return 0.12m;
        if (def.Tags.HasFlag(RoomTags.PowerRelay) || def.Tags.HasFlag(RoomTags.VerticalConnector))
            return 0.12m;
        if (def.Tags.HasFlag(RoomTags.Helipad) || def.Tags.HasFlag(RoomTags.Evacuation)
                                                 || def.Tags.HasFlag(RoomTags.Shelter))
            return 0.15m;

        return CategoryRates.GetValueOrDefault(def.Category, 0.16m);
    }

    public static (decimal Amount, decimal Rate) CalculateRefund(PlacedStructure structure, RoomRegistry registry)
    {
        var cost = GetBuildCost(structure, registry);
        // Zero or negative cost returns a zero rate as well, so a display never shows a percentage
        // for a free structure.
        if (cost <= 0)
            return (0m, 0m);

        var rate = GetRefundRate(structure, registry);
        // Rounds to whole units with halves going up, e.g. cost 25 at 30% is 7.5, which becomes 8.
        var amount = Math.Round(cost * rate, 0, MidpointRounding.AwayFromZero);
        return (amount, rate);
    }

    /// <summary>
    /// Truncates toward zero after scaling, e.g. 0.28 becomes "28%"; decimal math keeps the tabled
    /// rates exact.
    /// </summary>
    public static string FormatRateLabel(decimal rate) => $"{(int)(rate * 100)}%";
}
