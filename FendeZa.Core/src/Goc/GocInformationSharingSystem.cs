/*
 * Runs a GOC information-sharing agreement through proposal, reply and expiry. Once per game day
 * Update applies an active agreement's drift to the anomaly index and CI pressure and ends the
 * agreement when its expiry day arrives. It may then raise a new proposal when the index is high
 * and either GOC attention is high or an observer is present, and CanPropose passes;
 * TryRequestProposal sends one on demand under the same gate. The proposal arrives as a mail, and
 * TryApplyChoice turns the reply into a limited or deep fourteen-day agreement or a refusal, each
 * with its own costs. ProposalPending and LastProposalDay in world.GocInformationSharing tie the
 * mail to the cooldowns.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Goc;

/// <summary>GOC 信息共享框架协议：张力衰减、CI 压力、急救延长与 MTF 捕获修正。</summary>
public static class GocInformationSharingSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;
        if (world.GameMinute % 1440 != 0)
            return;

        // Daily effects run before the expiry check, so the last day still gets them; the proposal
        // check runs afterwards, once the agreement may have ended.
        if (world.GocInformationSharing.Active)
        {
            ApplyDailyEffects(world);
            TryExpireAgreement(world);
        }

        TryTriggerProposal(world);
    }

    public static bool IsActive(GameWorld world) => world.GocInformationSharing.Active;

    /// <summary>UN 合作窗口内不允许接受 GOC 协议。</summary>
    public static bool IsBlockedByUnImmunity(GameWorld world) =>
        world.GameDay < world.UnAnomalyContact.ImmunityUntilDay;

    public static bool CanPropose(GameWorld world, out string reason)
    {
        // Checks run in a fixed order, and the first one that fails supplies the reason.
        reason = null;
        var state = world.GocInformationSharing;

        if (state.Active)
        {
            reason = "信息共享协议生效中。";
            return false;
        }

        if (state.ProposalPending)
        {
            reason = "已有待答复的 PSYCHE 提案。";
            return false;
        }

        if (IsBlockedByUnImmunity(world))
        {
            reason = "UN 外交免疫期内不可签署 GOC 协议。";
            return false;
        }

        if (world.GameDay < 21)
        {
            reason = "游戏日不足（需 ≥21）。";
            return false;
        }

        // The cooldown counts from the last proposal or reply; an agreement accepted on day 30
        // expires on day 44, yet proposals stay blocked until day 75.
        if (state.LastProposalDay >= 0 &&
            world.GameDay - state.LastProposalDay < 45)
        {
            reason = "提案冷却中（45 日）。";
            return false;
        }

        if (world.GlobalAnomalyIndex < 50f)
        {
            reason = "GAI 不足（需 ≥50%）。";
            return false;
        }

        if (world.SiteAuditRating < 40)
        {
            reason = "审计过低（需 ≥40），O5 禁止外泄。";
            return false;
        }

        // Also catches an unanswered proposal mail when the pending flag is clear.
        if (world.Mails.Any(m => m.IsGocInfoShareProposal && !m.GocInfoShareChoiceTaken))
        {
            reason = "已有待答复的 PSYCHE 提案邮件。";
            return false;
        }

        return true;
    }

    public static bool TryRequestProposal(GameWorld world, out string message)
    {
        message = null;
        // Any failure reason from CanPropose is passed straight out as the message.
        if (!CanPropose(world, out message))
            return false;

        SendProposalMail(world);
        message = "GOC PSYCHE Division 信息共享提案已发送至邮件。";
        return true;
    }

    public static bool TryApplyChoice(GameWorld world, MailMessage mail, GocInfoShareChoice choice, out string reason)
    {
        reason = null;
        if (!mail.IsGocInfoShareProposal)
        {
            reason = "非信息共享提案。";
            return false;
        }

        if (mail.GocInfoShareChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }

        // The mail is marked answered and the proposal cooldown restarted before the choice is
        // applied; the default branch restores the mail flags and the pending flag.
        mail.GocInfoShareChoiceTaken = true;
        mail.GocInfoShareChoiceKind = choice;
        world.GocInformationSharing.ProposalPending = false;
        world.GocInformationSharing.LastProposalDay = world.GameDay;

        switch (choice)
        {
            case GocInfoShareChoice.Limited:
                // Limited tier: index −8, site threat −1 if above zero, audit −3 and CI pressure
                // +8.
                ActivateAgreement(world, GocInfoShareChoice.Limited);
                world.GlobalAnomalyIndex = Math.Max(
                    0f,
                    world.GlobalAnomalyIndex - 8f);
                if (world.SiteThreatLevel > 0)
                    world.SiteThreatLevel = Math.Max(0, world.SiteThreatLevel - 1);
                AuditSystem.AdjustRating(world, -3, "GOC 有限情报共享");
                AdjustCiPressure(world, 8f);
                FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Bureaucratic, 2);
                reason = "已签署有限信息共享协议（编目摘要）。";
                break;

            case GocInfoShareChoice.Deep:
                // Deep tier: index −15, attention −10, audit −6, CI pressure +15, one more
                // intel-leak debt and a one-in-four chance of an ethics review.
                ActivateAgreement(world, GocInfoShareChoice.Deep);
                world.GlobalAnomalyIndex = Math.Max(
                    0f,
                    world.GlobalAnomalyIndex - 15f);
                world.GocAttentionLevel = Math.Max(
                    0f,
                    world.GocAttentionLevel - 10f);
                AuditSystem.AdjustRating(world, -6, "GOC 深度情报共享");
                AdjustCiPressure(world, 15f);
                world.GocInformationSharing.IntelLeakDebt++;
                FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Pragmatic, 4);
                if (Random.Shared.NextDouble() < 0.25)
                    EthicsSystem.OpenGocIntelSharingReview(world);
                reason = "已签署深度信息共享协议（收容布局与编册摘要）。";
                break;

            // Refusal only raises GOC attention by 3, capped at 100.
            case GocInfoShareChoice.Decline:
                world.GocAttentionLevel = Math.Min(
                    100f,
                    world.GocAttentionLevel + 3f);
                FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Aggressive, 2);
                reason = "已拒绝 GOC PSYCHE Division 信息共享提案。";
                break;

            default:
                mail.GocInfoShareChoiceTaken = false;
                mail.GocInfoShareChoiceKind = GocInfoShareChoice.None;
                world.GocInformationSharing.ProposalPending = true;
                reason = "无效选项。";
                return false;
        }

        world.AddEvent("信息共享协议", reason, GameEventSeverity.Info, GameEventCategory.Unknown);
        return true;
    }

    /// <summary>
    /// Only an active deep-tier agreement cuts the capture penalty, by 0.05.
    /// </summary>
    public static float GetMtfCapturePenaltyReduction(GameWorld world)
    {
        if (!world.GocInformationSharing.Active ||
            world.GocInformationSharing.ActiveTier != GocInfoShareChoice.Deep)
            return 0f;

        return 0.05f;
    }

    public static int GetDaysRemaining(GameWorld world)
    {
        if (!world.GocInformationSharing.Active)
            return 0;

        // Zero once the expiry day is reached or passed.
        return Math.Max(0, world.GocInformationSharing.ExpiresDay - world.GameDay);
    }

    private static void TryTriggerProposal(GameWorld world)
    {
        // Automatic proposals need an index of at least 55, above the 50 that CanPropose requires,
        // and either an active observer or attention of at least 50.
        if (world.GlobalAnomalyIndex < 55f)
            return;

        if (!GocObserverSystem.IsActive(world) && world.GocAttentionLevel < 50f)
            return;

        if (!CanPropose(world, out _))
            return;

        SendProposalMail(world);
    }

    private static void SendProposalMail(GameWorld world)
    {
        var state = world.GocInformationSharing;
        // Set when the mail is sent, so the pending check and the 45-day cooldown stop duplicate
        // proposals before any reply.
        state.ProposalPending = true;
        state.LastProposalDay = world.GameDay;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.goc.intel.{world.GameMinute}",
            Sender = "GOC PSYCHE Division（经由 O5 转发）",
            Subject = "非正式情报共享协议提案",
            Body = NarrativeCatalog.FormatGocInfoShareProposalMail(
                world.GlobalAnomalyIndex,
                world.GocAttentionLevel,
                GocObserverSystem.IsActive(world)),
            GameMinute = world.GameMinute,
            IsGocInfoShareProposal = true
        });

        world.AddEvent("信息共享协议", "GOC PSYCHE Division 提出非正式情报共享提案。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);

        const string cooldownKey = "goc-intel-proposal";
        // Announces at most once per 720 minutes; the mail and event are added either way.
        if (!world.Cassie.IsOnResponseCooldown(cooldownKey, world.GameMinute, 720))
        {
            world.Cassie.MarkResponseCooldown(cooldownKey, world.GameMinute);
            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "GOC-INTEL-01",
                Headline = "外交函件。",
                Message = "GOC PSYCHE liaison proposes information sharing accord.",
                Priority = CassiePriority.Attention,
                GameMinute = world.GameMinute,
                HoldSeconds = 5f
            }, cooldownKey, 720);
        }
    }

    private static void ActivateAgreement(GameWorld world, GocInfoShareChoice tier)
    {
        var state = world.GocInformationSharing;
        state.Active = true;
        state.ActiveTier = tier;
        // Lasts 14 game days; TryExpireAgreement ends it once GameDay reaches this day.
        state.ExpiresDay = world.GameDay + 14;
    }

    private static void ApplyDailyEffects(GameWorld world)
    {
        // Each day while active: index −0.5, down to 0, and CI pressure +0.3.
        world.GlobalAnomalyIndex = Math.Max(
            0f,
            world.GlobalAnomalyIndex - 0.5f);
        AdjustCiPressure(world, 0.3f);
    }

    private static void TryExpireAgreement(GameWorld world)
    {
        var state = world.GocInformationSharing;
        if (world.GameDay < state.ExpiresDay)
            return;

        // Tier and debt are read before the state is cleared so the conclusion mail describes the
        // agreement that just ended.
        var endedTier = state.ActiveTier;
        var leakDebt = state.IntelLeakDebt;
        state.Active = false;
        state.ActiveTier = GocInfoShareChoice.None;
        state.ExpiresDay = -1;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.goc.intel.end.{world.GameMinute}",
            Sender = "GOC PSYCHE Division（经由 O5 转发）",
            Subject = "信息共享协议到期通知",
            Body = NarrativeCatalog.FormatGocInfoShareConclusionMail(endedTier, leakDebt),
            GameMinute = world.GameMinute
        });

        world.AddEvent("信息共享协议", "GOC PSYCHE Division 信息共享协议已到期。", GameEventSeverity.Info, GameEventCategory.Unknown);
        Announce(world, "GOC-INTEL-OK", "GOC information sharing accord expired.");
    }

    /// <summary>
    /// Keeps CI pressure within 0–100.
    /// </summary>
    private static void AdjustCiPressure(GameWorld world, float delta) =>
        world.CiInfiltrationPressure = Math.Clamp(world.CiInfiltrationPressure + delta, 0f, 100f);

    private static void Announce(GameWorld world, string code, string message)
    {
        // Uses the lower-cased code as the cooldown key, with a 4-second hold.
        var cd = code.ToLowerInvariant();
        if (world.Cassie.IsOnResponseCooldown(cd, world.GameMinute, 720))
            return;

        world.Cassie.MarkResponseCooldown(cd, world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "GOC 通告。",
            Message = message,
            Priority = CassiePriority.Attention,
            GameMinute = world.GameMinute,
            HoldSeconds = 4f
        }, cd, 720);
    }
}
