/*
 * Awards one-off earmarked funds when a high-risk mission completes and lets project costs draw on
 * them. TryAwardGrant adds to a single balance in world.Finance and sets its category from the
 * mission type. TryConsumeGrant pays part of a cost only within that category and clears the
 * category once the balance runs out. GetStatusLabel reports the balance for display.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>High-risk O5 contract completion grants earmarked to project budgets.</summary>
public static class O5SpecialGrantSystem
{
    private static readonly decimal MinGrant = 30000m;
    private static readonly decimal GrantRewardRatio = 0.5m;

    public static bool IsHighRiskMission(ActiveMission mission)
    {
        // Any one of three conditions is enough: the high-stakes flag, a penalty of at least
        // 40000, or one of two mission types.
        return mission.Flags.HasFlag(MissionFlags.HighStakes)
            || mission.Penalty >= 40000m
            || mission.Type is MissionType.NoBreachDays or MissionType.ObservationCompliance;
    }

    public static ProjectBudgetCategory MapCategory(MissionType type) => type switch
    {
        MissionType.ResearchTech => ProjectBudgetCategory.Research,
        MissionType.ContainScp or MissionType.SecurityStaff => ProjectBudgetCategory.Construction,
        MissionType.MaintainBalance => ProjectBudgetCategory.Mtf,
        MissionType.NoBreachDays => ProjectBudgetCategory.Mtf,
        MissionType.ObservationCompliance => ProjectBudgetCategory.Research,
        _ => ProjectBudgetCategory.Construction
    };

    public static void TryAwardGrant(GameWorld world, ActiveMission mission)
    {
        if (!IsHighRiskMission(mission))
            return;

        // Example: a reward of 100000 gives 50000, while a reward of 40000 gives the 30000 floor.
        var amount = Math.Max(MinGrant, mission.Reward * GrantRewardRatio);
        var category = MapCategory(mission.Type);
        world.Finance.O5GrantRemaining += amount;
        // The balance accumulates but the category is replaced, so anything left from an earlier
        // grant becomes spendable only in the new category.
        world.Finance.O5GrantCategory = category;

        world.AddEvent("O5 专项拨款",
            $"高危合同完成，专项拨款 ¥{amount:N0} 已入账（仅可用于{GetCategoryLabel(category)}预算）。",
            GameEventSeverity.Info);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.o5.grant.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "O5 专项拨款通知",
            Body = $"议会批准一次性专项拨款 ¥{amount:N0}，用途限定为{GetCategoryLabel(category)}项目。" +
                   "不得挪作他用，超额部分须从站点余额支付。",
            GameMinute = world.GameMinute
        });
    }

    /// <summary>Consume grant portion for a project cost. Returns amount covered by grant.</summary>
    public static decimal TryConsumeGrant(GameWorld world, ProjectBudgetCategory category, decimal amount)
    {
        if (amount <= 0 || world.Finance.O5GrantCategory != category)
            return 0m;
        if (world.Finance.O5GrantRemaining <= 0)
            return 0m;

        // Example: with 30000 left, a 45000 cost gets 30000 covered, which empties the balance and
        // clears the category; the caller pays the other 15000.
        var used = Math.Min(world.Finance.O5GrantRemaining, amount);
        world.Finance.O5GrantRemaining -= used;
        if (world.Finance.O5GrantRemaining <= 0)
            world.Finance.O5GrantCategory = null;
        return used;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (world.Finance.O5GrantRemaining <= 0)
            return "无专项拨款";
        // A positive balance with no category shows the unspecified label.
        var cat = world.Finance.O5GrantCategory.HasValue
            ? GetCategoryLabel(world.Finance.O5GrantCategory.Value)
            : "未指定";
        return $"O5 专项 ¥{world.Finance.O5GrantRemaining:N0}（{cat}）";
    }

    /// <summary>
    /// Mtf and any value not listed fall through to the default label.
    /// </summary>
    public static string GetCategoryLabel(ProjectBudgetCategory category) => category switch
    {
        ProjectBudgetCategory.Research => "科研",
        ProjectBudgetCategory.Construction => "建造",
        _ => "MTF"
    };
}
