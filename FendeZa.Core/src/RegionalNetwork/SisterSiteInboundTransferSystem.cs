/*
 * Runs a once-per-game-day state machine that brings an SCP from a sister site to this site's
 * GATE, with all of its state kept in world.RegionalNetwork. Update switches on InboundPhase. In
 * None it may mail a proposal, which the player answers through TryAcceptProposal or
 * TryDeclineProposal, or which times out after two days. In InTransit it may roll up to two
 * en-route events or complete the arrival. In EventPending it waits one day for
 * TryApplyEventChoice before applying a fallback choice. Arrival, decline, timeout and failure all
 * end in ResetInbound, which clears the transfer fields but keeps LastInboundCompletedDay, the
 * anchor of the 60-day cooldown between transfers.
 */
using System;
using System.Linq;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RegionalNetwork;

/// <summary>姐妹站 SCP 入境押运。</summary>
public static class SisterSiteInboundTransferSystem
{
    /// <summary>
    /// Candidate origins; TryOfferProposal picks one uniformly with the rng passed to Update.
    /// </summary>
    private static readonly string[] SourceSites = { "Site-17", "Site-19", "Site-██" };

    /// <summary>
    /// Acts only while the game is still being played, and only on ticks where GameMinute is an
    /// exact multiple of MinutesPerDay, so each phase advances at most one step per game day.
    /// </summary>
    public static void Update(GameWorld world, Random rng)
    {
        if (world.Outcome != GameOutcome.Playing)
        {
            return;
        }

        if (world.GameMinute % GameCalendar.MinutesPerDay != 0L)
        {
            return;
        }

        // Completed has no case. CompleteArrival sets it and then calls ResetInbound in the same
        // call, so within this class Update never sees it.
        switch (world.RegionalNetwork.InboundPhase)
        {
            case InboundTransferPhase.None:
                TryOfferProposal(world, rng);
                break;
            case InboundTransferPhase.ProposalPending:
                ProcessProposalTimeout(world);
                break;
            case InboundTransferPhase.InTransit:
                ProcessTransit(world, rng);
                break;
            case InboundTransferPhase.EventPending:
                ProcessEventTimeout(world);
                break;
        }
    }

    /// <summary>
    /// True while the SCP is on the road, including while an en-route event awaits a decision.
    /// </summary>
    public static bool IsInTransit(GameWorld world)
    {
        var p = world.RegionalNetwork.InboundPhase;
        return p is InboundTransferPhase.InTransit or InboundTransferPhase.EventPending;
    }

    /// <summary>
    /// Remaining days use integer division and are clamped at 0. For example, an arrival 2.5 days
    /// away shows 2, and an overdue one shows 0. Phases not listed, including None, give an empty
    /// string.
    /// </summary>
    public static string GetStatusLabel(GameWorld world)
    {
        var rn = world.RegionalNetwork;
        return rn.InboundPhase switch
        {
            InboundTransferPhase.ProposalPending => "姐妹站入境邀约 · 待答复",
            InboundTransferPhase.InTransit =>
                $"{rn.InboundSourceSite} → GATE · 剩余 {Math.Max(0L, (rn.InboundArrivalMinute - world.GameMinute) / GameCalendar.MinutesPerDay)} 日",
            InboundTransferPhase.EventPending =>
                rn.PendingEventChoiceTaken
                    ? $"押运途中事件 · {GetEventLabel(rn.PendingEventKind)}"
                    : $"押运途中 · {GetEventLabel(rn.PendingEventKind)} · 待处置",
            _ => ""
        };
    }

    /// <summary>
    /// Returns false and changes nothing if the mail is not a proposal, was already answered, the
    /// phase has moved on (for example after a timeout) or the balance is below the quoted cost.
    /// </summary>
    public static bool TryAcceptProposal(GameWorld world, MailMessage mail)
    {
        if (!mail.IsSisterSiteInboundProposal || mail.SisterSiteInboundChoiceTaken)
        {
            return false;
        }

        var rn = world.RegionalNetwork;
        if (rn.InboundPhase != InboundTransferPhase.ProposalPending || rn.InboundScpId == null)
        {
            return false;
        }

        if (world.Balance < rn.InboundLogisticsCost)
        {
            return false;
        }

        mail.SisterSiteInboundChoiceTaken = true;
        mail.SisterSiteInboundAccepted = true;
        // The balance drops by whatever DeductSpend returns for this Construction-category spend.
        world.Balance -= ProjectBudgetSystem.DeductSpend(
            world,
            ProjectBudgetCategory.Construction,
            rn.InboundLogisticsCost);

        // Next(4) yields 0–3, so the ETA is 5–8 days. The roll uses Random.Shared rather than the
        // rng passed to Update.
        var days = 5 + Random.Shared.Next(4);
        rn.InboundPhase = InboundTransferPhase.InTransit;
        // Acceptance can happen mid-day, so the arrival minute need not fall on a day boundary.
        // ProcessTransit uses >=, so arrival completes on the first daily tick at or after it.
        rn.InboundArrivalMinute = world.GameMinute + days * GameCalendar.MinutesPerDay;
        // Per-trip counters start fresh; ProcessTransit caps en-route events at two.
        rn.InboundEventsTriggered = 0;
        rn.InboundTransferFailed = false;

        world.AddEvent("姐妹站押运", $"已接受 {rn.InboundSourceSite} 入境押运，预计 {days} 日抵达 GATE。");
        CassieAlertHelper.Broadcast(world, "LOG-TRN-01", CassiePriority.Attention,
            $"Inbound SCP transfer authorized from {rn.InboundSourceSite}. ETA {days} days.",
            "log:trn:01", 720, 5f);
        return true;
    }

    /// <summary>
    /// No balance check is made. ResetInbound leaves LastInboundCompletedDay alone, so a decline
    /// does not start the 60-day cooldown, and a new proposal can be offered on the next daily tick
    /// that passes the gates.
    /// </summary>
    public static bool TryDeclineProposal(GameWorld world, MailMessage mail)
    {
        if (!mail.IsSisterSiteInboundProposal || mail.SisterSiteInboundChoiceTaken)
        {
            return false;
        }

        if (world.RegionalNetwork.InboundPhase != InboundTransferPhase.ProposalPending)
        {
            return false;
        }

        mail.SisterSiteInboundChoiceTaken = true;
        mail.SisterSiteInboundAccepted = false;
        ResetInbound(world);
        world.AddEvent("姐妹站押运", "已拒绝姐妹站点 SCP 入境邀约。");
        return true;
    }

    /// <summary>
    /// The two paid options are refused when the balance is below the amount ApplyEventChoice later
    /// deducts: 45000 for CiMtfEscort and 20000 for ContainerStabilize. The choice is not checked
    /// against the pending event kind; ApplyEventChoice ignores choices that its branch for that
    /// kind does not handle.
    /// </summary>
    public static bool TryApplyEventChoice(GameWorld world, MailMessage mail, InboundEventChoice choice)
    {
        if (!mail.IsSisterSiteInboundEvent || mail.SisterSiteInboundEventChoiceTaken)
        {
            return false;
        }

        var rn = world.RegionalNetwork;
        if (rn.InboundPhase != InboundTransferPhase.EventPending)
        {
            return false;
        }

        if (choice == InboundEventChoice.CiMtfEscort && world.Balance < 45000m)
        {
            return false;
        }

        if (choice == InboundEventChoice.ContainerStabilize && world.Balance < 20000m)
        {
            return false;
        }

        mail.SisterSiteInboundEventChoiceTaken = true;
        mail.SisterSiteInboundEventChoice = choice;
        rn.PendingEventChoiceTaken = true;
        rn.PendingEventChoice = choice;

        ApplyEventChoice(world, rn.PendingEventKind, choice);
        // ApplyEventChoice can call FailTransfer, which resets the phase to None. Transit resumes
        // only if the phase is still EventPending, so a failed transfer is not revived.
        if (rn.InboundPhase == InboundTransferPhase.EventPending)
        {
            rn.InboundPhase = InboundTransferPhase.InTransit;
            rn.PendingEventKind = InboundTransferEventKind.None;
        }

        return true;
    }

    /// <summary>
    /// A negative InboundArrivalRiskUntilDay means no risk window is set. The window is inclusive:
    /// until-day 57 applies through day 57 and ends on day 58. ResetInbound does not clear these
    /// fields, so the window can outlast the transfer itself. The ID match is a case-sensitive
    /// string comparison.
    /// </summary>
    public static float GetInboundArrivalRiskMultiplier(GameWorld world, string scpId)
    {
        var rn = world.RegionalNetwork;
        if (rn.InboundArrivalRiskUntilDay < 0 || world.GameDay > rn.InboundArrivalRiskUntilDay)
        {
            return 1f;
        }

        // Only the SCP that was in transit when the risk was accepted gets the 1.4x risk; any
        // other ID returns 1.
        return rn.InboundArrivalRiskScpId == scpId ? 1.4f : 1f;
    }

    /// <summary>
    /// All gates must pass. At least 60 days must have passed since the last arrival or failure (a
    /// negative value means none yet), the game day must be at least 45, the audit rating at least
    /// 55 and the peer percentile at least 50. At least one of Light and Heavy Containment must be
    /// free of density review.
    /// </summary>
    private static void TryOfferProposal(GameWorld world, Random rng)
    {
        var rn = world.RegionalNetwork;
        if (rn.LastInboundCompletedDay >= 0 && world.GameDay - rn.LastInboundCompletedDay < 60)
        {
            return;
        }

        if (world.GameDay < 45)
        {
            return;
        }

        if (world.SiteAuditRating < 55)
        {
            return;
        }

        if (world.Finance.PeerRankPercentile < 50)
        {
            return;
        }

        if (ZoneDensityHardCapSystem.IsUnderDensityReview(world, Build.SiteZone.LightContainment)
            && ZoneDensityHardCapSystem.IsUnderDensityReview(world, Build.SiteZone.HeavyContainment))
        {
            return;
        }

        var scp = PickInboundScp(world, rng);
        // With no eligible SCP the phase stays None, and the attempt repeats on the next daily
        // tick.
        if (scp == null)
        {
            return;
        }

        var src = SourceSites[rng.Next(SourceSites.Length)];
        // PickInboundScp limits threat to 4–6, so the cost is 136000–164000. For example, threat 5
        // gives 80000 + 70000 = 150000.
        var cost = 80000m + scp.ThreatLevel * 14000m;

        rn.InboundPhase = InboundTransferPhase.ProposalPending;
        rn.InboundScpId = scp.Id;
        rn.InboundSourceSite = src;
        rn.InboundLogisticsCost = cost;
        // The deadline is two days out, so ProcessProposalTimeout auto-declines on the second
        // daily tick after an offer made on a day boundary.
        rn.InboundProposalDeadlineMinute =
            world.GameMinute + 2 * GameCalendar.MinutesPerDay;

        // The mail ID embeds the game minute. Only the scp ID is stored on the mail; the accept
        // path reads cost and site from RegionalNetwork.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.inbound.offer.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = $"姐妹站点 SCP 入境押运 — {src}",
            Body = NarrativeCatalog.FormatSisterSiteInboundProposalMail(src, scp, cost),
            GameMinute = world.GameMinute,
            IsSisterSiteInboundProposal = true,
            SisterSiteInboundScpId = scp.Id
        });

        world.AddEvent("姐妹站押运", $"{src} 提议押运 {scp.Name} 至本站 GATE（邮件内答复）。");
    }

    /// <summary>
    /// The deadline is only checked on daily ticks. Answering before that tick keeps the offer
    /// open.
    /// </summary>
    private static void ProcessProposalTimeout(GameWorld world)
    {
        var rn = world.RegionalNetwork;
        if (world.GameMinute < rn.InboundProposalDeadlineMinute)
        {
            return;
        }

        ResetInbound(world);
        world.AddEvent("姐妹站押运", "入境押运邀约超时未答复，已自动拒绝。");
    }

    /// <summary>
    /// Each day there is a 35% roll while fewer than two events have occurred, and weather delays
    /// count toward the two. A successful roll returns early, so even a due arrival waits at least
    /// one more day.
    /// </summary>
    private static void ProcessTransit(GameWorld world, Random rng)
    {
        var rn = world.RegionalNetwork;
        if (rn.InboundEventsTriggered < 2
            && rng.NextDouble() < 0.35f)
        {
            TriggerTransitEvent(world, rng);
            return;
        }

        if (world.GameMinute >= rn.InboundArrivalMinute)
        {
            CompleteArrival(world);
        }
    }

    /// <summary>
    /// This runs on the daily tick after the event was raised, so the player has one day to answer
    /// the mail. Each fallback is an option that costs no money.
    /// </summary>
    private static void ProcessEventTimeout(GameWorld world)
    {
        var rn = world.RegionalNetwork;
        if (rn.PendingEventChoiceTaken)
        {
            return;
        }

        var fallback = rn.PendingEventKind switch
        {
            InboundTransferEventKind.CiAmbush => InboundEventChoice.CiAbandonEscort,
            InboundTransferEventKind.ContainerAnomaly => InboundEventChoice.ContainerAcceptRisk,
            InboundTransferEventKind.MemeticLeak => InboundEventChoice.MemeticRush,
            InboundTransferEventKind.GocCheckpoint => InboundEventChoice.GocDetour,
            _ => InboundEventChoice.None
        };

        // WeatherDelay never reaches EventPending, so None arises only for unexpected kinds. Those
        // still return to transit below without any effect.
        if (fallback != InboundEventChoice.None)
        {
            // Only the RegionalNetwork fields record the fallback, not the mail.
            // TryApplyEventChoice will still refuse that mail afterwards, because the phase is no
            // longer EventPending.
            rn.PendingEventChoiceTaken = true;
            rn.PendingEventChoice = fallback;
            ApplyEventChoice(world, rn.PendingEventKind, fallback);
        }

        if (rn.InboundPhase == InboundTransferPhase.EventPending)
        {
            rn.InboundPhase = InboundTransferPhase.InTransit;
            rn.PendingEventKind = InboundTransferEventKind.None;
        }
    }

    private static void TriggerTransitEvent(GameWorld world, Random rng)
    {
        var rn = world.RegionalNetwork;
        var kinds = new[]
        {
            InboundTransferEventKind.CiAmbush,
            InboundTransferEventKind.ContainerAnomaly,
            InboundTransferEventKind.MemeticLeak,
            InboundTransferEventKind.GocCheckpoint,
            InboundTransferEventKind.WeatherDelay
        };
        // Each of the five kinds has an equal chance.
        var kind = kinds[rng.Next(kinds.Length)];

        // Weather is resolved on the spot without a mail or a phase change. It adds a delay of 1–2
        // days and raises the stored logistics cost by 10%, for example from 150000 to 165000.
        if (kind == InboundTransferEventKind.WeatherDelay)
        {
            rn.InboundArrivalMinute += (1 + rng.Next(2)) * GameCalendar.MinutesPerDay;
            rn.InboundLogisticsCost *= 1.1m;
            rn.InboundEventsTriggered++;
            world.AddEvent("姐妹站押运", "途中恶劣天气延误，抵达时间延长。", GameEventSeverity.Warning);
            return;
        }

        // Other kinds suspend transit. ProcessTransit stops running until the choice or the
        // fallback returns the phase to InTransit.
        rn.InboundPhase = InboundTransferPhase.EventPending;
        rn.PendingEventKind = kind;
        rn.PendingEventChoiceTaken = false;
        rn.PendingEventChoice = InboundEventChoice.None;
        rn.InboundEventsTriggered++;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.inbound.event.{kind}.{world.GameMinute}",
            Sender = "站点后勤部",
            Subject = $"押运途中事件 — {GetEventLabel(kind)}",
            Body = NarrativeCatalog.FormatSisterSiteInboundEventMail(kind, rn.InboundSourceSite ?? "Site-██"),
            GameMinute = world.GameMinute,
            IsSisterSiteInboundEvent = true,
            SisterSiteInboundEventKind = kind
        });

        CassieAlertHelper.Broadcast(world, "LOG-TRN-02", CassiePriority.Critical,
            "Inbound SCP transfer crisis. Immediate disposition required.",
            "log:trn:02", 360, 5f);
    }

    /// <summary>
    /// Applies the effect of one choice for one event kind; TryApplyEventChoice and
    /// ProcessEventTimeout both use it. The log entry at the end is written for every call,
    /// including after a failure or for a choice with no effect.
    /// </summary>
    private static void ApplyEventChoice(GameWorld world, InboundTransferEventKind kind, InboundEventChoice choice)
    {
        var rn = world.RegionalNetwork;
        switch (kind)
        {
            case InboundTransferEventKind.CiAmbush:
                switch (choice)
                {
                    case InboundEventChoice.CiMtfEscort:
                        // This is charged straight to Balance, unlike the acceptance cost, which
                        // goes through ProjectBudgetSystem.
                        world.Balance -= 45000m;
                        break;
                    case InboundEventChoice.CiReroute:
                        rn.InboundArrivalMinute += 3 * GameCalendar.MinutesPerDay;
                        break;
                    case InboundEventChoice.CiAbandonEscort:
                        AuditSystem.AdjustRating(world, -5, "放弃护卫入境押运");
                        // Abandoning costs 5 audit points in every case, and also fails the
                        // transfer 40% of the time, using Random.Shared.
                        if (Random.Shared.NextDouble() < 0.4)
                        {
                            FailTransfer(world, "CI 劫道导致押运失败，SCP 已退回外站。");
                        }

                        break;
                }

                break;

            case InboundTransferEventKind.ContainerAnomaly:
                if (choice == InboundEventChoice.ContainerStabilize)
                {
                    world.Balance -= 20000m;
                }
                else
                {
                    // The risk window covers the next seven days, inclusive. For example, an event
                    // on day 50 gives the SCP a 1.4x multiplier through day 57.
                    rn.InboundArrivalRiskUntilDay = world.GameDay + 7;
                    rn.InboundArrivalRiskScpId = rn.InboundScpId;
                }

                break;

            case InboundTransferEventKind.MemeticLeak:
                // Only the first two security staff who have not evacuated are affected, or fewer
                // if fewer exist. MemeticProtocol costs them 8 points of mental state; any other
                // choice costs 15, and values are clamped at 0.
                var guards = world.Personnel.Where(p => p.Type == PersonnelType.Security && !p.Evacuated).Take(2).ToList();
                var mentalPenalty = choice == InboundEventChoice.MemeticProtocol ? 8f : 15f;
                foreach (var g in guards)
                {
                    g.MentalState = Math.Max(0f, g.MentalState - mentalPenalty);
                }

                break;

            case InboundTransferEventKind.GocCheckpoint:
                // Any other choice here has no effect beyond the log entry.
                if (choice == InboundEventChoice.GocDetour)
                {
                    rn.InboundArrivalMinute += 2 * GameCalendar.MinutesPerDay;
                    AuditSystem.AdjustRating(world, -3, "GOC 检查站绕行");
                }

                break;
        }

        world.AddEvent("姐妹站押运", $"途中事件处置：{GetEventLabel(kind)} / {choice}。", GameEventSeverity.Warning);
    }

    /// <summary>
    /// The registry lookup can return null, so the names in the mail and the event fall back to the
    /// raw ID. The ID is added to PendingScpIds only if it is not already there, so it is never
    /// queued twice.
    /// </summary>
    private static void CompleteArrival(GameWorld world)
    {
        var rn = world.RegionalNetwork;
        if (rn.InboundTransferFailed || rn.InboundScpId == null)
        {
            ResetInbound(world);
            return;
        }

        var scpId = rn.InboundScpId;
        var scp = world.ScpRegistry.Get(scpId);

        var matsId = ResearchNodeIds.Materials(scpId);
        world.UnlockedTechs.Add(matsId);
        if (!world.PendingScpIds.Contains(scpId))
        {
            world.PendingScpIds.Add(scpId);
        }

        // Setting this starts the 60-day cooldown checked in TryOfferProposal. ResetInbound then
        // keeps the value while replacing Completed with None.
        rn.LastInboundCompletedDay = world.GameDay;
        rn.InboundPhase = InboundTransferPhase.Completed;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.inbound.arrived.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "姐妹站押运抵达 GATE",
            Body = NarrativeCatalog.FormatSisterSiteInboundArrivedMail(scp?.Name ?? scpId, rn.InboundSourceSite ?? ""),
            GameMinute = world.GameMinute
        });

        world.AddEvent("姐妹站押运", $"{scp?.Name ?? scpId} 已抵达 GATE，待分配收容单元。");
        CassieAlertHelper.Broadcast(world, "LOG-TRN-03", CassiePriority.Attention,
            "Inbound SCP transfer arrived at GATE A. Assign containment.",
            "log:trn:03", 720, 5f);

        ResetInbound(world);
    }

    /// <summary>
    /// The failure flag is cleared again by ResetInbound in the same call. What persists is the
    /// cooldown day, so a failure also blocks new proposals for 60 days, along with the critical
    /// event entry.
    /// </summary>
    private static void FailTransfer(GameWorld world, string reason)
    {
        var rn = world.RegionalNetwork;
        rn.InboundTransferFailed = true;
        rn.LastInboundCompletedDay = world.GameDay;
        world.AddEvent("姐妹站押运", reason, GameEventSeverity.Critical);
        ResetInbound(world);
    }

    /// <summary>
    /// This clears every per-transfer field but not the InboundArrivalRisk fields, and it writes
    /// LastInboundCompletedDay back unchanged.
    /// </summary>
    private static void ResetInbound(GameWorld world)
    {
        var rn = world.RegionalNetwork;
        var lastDay = rn.LastInboundCompletedDay;
        rn.InboundPhase = InboundTransferPhase.None;
        rn.InboundScpId = null;
        rn.InboundSourceSite = null;
        rn.InboundProposalDeadlineMinute = -1L;
        rn.InboundArrivalMinute = -1L;
        rn.InboundLogisticsCost = 0m;
        rn.InboundEventsTriggered = 0;
        rn.PendingEventKind = InboundTransferEventKind.None;
        rn.PendingEventChoiceTaken = false;
        rn.PendingEventChoice = InboundEventChoice.None;
        rn.InboundTransferFailed = false;
        rn.LastInboundCompletedDay = lastDay;
    }

    /// <summary>
    /// Candidates are SCPs that are not assigned to any room and not already pending; these sets
    /// compare IDs case-insensitively. They must also have threat 4–6 and object class exactly
    /// Safe, Euclid or Keter, and scp-999 is excluded. An empty pool yields null, so no proposal is
    /// made that day.
    /// </summary>
    private static ScpDefinition? PickInboundScp(GameWorld world, Random rng)
    {
        var contained = world.GetAllRooms()
            .Where(r => !string.IsNullOrEmpty(r.AssignedScpId))
            .Select(r => r.AssignedScpId!)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var pending = world.PendingScpIds.ToHashSet(StringComparer.OrdinalIgnoreCase);

        var pool = world.ScpRegistry.All.Values
            .Where(s => s.Id != "scp-999")
            .Where(s => !contained.Contains(s.Id) && !pending.Contains(s.Id))
            .Where(s => s.ThreatLevel >= 4 && s.ThreatLevel <= 6)
            .Where(s => s.ObjectClass is "Safe" or "Euclid" or "Keter")
            .ToList();

        return pool.Count == 0 ? null : pool[rng.Next(pool.Count)];
    }

    /// <summary>
    /// Unknown kinds, including None, show a dash.
    /// </summary>
    private static string GetEventLabel(InboundTransferEventKind kind) => kind switch
    {
        InboundTransferEventKind.CiAmbush => "CI 劫道",
        InboundTransferEventKind.ContainerAnomaly => "容器异常",
        InboundTransferEventKind.MemeticLeak => "模因泄露",
        InboundTransferEventKind.GocCheckpoint => "GOC 检查站",
        InboundTransferEventKind.WeatherDelay => "天气延误",
        _ => "—"
    };
}
