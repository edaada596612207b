/*
 * Runs a one-off GOC joint response against a single roaming SCP. An escalation at stage 3 or
 * higher can place a proposal mail. Accepting that mail (TryApplyChoice) or requesting directly
 * (TryRequestActive) both go through TryAuthorize, which charges the cost and sets the timeline.
 * CanAuthorize holds every gate and is rechecked at each step, so a proposal can still fail if
 * conditions changed while it waited. Update then engages the QRF at the arrival minute, which
 * freezes the target's stage, and closes the operation at its completion minute.
 */
using System;
using System.Linq;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Goc;

/// <summary>
/// Single-breach joint operation with GOC PHYSICS Division.
/// </summary>
public static class GocJointOperationSystem
{
    /// <summary>
    /// Engagement and completion are both checked on every call, so one large delta can engage and
    /// complete in the same call. Example: authorized at minute 1000 gives arrival at 1120 and
    /// completion at 1600; engaged on the 1120 tick, the freeze lasts until 1480.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        var joint = world.GocJointOperation;
        if (!joint.Active)
            return;

        if (!joint.Engaged && world.GameMinute >= joint.ArrivesAtMinute)
        {
            joint.Engaged = true;
            // The six hours count from the tick that engages, not from ArrivesAtMinute, so a late
            // tick also pushes back the end of the freeze.
            joint.StageFreezeUntilMinute = world.GameMinute + 6 * 60;
            Announce(world, "GOC-JNT-02", "GOC PHYSICS QRF element engaging breach target.");
        }

        // Completion does not require engagement, and recontainment is judged only by whether the
        // target is absent from the roaming entities at this moment.
        if (world.GameMinute >= joint.CompletesAtMinute)
            Complete(world, recontained: IsTargetRecontained(world, joint.TargetScpId));
    }

    public static void OnEscalationStage(GameWorld world, ScpMapEntity entity, int stage)
    {
        // Only stage 3 and above can produce a proposal, which matches the stage gate in
        // CanAuthorize.
        if (stage < 3)
            return;

        TryOfferProposal(world, entity.ScpDefinitionId);
    }

    /// <summary>
    /// Checks run in order and the first failing one sets reason, so the player sees one cause at a
    /// time; reason stays null on success.
    /// </summary>
    public static bool CanAuthorize(GameWorld world, out string? reason)
    {
        reason = null;
        var joint = world.GocJointOperation;

        if (joint.Active)
        {
            reason = "联合作战已在进行中。";
            return false;
        }
        if (joint.UseCount >= 2)
        {
            reason = "本存档联合作战次数已达上限（2）。";
            return false;
        }
        if (joint.LastUsedMinute >= 0
            && (world.GameMinute - joint.LastUsedMinute) / 1440L < 35)
        {
            reason = "全站冷却中（35 日）。";
            return false;
        }
        if (world.GocStrikeCountdown.Active)
        {
            reason = "GOC 打击倒计时期间不可联合作战。";
            return false;
        }
        // GAI must lie in [50, 80); each bound is checked separately so that each gets its own
        // message.
        if (world.GlobalAnomalyIndex < 50f)
        {
            reason = "GAI 不足（需 ≥50%）。";
            return false;
        }
        if (world.GlobalAnomalyIndex >= 80f)
        {
            reason = "GAI 过高，PHYSICS Division 拒绝协同。";
            return false;
        }
        if (!HasGocRelationship(world))
        {
            reason = "需 GOC 观察员驻站或情报共享协议。";
            return false;
        }

        // Exactly one roaming entity is required, so zero, two or more entities all give null
        // here.
        var target = GetSingleBreachTarget(world);
        if (target == null)
        {
            reason = "需恰好 1 个实体型 breach。";
            return false;
        }
        if (target.EscalationStage < 3)
        {
            reason = "升级未达阶段 3。";
            return false;
        }
        if (world.GocLockedScpIds.Contains(target.ScpDefinitionId))
        {
            reason = "目标已进入 GOC 锁，不可联合作战。";
            return false;
        }

        var cost = GetCost(world);
        if (world.Balance < cost)
        {
            reason = $"余额不足（需 ¥{cost:N0}）。";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true only when a new proposal mail was added. scpId must be the single roaming
    /// target, so an escalation of any other entity offers nothing.
    /// </summary>
    public static bool TryOfferProposal(GameWorld world, string scpId)
    {
        if (world.Outcome != GameOutcome.Playing)
            return false;

        var joint = world.GocJointOperation;
        if (joint.ProposalPending || joint.Active)
            return false;

        if (!CanAuthorize(world, out _))
            return false;

        var target = GetSingleBreachTarget(world);
        if (target == null || target.ScpDefinitionId != scpId)
            return false;

        // already has pending joint mail?
        if (world.Mails.Any(m => m.IsGocJointOpProposal && !m.GocJointOpChoiceTaken))
            return false;

        // ProposalPending blocks further offers until TryApplyChoice clears it, and
        // PendingTargetScpId serves as the fallback target when the mail carries none.
        joint.ProposalPending = true;
        joint.PendingTargetScpId = scpId;
        var def = world.ScpRegistry.Get(scpId);
        var cost = GetCost(world);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.goc.joint.{scpId}.{world.GameMinute}",
            Sender = "GOC PSYCHE Division（经由 O5 转发）",
            Subject = $"蓝绿联合作战提案 — {def?.Name ?? scpId}",
            Body = NarrativeCatalog.FormatGocJointOpProposalMail(def?.Name ?? scpId, scpId, cost),
            GameMinute = world.GameMinute,
            IsGocJointOpProposal = true,
            GocJointOpTargetScpId = scpId
        });

        Announce(world, "GOC-JNT-01", "GOC joint breach response proposal received.");
        world.AddEvent("蓝绿合作", $"PSYCHE Division 提议对 {def?.Name ?? scpId} 实施单次联合作战。", GameEventSeverity.Critical);
        return true;
    }

    /// <summary>
    /// Direct path that skips the proposal mail. It adds an audit floor of 45, which the mail path
    /// does not check, and targets whichever single breach is roaming now.
    /// </summary>
    public static bool TryRequestActive(GameWorld world, out string message)
    {
        message = "";
        if (world.SiteAuditRating < 45)
        {
            message = "审计不足（需 ≥45）。";
            return false;
        }

        var target = GetSingleBreachTarget(world);
        if (target == null)
        {
            message = "无符合条件的单次 breach。";
            return false;
        }

        if (!TryAuthorize(world, target.ScpDefinitionId, out var reason))
        {
            message = reason ?? "授权失败。";
            return false;
        }

        message = "GOC 联合作战已授权，PHYSICS QRF  inbound。";
        return true;
    }

    /// <summary>
    /// The mail is marked answered and ProposalPending is cleared before authorization is tried, so
    /// a failed authorization still uses up the reply and the same mail cannot be answered twice.
    /// </summary>
    public static bool TryApplyChoice(GameWorld world, MailMessage mail, GocJointOpChoice choice, out string? reason)
    {
        reason = null;
        if (!mail.IsGocJointOpProposal)
        {
            reason = "非联合作战提案。";
            return false;
        }
        if (mail.GocJointOpChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }

        mail.GocJointOpChoiceTaken = true;
        mail.GocJointOpChoiceKind = choice;
        world.GocJointOperation.ProposalPending = false;

        if (choice == GocJointOpChoice.Decline)
        {
            Announce(world, "GOC-JNT-DENY", "Joint operation request declined.");
            return true;
        }

        // Falls back to the pending target, then to an empty id; the id is compared against the
        // roaming target here, since CanAuthorize does not compare it.
        var scpId = mail.GocJointOpTargetScpId ?? world.GocJointOperation.PendingTargetScpId ?? "";
        var target = GetSingleBreachTarget(world);
        if (target != null && target.ScpDefinitionId != scpId)
        {
            reason = "提案目标已不再是当前 breach。";
            return false;
        }
        return TryAuthorize(world, scpId, out reason);
    }

    /// <summary>
    /// Charges the cost, lowers audit by 3 and raises GOC attention by 4 (capped at 100), then sets
    /// arrival 120 and completion 600 minutes from now. UseCount and LastUsedMinute feed the
    /// two-use limit and the 35-day cooldown in CanAuthorize.
    /// </summary>
    public static bool TryAuthorize(GameWorld world, string scpId, out string? reason)
    {
        reason = null;
        if (!CanAuthorize(world, out reason))
            return false;

        var cost = GetCost(world);
        world.Balance -= cost;
        AuditSystem.AdjustRating(world, -3, "GOC 联合作战");
        world.GocAttentionLevel = Math.Min(100f, world.GocAttentionLevel + 4f);

        var joint = world.GocJointOperation;
        joint.Active = true;
        joint.TargetScpId = scpId;
        joint.StartedMinute = world.GameMinute;
        joint.ArrivesAtMinute = world.GameMinute + 120L;
        joint.CompletesAtMinute = world.GameMinute + 600L;
        joint.LastUsedMinute = world.GameMinute;
        joint.UseCount++;
        joint.PendingTargetScpId = null;

        var def = world.ScpRegistry.Get(scpId);
        // Only definitions that need live recovery can roll the 25% ethics review. The generator
        // is seeded with the game minute, so the same minute gives the same roll.
        if (def?.RequiresLiveRecovery == true && new Random((int)world.GameMinute).NextDouble() < 0.25)
            EthicsSystem.OpenGocJointOpLethalForceReview(world, scpId);

        Announce(world, "GOC-JNT-01", "GOC PHYSICS QRF authorized. Element inbound.");
        world.AddEvent("蓝绿合作", $"GOC QRF 已授权，目标 {def?.Name ?? scpId}。", GameEventSeverity.Critical);
        return true;
    }

    /// <summary>Additive recontain chance bonus while joint op targets this SCP.</summary>
    public static float GetRecontainBonus(GameWorld world, string scpId)
    {
        var joint = world.GocJointOperation;
        // Gives no bonus during the arrival phase; the QRF must have engaged.
        if (!joint.Active || !joint.Engaged || joint.TargetScpId != scpId)
            return 0f;

        // Example: 0.12 normally, 0.15 under Deep information sharing.
        var bonus = 0.12f;
        if (world.GocInformationSharing.ActiveTier == GocInfoShareChoice.Deep)
            bonus += 0.03f;
        return bonus;
    }

    /// <summary>
    /// True only for the targeted SCP, and only for the six hours after engagement that Update
    /// sets.
    /// </summary>
    public static bool IsStageFrozen(GameWorld world, string scpId)
    {
        var joint = world.GocJointOperation;
        return joint.Active
               && joint.Engaged
               && joint.TargetScpId == scpId
               && world.GameMinute < joint.StageFreezeUntilMinute;
    }

    /// <summary>
    /// With these values the result is 110,000, or 95,000 under Deep sharing, so the 50,000 floor
    /// does not change it.
    /// </summary>
    public static decimal GetCost(GameWorld world)
    {
        var cost = 110_000m;
        if (world.GocInformationSharing.ActiveTier == GocInfoShareChoice.Deep)
            cost -= 15_000m;
        return Math.Max(50_000m, cost);
    }

    /// <summary>
    /// Checks active, then pending proposal, then availability; an empty string means none of these
    /// applies.
    /// </summary>
    public static string GetStatusLabel(GameWorld world)
    {
        var joint = world.GocJointOperation;
        if (joint.Active)
        {
            var def = world.ScpRegistry.Get(joint.TargetScpId ?? "");
            if (!joint.Engaged)
                return $"GOC QRF 抵达中 · {def?.Name ?? joint.TargetScpId}";
            return $"GOC 联合作战 · {def?.Name ?? joint.TargetScpId} · 接战中";
        }

        if (joint.ProposalPending)
            return "GOC 联合作战提案待答复";

        if (CanAuthorize(world, out _))
            return "GOC 联合作战可用（单次 breach）";

        return "";
    }

    private static ScpMapEntity? GetSingleBreachTarget(GameWorld world)
    {
        var roaming = ScpBreachQuery.GetRoamingEntities(world).ToList();
        return roaming.Count == 1 ? roaming[0] : null;
    }

    private static bool HasGocRelationship(GameWorld world) =>
        world.GocObserver.Active || world.GocInformationSharing.Active;

    /// <summary>
    /// A null or empty id counts as not recontained.
    /// </summary>
    private static bool IsTargetRecontained(GameWorld world, string scpId)
    {
        if (string.IsNullOrEmpty(scpId))
            return false;
        return !ScpBreachQuery.GetRoamingEntities(world).Any(e => e.ScpDefinitionId == scpId);
    }

    private static void Complete(GameWorld world, bool recontained)
    {
        world.GocJointOperation.ClearActive();
        Announce(world, "GOC-JNT-OK", recontained
            ? "GOC element exfiltrated. Target recontained."
            : "GOC joint operation window closed.");
        world.AddEvent("蓝绿合作", recontained ? "GOC QRF 撤离，目标已重收容。" : "GOC 联合作战窗口结束。", GameEventSeverity.Info);
    }

    private static void Announce(GameWorld world, string code, string message)
    {
        // Each code is held off for 720 game minutes (12 hours) under the key goc.jnt.<code>, and
        // a repeat inside that span is dropped without notice.
        if (world.Cassie.IsOnResponseCooldown($"goc.jnt.{code}", world.GameMinute, 720))
            return;
        world.Cassie.Enqueue(new Cassie.CassieAnnouncement
        {
            Code = code,
            Headline = "GOC 通告",
            Message = message,
            Priority = Cassie.CassiePriority.Critical,
            GameMinute = world.GameMinute
        }, $"goc.jnt.{code}", 720);
    }
}
