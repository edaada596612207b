/*
 * Runs pre-mission reconnaissance on an SCP target and turns its completion into a temporary
 * capture bonus. TryStartRecon validates through CanStartRecon, charges 45% of the squad's
 * dispatch cost and marks the squad as deployed on a recon mission due two game days later. Update
 * finishes each due mission, putting the squad into recovery and storing a single intel record on
 * world.Logistics. GetIntelBonus reads that record for a target and ConsumeIntel clears it, so a
 * newer completed recon replaces any older intel.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;
using FendeZa.Core.Build;

namespace FendeZa.Core.Mtf;

/// <summary>MTF 前置侦察情报。</summary>
public sealed class MtfReconIntel
{
    public required string ScpDefinitionId { get; init; }
    public float CaptureBonus { get; init; }
    /// <summary>
    /// Intel counts as expired once GameMinute reaches this value, and GetIntelBonus then drops it.
    /// </summary>
    public long ExpiresAtMinute { get; set; }
}

/// <summary>外勤行动前置情报侦察。</summary>
public static class MtfReconSystem
{
    public static bool CanStartRecon(GameWorld world, MtfSquad squad, string scpId, out string? reason)
    {
        reason = null;
        if (!MtfHelper.HasCommandRoom(world))
        {
            reason = "需要通电指挥室。";
            return false;
        }
        if (squad.Status != MtfSquadStatus.Idle) { reason = "编队须待命。"; return false; }
        if (!MtfSquadSystem.IsSquadDeployReady(world, squad, false)) { reason = "编队未就绪。"; return false; }
        // A target is valid if it appears in either the drill target list or the recon target
        // list.
        if (!MtfTacticalDrillSystem.GetDrillTargetScps(world).Any(s => s.Id == scpId)
            && !GetReconTargetScps(world).Any(s => s.Id == scpId))
        {
            reason = "无效侦察目标。"; return false;
        }
        var cost = GetReconCost(world, squad);
        if (world.Balance < cost) { reason = $"资金不足（需 ¥{cost:N0}）。"; return false; }
        return true;
    }

    public static bool TryStartRecon(GameWorld world, MtfSquad squad, string scpId)
    {
        if (!CanStartRecon(world, squad, scpId, out _))
            return false;

        var cost = GetReconCost(world, squad);
        // The balance is reduced by whatever DeductSpend returns for the Mtf budget category,
        // given the computed cost.
        world.Balance -= ProjectBudgetSystem.DeductSpend(world, ProjectBudgetCategory.Mtf, cost);

        squad.Status = MtfSquadStatus.FieldDeploy;
        squad.IsReconMission = true;
        squad.ReconTargetScpId = scpId;
        // 2880 minutes is two game days, matching the event text.
        squad.ReconCompleteAtMinute = world.GameMinute + 2880L;

        var scp = world.ScpRegistry.Get(scpId);
        world.AddEvent("MTF 侦察", $"{squad.Designation} 对外勤目标 {scp?.Name ?? scpId} 开展情报侦察（2 游戏日）。", GameEventSeverity.Info, Events.GameEventCategory.Unknown);
        CassieAlertHelper.Broadcast(world, "MTF-RCN-01", CassiePriority.Attention,
            $"MTF reconnaissance mission launched for {scp?.Name ?? scpId}.", "mtf:rcn:01",
            1440, 5f);
        return true;
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        foreach (var squad in world.MtfSquads.Where(s => s.IsReconMission && s.Status == MtfSquadStatus.FieldDeploy))
        {
            // A mission completes on the first update where the clock has reached its completion
            // minute, however far past it that is.
            if (world.GameMinute < squad.ReconCompleteAtMinute)
                continue;
            CompleteRecon(world, squad);
        }
    }

    private static void CompleteRecon(GameWorld world, MtfSquad squad)
    {
        var scpId = squad.ReconTargetScpId ?? "";
        // Clearing the recon flag removes the squad from Update's filter, so the mission cannot
        // complete twice.
        squad.IsReconMission = false;
        squad.ReconTargetScpId = null;
        squad.ReconCompleteAtMinute = 0;
        MtfHelper.BeginRecovery(world, squad, 2880L);

        // There is only one intel slot, so this overwrites any earlier intel whatever its target.
        // 20160 minutes is 14 game days.
        world.Logistics.PendingMtfReconIntel = new MtfReconIntel
        {
            ScpDefinitionId = scpId,
            CaptureBonus = 0.15f,
            ExpiresAtMinute = world.GameMinute + 20160L
        };

        var scp = world.ScpRegistry.Get(scpId);
        world.AddEvent("MTF 侦察", $"{squad.Designation} 完成 {scp?.Name ?? scpId} 外勤情报侦察。", GameEventSeverity.Info, Events.GameEventCategory.Unknown);
        world.Mails.Add(new Simulation.MailMessage
        {
            Id = $"mail.mtf.recon.{world.GameMinute}.{squad.Id}",
            Sender = "MTF 指挥部",
            Subject = $"{squad.Designation} — 侦察报告",
            Body = $"针对 {scp?.Name ?? scpId} 的前置侦察已完成。下次外勤捕获该目标时成功率提升。",
            GameMinute = world.GameMinute
        });
    }

    public static float GetIntelBonus(GameWorld world, string scpId)
    {
        var intel = world.Logistics.PendingMtfReconIntel;
        if (intel == null)
            return 0f;
        // Expired intel is removed here as a side effect, so reading the bonus can change world
        // state.
        if (intel.ExpiresAtMinute <= world.GameMinute)
        {
            world.Logistics.PendingMtfReconIntel = null;
            return 0f;
        }
        // The match ignores case. Intel for another SCP yields 0 and is left in place.
        return intel.ScpDefinitionId.Equals(scpId, StringComparison.OrdinalIgnoreCase) ? intel.CaptureBonus : 0f;
    }

    public static void ConsumeIntel(GameWorld world, string scpId)
    {
        var intel = world.Logistics.PendingMtfReconIntel;
        // Intel for a different SCP is kept, so consuming after capturing an unrelated target
        // leaves it available.
        if (intel != null && intel.ScpDefinitionId.Equals(scpId, StringComparison.OrdinalIgnoreCase))
            world.Logistics.PendingMtfReconIntel = null;
    }

    public static decimal GetReconCost(GameWorld world, MtfSquad squad)
        => MtfDispatchSystem.GetDispatchCost(world, squad) * 0.45m;

    public static IEnumerable<ScpDefinition> GetReconTargetScps(GameWorld world)
    {
        // Returns reported, capture-unlocked entity SCPs that are not assigned to any room, not
        // pending and not GOC-locked. The query is lazy, but the contained and pending sets are
        // captured when the method is called.
        var contained = world.GetAllRooms()
            .Where(r => !string.IsNullOrEmpty(r.AssignedScpId))
            .Select(r => r.AssignedScpId!)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var pending = world.PendingScpIds.ToHashSet(StringComparer.OrdinalIgnoreCase);

        return world.ScpRegistry.All.Values
            .Where(s => s.EntityKind == ScpEntityKind.Entity)
            .Where(s => !contained.Contains(s.Id) && !pending.Contains(s.Id))
            .Where(s => ScpReportSystem.IsReported(world, s.Id))
            .Where(s => !world.GocLockedScpIds.Contains(s.Id))
            .Where(s => ResearchVisibility.IsScpCaptureUnlocked(world, s.Id));
    }
}
