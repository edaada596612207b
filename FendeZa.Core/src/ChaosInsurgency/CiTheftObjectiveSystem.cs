/*
 * Drives a Chaos Insurgency attempt to steal one contained SCP, with at most one objective held in
 * world.CiInsurgency.ActiveTheft. An objective starts by daily chance at high infiltration
 * pressure, or directly after a raid, and then lasts 240 minutes. Each tick in that window rolls
 * for success, weighted by security, sleepers and lockdown. A success breaches the target room
 * through ScpBreachRouter and applies mission, audit, ethics and O5 consequences. Reaching the end
 * of the window without a success simply clears the objective.
 */
using System;
using System.Linq;
using CiCore = FendeZa.Core.ChaosInsurgency.CiHelper;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.ChaosInsurgency;

public static class CiTheftObjectiveSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        var theft = world.CiInsurgency.ActiveTheft;
        if (theft == null)
        {
            TryBeginAmbient(world);
            return;
        }

        if (theft.Resolved)
            return;

        // The window ends 240 minutes (four hours) after the objective starts.
        if (world.GameMinute >= theft.WindowEndMinute)
        {
            theft.Resolved = true;
            world.CiInsurgency.ActiveTheft = null;
            world.AddEvent("CI 窃取", "混沌分裂者窃取窗口已关闭，目标仍留在站内。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
            return;
        }

        TryTheftRoll(world, theft, deltaMinutes);
    }

    private static void TryBeginAmbient(GameWorld world)
    {
        // An ambient start needs a day-boundary tick, pressure at or above the difficulty-adjusted
        // threshold derived from 75, and at least one sleeper. TryBegin then applies a further 25%
        // roll.
        if (world.GameMinute % 1440 != 0)
            return;
        if (world.CiInfiltrationPressure <
            DifficultyModifierSystem.GetEffectiveCiThreshold(world, 75f))
            return;
        if (CiCore.CountSleepers(world) < 1)
            return;

        TryBegin(world, fromRaid: false);
    }

    public static void TryBeginFromRaid(GameWorld world) =>
        TryBegin(world, fromRaid: true);

    private static void TryBegin(GameWorld world, bool fromRaid)
    {
        if (world.CiInsurgency.ActiveTheft != null)
            return;

        // The candidate with the highest Score is always the one chosen; ties keep the order
        // GetTheftCandidates returned.
        var candidates = CiCore.GetTheftCandidates(world)
            .OrderByDescending(c => c.Score)
            .ToList();
        if (candidates.Count == 0)
            return;

        // The chance roll comes after the candidate check, so a raid skips the roll but still
        // needs a candidate.
        if (!fromRaid && Random.Shared.NextDouble() >= 0.25)
            return;

        var (target, scp, _) = candidates[0];
        world.CiInsurgency.ActiveTheft = new CiTheftObjectiveState
        {
            TargetScpId = scp.Id,
            TargetRoomId = target.InstanceId,
            StartedMinute = world.GameMinute,
            WindowEndMinute = world.GameMinute + 240
        };

        world.AddEvent("CI 窃取目标", $"情报显示混沌分裂者正试图劫走 {scp.Name}（{scp.ObjectClass}）。",
            GameEventSeverity.Critical, GameEventCategory.Unknown);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.ci.theft.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "O5 安保预警 — 异常失窃风险",
            Body = NarrativeCatalog.FormatCiTheftMail(scp.Name, scp.Id),
            GameMinute = world.GameMinute
        });
        CiCore.Broadcast(world, "CI-THEFT-01", CassiePriority.Critical,
            $"Hostile exfiltration target identified: {scp.Id}. Secure containment immediately.");
    }

    private static void TryTheftRoll(GameWorld world, CiTheftObjectiveState theft, int deltaMinutes)
    {
        // The per-tick chance scales with tick length: 0.05 per minute, then ×1.3 with fewer than
        // four security, ×1.2 with any sleeper, and ×1.25 without a lockdown or ×0.5 with one. For
        // example, a 10-minute tick with 3 security, a sleeper and no lockdown gives
        // 0.5×1.3×1.2×1.25 = 0.975. Any product of 1 or more makes the theft certain.
        var rate = 0.05f * deltaMinutes;
        var sec = CiCore.CountSecurity(world);
        if (sec < 4)
            rate *= 1.3f;
        var sleepers = CiCore.CountSleepers(world);
        if (sleepers > 0)
            rate *= 1.2f;
        if (!world.Cassie.IsLockdownActive)
            rate *= 1.25f;
        else
            rate *= 0.5f;

        if (Random.Shared.NextDouble() >= rate)
            return;

        ExecuteTheft(world, theft);
    }

    private static void ExecuteTheft(GameWorld world, CiTheftObjectiveState theft)
    {
        var room = world.FindStructure(theft.TargetRoomId);
        // If the room is gone or now holds a different SCP, the objective ends quietly: no theft
        // is counted and no breach or penalty follows.
        if (room == null || room.AssignedScpId != theft.TargetScpId)
        {
            theft.Resolved = true;
            world.CiInsurgency.ActiveTheft = null;
            return;
        }

        theft.Resolved = true;
        world.CiInsurgency.ActiveTheft = null;
        // The counter rises before the consequences run, so the soft-lose check sees this theft.
        world.CiInsurgency.SuccessfulThefts++;

        var label = world.ScpRegistry.Get(theft.TargetScpId)?.Name ?? theft.TargetScpId;
        ScpBreachRouter.TriggerBreach(world, room, theft.TargetScpId,
            $"混沌分裂者突袭成功，{label} 遭劫走。");
        HandleTheftConsequences(world, theft.TargetScpId);
    }

    private static void HandleTheftConsequences(GameWorld world, string scpId)
    {
        var scp = world.ScpRegistry.Get(scpId);
        var mission = world.ActiveMission;
        // Stealing the target of an active, unfinished ContainScp mission fails that mission with
        // a -30 audit change. In that case the general -20 rating, +3 threat and ethics case are
        // not applied.
        if (mission is { IsComplete: false, IsFailed: false } &&
            mission.Type == MissionType.ContainScp &&
            mission.TargetScpId == scpId)
        {
            MissionSystem.FailMissionImmediate(world, mission, "O5 合同 SCP 失窃", auditDelta: -30);
        }
        else
        {
            AuditSystem.AdjustRating(world, -20, "SCP 遭 CI 窃取");
            world.SiteThreatBonus += 3;
            EthicsSystem.OpenCiTheftAccountability(world, scpId);
        }

        // The soft-lose mail is sent at most once: when the stolen SCP's class is exactly "Safe"
        // and at least two thefts have succeeded.
        if (world.CiInsurgency.SuccessfulThefts >= 2 && scp?.ObjectClass == "Safe" &&
            !world.CiInsurgency.SoftLoseVariantTriggered)
        {
            world.CiInsurgency.SoftLoseVariantTriggered = true;
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.o5.softlose.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "O5 议会 — 站点降级审查",
                Body = NarrativeCatalog.FormatCiSoftLoseMail(),
                GameMinute = world.GameMinute
            });
        }

        CiCore.Broadcast(world, "CI-THEFT-FAIL", CassiePriority.Critical,
            "Hostile exfiltration successful. Containment asset lost.");
    }
}
