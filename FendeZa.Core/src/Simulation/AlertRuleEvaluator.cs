using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Shared evaluation state is static, so it carries across worlds unless reset.
/// </summary>
public static class AlertRuleEvaluator
{
    private static int _lastEvaluateMinute = -1;

    public const int EvaluateIntervalMinutes = 5;

    public static void ResetForTests() => _lastEvaluateMinute = -1;

    public static AlertRuleDefinition? Update(GameWorld world, bool rulesEnabled)
    {
        if (!rulesEnabled || world.AlertRules.Count == 0)
            return null;

        // The interval is skipped until the first run, when the minute is still -1, or when the game
        // minute is earlier than the last check (a new or loaded world); otherwise checks run at most every 5 game minutes.
        if (world.GameMinute >= _lastEvaluateMinute && world.GameMinute - _lastEvaluateMinute < EvaluateIntervalMinutes && _lastEvaluateMinute >= 0)
            return null;

        // The cast to int truncates the long game minute; values past int range would wrap.
        _lastEvaluateMinute = (int)world.GameMinute;

        // Rules are checked in list order and only the first match fires per check, so earlier
        // rules shadow later ones.
        foreach (var rule in world.AlertRules.Where(r => r.Enabled))
        {
            // Cooldown counts from the rule's own last trigger, e.g. fired at minute 100 with 60
            // cooldown means silent until 160.
            if (rule.LastTriggeredMinute >= 0 &&
                world.GameMinute - rule.LastTriggeredMinute < rule.CooldownMinutes)
                continue;

            if (!rule.Conditions.Evaluate(world))
                continue;

            rule.LastTriggeredMinute = world.GameMinute;
            // Stored so the UI can look up and show the triggering rule later.
            world.PendingAlertRuleId = rule.Id;
            world.AddEvent("自定义告警 · " + rule.Name, rule.Conditions.Describe(), GameEventSeverity.Warning, GameEventCategory.Cassie);
            return rule;
        }

        return null;
    }

    public static AlertRuleDefinition? GetPendingRule(GameWorld world)
    {
        if (world.PendingAlertRuleId == null)
            return null;

        // Returns null if the pending rule was deleted since it fired.
        return world.AlertRules.FirstOrDefault(r => r.Id == world.PendingAlertRuleId);
    }

    public static void ClearPending(GameWorld world) => world.PendingAlertRuleId = null;
}
