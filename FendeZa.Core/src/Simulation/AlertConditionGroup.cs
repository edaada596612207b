/*
 * Combines up to two alert tests into an AND check and a one-line readable summary. Evaluate reads
 * live values from GameWorld through GetMetricValue and compares each one with EvaluateSingle.
 * Describe builds text from the same conditions through DescribeCondition. A group whose Primary
 * is null never fires. Secondary is optional and only narrows the match.
 */
namespace FendeZa.Core.Simulation;

public sealed class AlertConditionGroup
{
    public AlertCondition? Primary { get; set; }

    public AlertCondition? Secondary { get; set; }

    /// <summary>
    /// Primary is required. Without it the group returns false, so a rule with an empty group can
    /// never trigger. Secondary is checked only after Primary passes.
    /// </summary>
    public bool Evaluate(GameWorld world)
    {
        if (Primary == null)
            return false;
        if (!EvaluateSingle(world, Primary))
            return false;
        if (Secondary == null)
            return true;
        return EvaluateSingle(world, Secondary);
    }

    public string Describe()
    {
        // Mirrors Evaluate: a group without Primary is described as unconditional, even though
        // Evaluate treats it as never matching.
        if (Primary == null)
            return "无条件";
        var text = DescribeCondition(Primary);
        if (Secondary == null)
            return text;
        return text + " 且 " + DescribeCondition(Secondary);
    }

    private static bool EvaluateSingle(GameWorld world, AlertCondition condition)
    {
        var value = GetMetricValue(world, condition.Metric);
        return condition.Compare switch
        {
            AlertCompare.GreaterThan => value > condition.Threshold,
            AlertCompare.LessThan => value < condition.Threshold,
            AlertCompare.GreaterOrEqual => value >= condition.Threshold,
            AlertCompare.LessOrEqual => value <= condition.Threshold,
            _ => false
        };
    }

    /// <summary>
    /// Metrics not listed here read as 0m, so a condition on one of them compares zero against its
    /// threshold.
    /// </summary>
    private static decimal GetMetricValue(GameWorld world, AlertMetric metric) => metric switch
    {
        AlertMetric.SiteThreat => world.SiteThreatLevel,
        AlertMetric.SiteAudit => world.SiteAuditRating,
        AlertMetric.LooseEntityCount => ScpBreachQuery.CountRoamingEntities(world),
        AlertMetric.EthicsPendingCount => world.EthicsCases.Count(c => !c.IsResolved),
        AlertMetric.Balance => world.Balance,
        _ => 0m
    };

    private static string DescribeCondition(AlertCondition c)
    {
        var metric = c.Metric switch
        {
            AlertMetric.SiteThreat => "威胁",
            AlertMetric.SiteAudit => "审计",
            AlertMetric.LooseEntityCount => "游荡 SCP",
            AlertMetric.EthicsPendingCount => "待审伦理案",
            AlertMetric.Balance => "余额",
            _ => c.Metric.ToString()
        };
        var op = c.Compare switch
        {
            AlertCompare.GreaterThan or AlertCompare.GreaterOrEqual => "≥",
            AlertCompare.LessThan or AlertCompare.LessOrEqual => "<",
            _ => "?"
        };
        // The threshold is formatted with no decimals, so -50_000m prints as -50000 and a
        // fractional threshold is rounded in the text only.
        return $"{metric} {op} {c.Threshold:0}";
    }
}
