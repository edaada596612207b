
/*
 * Metrics an alert rule can watch and the comparisons it can apply.
 */
namespace FendeZa.Core.Simulation;

public enum AlertMetric
{
    SiteThreat,
    SiteAudit,
    LooseEntityCount,
    EthicsPendingCount,
    Balance
}

public enum AlertCompare
{
    GreaterThan,
    LessThan,
    GreaterOrEqual,
    LessOrEqual
}
