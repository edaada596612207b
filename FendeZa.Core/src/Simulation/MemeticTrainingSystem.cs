/*
 * Runs a two-step memetic resistance training for staff. CanStartTraining validates staff type,
 * the ethics office, any current training and the budget. TryStartTraining charges the cost and
 * sets a completion minute, and Update promotes the person once that minute is reached. The tier
 * only moves from None to Basic to Advanced. GetCasualtyReduction turns the tier into the damage
 * reduction used by the breach and leak code. MemeticTrainingCompleteAtMinute doubles as the
 * in-training marker, with 0 meaning no training is pending.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>技术手册 §16.7：研究员模因培训 Basic / Advanced，降低模因泄露伤亡。</summary>
public static class MemeticTrainingSystem
{
    private const int BasicCost = 8000;
    private const int AdvancedCost = 15000;
    private const int BasicDays = 5;
    private const int AdvancedDays = 10;
    private const int MinutesPerDay = 1440;

    public static bool CanStartTraining(
        GameWorld world,
        StaffMember person,
        MemeticResistanceTier targetTier,
        out string? reason)
    {
        reason = null;
        // D-Class, Security and SiteAdmin are refused, and every other type passes this check.
        // MemeticBreachEscalationSystem and MemeticContainmentSystem apply the resulting reduction
        // only to scientists.
        if (person.Type is PersonnelType.DClass or PersonnelType.Security or PersonnelType.SiteAdmin)
        {
            reason = "该人员类型不可参加模因培训。";
            return false;
        }

        if (!EthicsSystem.HasEthicsOffice(world))
        {
            reason = "伦理审查办公室须通电。";
            return false;
        }

        // A future completion minute means training is running. A past minute that Update has not
        // yet cleared does not block.
        if (person.MemeticTrainingCompleteAtMinute > world.GameMinute)
        {
            reason = "该人员正在培训中。";
            return false;
        }

        // Basic can only be started from None and Advanced only from Basic, so tiers cannot be
        // skipped or repeated.
        if (targetTier == MemeticResistanceTier.Basic)
        {
            if (person.MemeticResistanceTier != MemeticResistanceTier.None)
            {
                reason = "已完成基础模因抗性培训。";
                return false;
            }

            // The balance must cover the full cost, but the money is deducted only in
            // TryStartTraining.
            if (world.Balance < BasicCost)
            {
                reason = $"预算不足（需 ¥{BasicCost:N0}）。";
                return false;
            }

            return true;
        }

        if (targetTier == MemeticResistanceTier.Advanced)
        {
            if (person.MemeticResistanceTier != MemeticResistanceTier.Basic)
            {
                reason = "须先完成基础模因抗性培训。";
                return false;
            }

            if (world.Balance < AdvancedCost)
            {
                reason = $"预算不足（需 ¥{AdvancedCost:N0}）。";
                return false;
            }

            return true;
        }

        reason = "无效的培训档位。";
        return false;
    }

    public static bool TryStartTraining(GameWorld world, StaffMember person, MemeticResistanceTier targetTier)
    {
        if (!CanStartTraining(world, person, targetTier, out _))
            return false;

        var days = targetTier == MemeticResistanceTier.Basic ? BasicDays : AdvancedDays;
        var cost = targetTier == MemeticResistanceTier.Basic ? BasicCost : AdvancedCost;
        world.Balance -= cost;
        // Basic finishes 5 × 1440 = 7200 minutes later, and Advanced finishes 14400 minutes later.
        person.MemeticTrainingCompleteAtMinute = world.GameMinute + days * MinutesPerDay;
        // Observation duty is cleared and the person is marked Working for the training period.
        // Update sets them back to Idle on completion.
        person.ObservationDutyRoomId = null;
        person.State = PersonnelState.Working;
        world.AddEvent("模因培训", $"{person.Name} 已参加模因抗性培训（{days} 日）。", GameEventSeverity.Info);
        FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Ethical, 2);
        return true;
    }

    /// <summary>完成已到点的培训。</summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        // Zero or negative steps skip all completion checks, even if a due minute has already
        // passed.
        if (deltaMinutes <= 0) return;

        foreach (var p in world.Personnel)
        {
            if (p.MemeticTrainingCompleteAtMinute <= 0)
                continue;
            if (world.GameMinute < p.MemeticTrainingCompleteAtMinute)
                continue;

            // The new tier is inferred from the current one: None becomes Basic and anything else
            // becomes Advanced. This works because Advanced training can only start from Basic.
            var wasBasic = p.MemeticResistanceTier == MemeticResistanceTier.None;
            p.MemeticResistanceTier = wasBasic ? MemeticResistanceTier.Basic : MemeticResistanceTier.Advanced;
            // Resetting to 0 makes later Updates skip this person and lets a new training start.
            p.MemeticTrainingCompleteAtMinute = 0;
            p.State = PersonnelState.Idle;
            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "HR-MEM-01",
                Headline = "人事通告",
                Message = $"{p.Name} 模因抗性培训完成（{TierLabel(p.MemeticResistanceTier)}）。",
                Priority = CassiePriority.Routine,
                GameMinute = world.GameMinute
            }, $"hr.mem.{p.Id}", 720);
        }
    }

    public static bool IsInTraining(StaffMember person, GameWorld world)
        => person.MemeticTrainingCompleteAtMinute > world.GameMinute;

    /// <summary>基础 30% / 高级 50% 模因泄露伤亡减免。</summary>
    public static float GetCasualtyReduction(StaffMember person)
        => person.MemeticResistanceTier switch
        {
            MemeticResistanceTier.Advanced => 0.5f,
            MemeticResistanceTier.Basic => 0.3f,
            _ => 0f
        };

    public static string TierLabel(MemeticResistanceTier tier) => tier switch
    {
        MemeticResistanceTier.Basic => "基础抗性",
        MemeticResistanceTier.Advanced => "高级抗性",
        _ => "未培训"
    };
}
