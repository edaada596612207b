/*
 * Runs a one-time director renewal vote. Either trigger, after two milestones or when renewal
 * completes, computes a tally, marks the vote pending and mails a proposal. TryApplyStance then
 * resolves the vote from that mail, applies the chosen stance's effects and sends a result mail.
 * The Pending and Resolved flags on NarrativeCampaign stop a second offer or a second answer.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>Director tenure decision via abstract O5 council voting tally.</summary>
public static class O5CouncilVoteSystem
{
    private static readonly decimal ObservationIncomePenalty = 2500m;

    public static (int For, int Against, int Abstain) ComputeTally(GameWorld world)
    {
        var narrative = world.NarrativeCampaign;
        var audit = world.SiteAuditRating;
        var milestones = narrative.AchievedMilestones.Count;

        // forVotes is held to 4..11, so 12 - forVotes already lies within 1..8 and the clamp on
        // against never changes it; abstain is therefore always 1 of 13. Example: audit 60 and 2
        // milestones give 5+4+2 = 11 for, 1 against, 1 abstain. Audit 0 and no milestones give 5
        // for, 7 against, 1 abstain.
        var forVotes = Math.Clamp(5 + audit / 15 + milestones, 4, 11);
        var against = Math.Clamp(13 - forVotes - 1, 1, 8);
        var abstain = 13 - forVotes - against;
        return (forVotes, against, abstain);
    }

    public static void TryTriggerAfterMilestone(GameWorld world)
    {
        if (world.Outcome != GameOutcome.Playing)
            return;
        // Either flag blocks a new offer, so at most one proposal is made through this path.
        if (world.NarrativeCampaign.O5VoteResolved || world.NarrativeCampaign.O5VotePending)
            return;

        var narrative = world.NarrativeCampaign;
        if (narrative.AchievedMilestones.Count < 2)
            return;

        BeginVoteOffer(world);
    }

    public static void TryTriggerOnRenewalComplete(GameWorld world)
    {
        if (world.Outcome != GameOutcome.Playing)
            return;
        if (world.NarrativeCampaign.O5VoteResolved || world.NarrativeCampaign.O5VotePending)
            return;

        // Unlike the milestone trigger, this path needs no minimum milestone count.
        BeginVoteOffer(world);
    }

    private static void BeginVoteOffer(GameWorld world)
    {
        var narrative = world.NarrativeCampaign;
        var (forVotes, against, abstain) = ComputeTally(world);
        narrative.O5VotePending = true;
        narrative.O5VoteTallyFor = forVotes;
        narrative.O5VoteTallyAgainst = against;
        narrative.O5VoteTallyAbstain = abstain;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.o5.vote.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "O5 议会 — 主管续任表决摘要",
            Body = NarrativeCatalog.FormatO5CouncilVoteMail(world, forVotes, against, abstain),
            GameMinute = world.GameMinute,
            IsO5CouncilVoteProposal = true
        });
        world.AddEvent("O5 议会投票", "O5 议会就站点主管续任举行抽象表决，请在邮件内提交立场陈述。");
    }

    public static bool TryApplyStance(GameWorld world, MailMessage mail, O5VoteStance stance)
    {
        // Mails that are not the proposal, or were already answered, are rejected, so a stance
        // applies only once even if this is called again.
        if (!mail.IsO5CouncilVoteProposal || mail.O5CouncilVoteChoiceTaken)
            return false;
        if (stance == O5VoteStance.None)
            return false;

        mail.O5CouncilVoteChoiceTaken = true;
        var narrative = world.NarrativeCampaign;
        // Clearing Pending and setting Resolved stops both triggers from offering another vote.
        narrative.O5VotePending = false;
        narrative.O5VoteResolved = true;
        narrative.VoteStance = stance;

        switch (stance)
        {
            case O5VoteStance.RenewStatement:
                AuditSystem.AdjustRating(world, 2, "O5 续任陈述");
                FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Bureaucratic, 2);
                break;
            case O5VoteStance.ObservationPeriod:
                // Adds a recurring 2500 to the monthly income penalty. It is applied at most once,
                // because the vote cannot be resolved twice.
                world.MonthlyIncomePenalty += ObservationIncomePenalty;
                FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Pragmatic, 1);
                break;
            case O5VoteStance.Abstain:
                AuditSystem.AdjustRating(world, -1, "O5 表决弃权");
                FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Pragmatic, -1);
                break;
        }

        NarrativeMilestoneSystem.UnlockCodex(world, "codex.o5.vote");
        NarrativeTimelineRecorder.RecordO5Vote(world, stance);
        CassieAlertHelper.Broadcast(world, "O5-VOTE-01", CassiePriority.Attention,
            "O5 council vote recorded. Fendeza tenure continues under standard operations.",
            $"o5:vote:{world.GameDay}", 20160, 5f);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.o5.vote.result.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "O5 表决已归档 — 站点继续运营",
            Body = NarrativeCatalog.FormatO5CouncilVoteResultMail(stance, world),
            GameMinute = world.GameMinute
        });
        world.AddEvent("O5 议会投票", "续任表决立场已提交，站点继续常规运营。");
        return true;
    }
}
