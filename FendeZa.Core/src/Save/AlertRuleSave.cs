/*
 * Two plain data classes for a saved alert rule: the rule holds up to two optional conditions, and
 * each condition is a metric name, comparison text and a decimal threshold.
 */
using System;

namespace FendeZa.Core.Save
{
    public sealed class AlertRuleSave
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = "";
        public bool Enabled { get; set; } = true;
        public AlertConditionSave? Primary { get; set; }
        public AlertConditionSave? Secondary { get; set; }
        public int CooldownMinutes { get; set; } = 60;
        /// <summary>
        /// Starts at -1 rather than 0, so a new rule differs from one stamped at minute 0.
        /// </summary>
        public long LastTriggeredMinute { get; set; } = -1;
    }

    public sealed class AlertConditionSave
    {
        public string Metric { get; set; } = "";
        public string Compare { get; set; } = "";
        public decimal Threshold { get; set; }
    }
}
