/*
 * Runs tactical drills, in which an idle squad trains against a chosen SCP for a fixed time and
 * then holds a temporary success bonus for that SCP. TryStartDrill charges the budget and puts the
 * squad in TacticalDrill. Update ends drills whose end minute has passed, and CompleteDrill
 * returns the squad to Idle and records the bonus. Bonuses live in each squad's DrillBonuses list,
 * match SCP ids regardless of case, are pruned when they expire and are halved by
 * ConsumeDrillBonus. GetCombinedTacticalBonus adds recon intel to the drill bonus and caps the
 * sum.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

/// <summary>战术预演：封锁条目后的协同训练，提升召回/外勤成功率。</summary>
public static class MtfTacticalDrillSystem
{
    public static bool CanStartDrill(GameWorld world, MtfSquad squad, string scpId, out string? reason)
    {
        // Checks run in order: tactics tech, a powered range room, idle status, fatigue, minimum
        // roster, a target listed by GetDrillTargetScps, then 15000 in budget. The first one that
        // fails sets reason.
        reason = null;
        if (!world.UnlockedTechs.Contains("tech.mtf.tactics"))
        {
            reason = "须完成进阶战术训练。";
            return false;
        }

        if (!MtfHelper.GetPoweredMtfRooms(world, RoomTags.MtfRange).Any())
        {
            reason = "需要通电靶场。";
            return false;
        }

        if (squad.Status != MtfSquadStatus.Idle)
        {
            reason = "编队须待命。";
            return false;
        }

        if (MtfFatigueSystem.IsTooFatigued(squad))
        {
            reason = "编队疲劳过高，须休整。";
            return false;
        }

        var min = MtfSquadSystem.GetMinOperatives(squad);
        if (squad.OperativeIds.Count < min)
        {
            reason = "编队人数不足。";
            return false;
        }

        var valid = GetDrillTargetScps(world).Any(s => s.Id == scpId);
        if (!valid)
        {
            reason = "无效预演目标。";
            return false;
        }

        if (world.Balance < 15000m)
        {
            reason = $"预算不足（需 ¥{15000m:N0}）。";
            return false;
        }

        return true;
    }

    public static bool TryStartDrill(GameWorld world, MtfSquad squad, string scpId)
    {
        // Re-runs CanStartDrill so callers cannot skip the checks. The drill ends 4320 minutes
        // later, which is three days of 1440 minutes.
        if (!CanStartDrill(world, squad, scpId, out _))
            return false;

        world.Balance -= ProjectBudgetSystem.DeductSpend(world, ProjectBudgetCategory.Mtf,
            15000m);
        squad.Status = MtfSquadStatus.TacticalDrill;
        squad.DrillTargetScpId = scpId;
        squad.DrillCompleteAtMinute = world.GameMinute + 4320;
        var def = world.ScpRegistry.Get(scpId);
        world.AddEvent("MTF 战术预演",
            $"{squad.Designation} 在靶场针对 {def?.Name ?? scpId} 开展战术预演（3 游戏日）。");
        CassieAlertHelper.Broadcast(world, "MTF-DRILL-01", CassiePriority.Attention,
            $"Tactical drill initiated for {def?.Name ?? scpId}.", "mtf:drill:01", 1440);
        return true;
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // deltaMinutes is never read; completion depends only on comparing the current game minute
        // with each drilling squad's end minute.
        foreach (var squad in world.MtfSquads.Where(s => s.Status == MtfSquadStatus.TacticalDrill))
        {
            if (world.GameMinute < squad.DrillCompleteAtMinute)
                continue;
            CompleteDrill(world, squad);
        }
    }

    private static void CompleteDrill(GameWorld world, MtfSquad squad)
    {
        // A missing target becomes an empty id, so the bonus and the messages still get a value.
        var targetId = squad.DrillTargetScpId ?? "";
        squad.Status = MtfSquadStatus.Idle;
        squad.DrillTargetScpId = null;
        squad.DrillCompleteAtMinute = 0;
        // Expired bonuses are dropped first, but unexpired ones for the same SCP stay, so two
        // drills against it stack to 0.2.
        squad.DrillBonuses.RemoveAll(b => b.ExpiresAtMinute <= world.GameMinute);
        // The new bonus lasts 30240 minutes, the 21 days stated in the mail.
        squad.DrillBonuses.Add(new MtfSquadDrillBonus
        {
            ScpDefinitionId = targetId,
            Bonus = 0.1f,
            ExpiresAtMinute = world.GameMinute + 30240
        });

        var def = world.ScpRegistry.Get(targetId);
        world.AddEvent("MTF 战术预演", $"{squad.Designation} 完成针对 {def?.Name ?? targetId} 的战术预演。");
        CassieAlertHelper.Broadcast(world, "MTF-DRILL-02", CassiePriority.Routine,
            "Tactical drill complete. Squad recall bonus active.", "mtf:drill:02", 1440);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mtf.drill.{world.GameMinute}.{squad.Id}",
            Sender = "MTF 指挥部",
            Subject = $"{squad.Designation} — 战术预演报告",
            Body = $"针对 {def?.Name ?? targetId} 的靶场预演已完成。21 游戏日内对该异常的召回/外勤成功率获得加成。",
            GameMinute = world.GameMinute
        });
    }

    public static float GetDrillBonus(MtfSquad squad, string scpId, GameWorld world)
    {
        // Prunes expired entries from the squad's list as a side effect, then sums the remaining
        // bonuses whose id matches scpId regardless of case.
        squad.DrillBonuses.RemoveAll(b => b.ExpiresAtMinute <= world.GameMinute);
        return squad.DrillBonuses
            .Where(b => b.ScpDefinitionId.Equals(scpId, StringComparison.OrdinalIgnoreCase))
            .Sum(b => b.Bonus);
    }

    public static void ConsumeDrillBonus(MtfSquad squad, string scpId)
    {
        // Halves every matching bonus without removing it or changing its expiry: 0.1 becomes
        // 0.05, then 0.025 on the next use.
        foreach (var b in squad.DrillBonuses.Where(b =>
                     b.ScpDefinitionId.Equals(scpId, StringComparison.OrdinalIgnoreCase)))
            b.Bonus *= 0.5f;
    }

    /// <summary>战术预演 + 侦察战术情报，供外勤/召回成功率叠加。</summary>
    public static float GetCombinedTacticalBonus(GameWorld world, MtfSquad squad, string scpId)
    {
        var drill = GetDrillBonus(squad, scpId, world);
        var recon = MtfReconSystem.GetIntelBonus(world, scpId);
        // The sum is capped at 0.22, so drill 0.2 plus recon 0.05 gives 0.22 rather than 0.25.
        return Math.Min(0.22f, drill + recon);
    }

    public static IEnumerable<ScpDefinition> GetDrillTargetScps(GameWorld world)
    {
        // Only definitions of kind Entity qualify, and only if their id is assigned to some room
        // or appears in the entity set built next.
        var contained = world.GetAllRooms()
            .Where(r => !string.IsNullOrEmpty(r.AssignedScpId))
            .Select(r => r.AssignedScpId!)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // An entity record counts if it has escalated at all or is not loose. Both sets compare
        // ids regardless of case.
        var breached = world.ScpEntities
            .Where(e => e.EscalationStage > 0 || !e.IsLoose)
            .Select(e => e.ScpDefinitionId)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        return world.ScpRegistry.All.Values
            .Where(s => s.EntityKind == ScpEntityKind.Entity)
            .Where(s => contained.Contains(s.Id) || breached.Contains(s.Id));
    }
}
