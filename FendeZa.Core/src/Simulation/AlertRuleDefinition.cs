/*
 * Describes one user-editable alert rule. LastTriggeredMinute of -1 means it has never fired, so
 * the 60-minute cooldown does not apply yet.
 */
namespace FendeZa.Core.Simulation;

public sealed class AlertRuleDefinition
{
    public Guid Id { get; init; } = Guid.NewGuid();

    public string Name { get; set; } = "自定义告警";

    public bool Enabled { get; set; } = true;

    public AlertConditionGroup Conditions { get; set; } = new();

    public int CooldownMinutes { get; set; } = 60;

    public long LastTriggeredMinute { get; set; } = -1;
}
