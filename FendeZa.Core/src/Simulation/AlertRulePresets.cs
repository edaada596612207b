/*
 * Builds the starter alert rules. Each call returns new instances, and every instance gets its own
 * fresh Guid from AlertRuleDefinition's Id initializer.
 */
namespace FendeZa.Core.Simulation;

public static class AlertRulePresets
{
    public const int MaxRules = 8;

    /// <summary>
    /// Four presets are built: threat at least 8 while audit is below 40, two or more roaming
    /// entities, three or more unresolved ethics cases, and a balance below -50,000. Only the first
    /// preset uses a Secondary condition.
    /// </summary>
    public static IReadOnlyList<AlertRuleDefinition> CreateDefaults() =>
    [
        new AlertRuleDefinition
        {
            Name = "高威胁低审计",
            Conditions = new AlertConditionGroup
            {
                Primary = new AlertCondition(AlertMetric.SiteThreat, AlertCompare.GreaterOrEqual, 8m),
                Secondary = new AlertCondition(AlertMetric.SiteAudit, AlertCompare.LessThan, 40m)
            }
        },
        new AlertRuleDefinition
        {
            Name = "多重游荡",
            Conditions = new AlertConditionGroup
            {
                Primary = new AlertCondition(AlertMetric.LooseEntityCount, AlertCompare.GreaterOrEqual, 2m)
            }
        },
        new AlertRuleDefinition
        {
            Name = "伦理积压",
            Conditions = new AlertConditionGroup
            {
                Primary = new AlertCondition(AlertMetric.EthicsPendingCount, AlertCompare.GreaterOrEqual, 3m)
            }
        },
        new AlertRuleDefinition
        {
            Name = "财政危机",
            Conditions = new AlertConditionGroup
            {
                Primary = new AlertCondition(AlertMetric.Balance, AlertCompare.LessThan, -50_000m)
            }
        }
    ];
}
