/*
 * Offers to move assets to a backup site when the world is close to failing, and applies the
 * player's answer. Update checks IsNearHardFailure at most once per 1440-minute tick, and if it
 * returns true it sets the pending flag and posts a proposal mail. TryAccept or TryDecline, called
 * with that mail, clears the pending flag and sets the resolved flag on the shared regional
 * network state. Accepting removes up to two low-threat SCPs and up to five non-D-class staff. It
 * also adds income, audit and threat penalties. While the offer is pending,
 * ShouldBlockOutboundTransfer returns true.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;

namespace FendeZa.Core.RegionalNetwork;

/// <summary>备用站撤离模块 — 严重失败前提议转移资产以续营。</summary>
public static class BackupSiteEvacuationSystem
{
    public static void Update(GameWorld world)
    {
        if (world.Outcome != GameOutcome.Playing) return;
        // Only ticks where GameMinute is an exact multiple of 1440 get past this check.
        if (world.GameMinute % 1440 != 0) return;

        var net = world.RegionalNetwork;
        // A resolved offer blocks new offers for as long as that flag stays set, and a pending
        // offer waits for its reply. The cooldown day below is checked only after both flags.
        if (net.BackupEvacOfferResolved || net.BackupEvacOfferPending) return;
        if (net.BackupEvacCooldownUntilDay >= 0 && world.GameDay < net.BackupEvacCooldownUntilDay) return;

        if (!IsNearHardFailure(world))
            return;

        net.BackupEvacOfferPending = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.backup.evac.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "备用站点撤离续营方案",
            Body = NarrativeCatalog.FormatBackupEvacuationProposalMail(world),
            GameMinute = world.GameMinute,
            IsBackupEvacuationProposal = true,
        });
        world.AddEvent("备用站撤离", "O5 提供向 Site-██ 备用站撤离资产续营方案（邮件内答复）。", GameEventSeverity.Critical);
    }

    /// <summary>
    /// Returns true as soon as any one condition holds. The strike window counts the days left:
    /// with expiry on day 12, game day 8 gives 4 and triggers, while day 13 gives -1 and does not.
    /// </summary>
    public static bool IsNearHardFailure(GameWorld world)
    {
        if (world.ScpEntities.Count(e => e.IsLoose) >= 2) return true;
        if (world.SiteAuditRating < 20) return true;
        if (world.Balance < -80000) return true;
        if (world.GocStrikeCountdown.Active
            && world.GocStrikeCountdown.ExpiresDay - world.GameDay <= 5
            && world.GocStrikeCountdown.ExpiresDay - world.GameDay >= 0)
            return true;
        return false;
    }

    public static bool TryAccept(GameWorld world, MailMessage mail)
    {
        // The choice-taken flag lets each proposal mail be answered only once, and TryDecline uses
        // the same guard.
        if (!mail.IsBackupEvacuationProposal || mail.BackupEvacChoiceTaken) return false;
        mail.BackupEvacChoiceTaken = true;
        mail.BackupEvacAccepted = true;

        var net = world.RegionalNetwork;
        net.BackupEvacOfferPending = false;
        net.BackupEvacOfferResolved = true;
        // Accepting sets a 90-day cooldown and declining sets a 30-day one. Both are measured from
        // the current GameDay.
        net.BackupEvacCooldownUntilDay = world.GameDay + 90;

        // Evacuation must run before the mail is built, because the mail and the event read the
        // counters these calls increment. The counters add to earlier totals and are not reset
        // here.
        EvacuateScps(world, 2);
        EvacuateStaff(world, 5);
        world.MonthlyIncomePenalty += 8000m;
        AuditSystem.AdjustRating(world, -8, "备用站撤离");
        world.SiteThreatBonus += 1;

        NarrativeMilestoneSystem.TryGrant(world, NarrativeMilestone.BackupEvacuationContinuity);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.backup.evac.accept.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "备用站撤离完成 — 站点继续运营",
            Body = NarrativeCatalog.FormatBackupEvacuationAcceptedMail(
                net.BackupEvacScpEvacuated, net.BackupEvacStaffEvacuated),
            GameMinute = world.GameMinute,
        });
        world.AddEvent("备用站撤离", $"已向 Site-██ 撤离 {net.BackupEvacScpEvacuated} 个 SCP 与 {net.BackupEvacStaffEvacuated} 名编内人员，站点继续运营。",
            GameEventSeverity.Warning);
        return true;
    }

    public static bool TryDecline(GameWorld world, MailMessage mail)
    {
        if (!mail.IsBackupEvacuationProposal || mail.BackupEvacChoiceTaken) return false;
        mail.BackupEvacChoiceTaken = true;
        mail.BackupEvacAccepted = false;

        var net = world.RegionalNetwork;
        net.BackupEvacOfferPending = false;
        net.BackupEvacOfferResolved = true;
        net.BackupEvacCooldownUntilDay = world.GameDay + 30;

        world.AddEvent("备用站撤离", "已拒绝备用站撤离方案。", GameEventSeverity.Info);
        return true;
    }

    public static bool ShouldBlockOutboundTransfer(GameWorld world)
        => world.RegionalNetwork.BackupEvacOfferPending;

    private static void EvacuateScps(GameWorld world, int maxCount)
    {
        var net = world.RegionalNetwork;
        // Picks rooms holding an SCP whose definition has threat level 4 or lower, or class Safe
        // or Euclid. A null definition matches neither pattern and is skipped. Rooms are taken in
        // GetAllRooms order, up to maxCount.
        var candidates = world.GetAllRooms()
            .Where(r => !string.IsNullOrEmpty(r.AssignedScpId))
            .Select(r => (Room: r, Def: world.ScpRegistry.Get(r.AssignedScpId!)))
            .Where(x => x.Def is { ThreatLevel: <= 4 } or { ObjectClass: "Safe" or "Euclid" })
            .Take(maxCount)
            .ToList();

        foreach (var (room, _) in candidates)
        {
            var scpId = room.AssignedScpId;
            room.AssignedScpId = null;
            room.ContainmentStatus = ContainmentStatus.Empty;
            // Only the first entity with that definition id is removed, and the counter still
            // rises when none is found.
            var ent = world.ScpEntities.FirstOrDefault(e => e.ScpDefinitionId == scpId);
            if (ent != null) world.ScpEntities.Remove(ent);
            net.BackupEvacScpEvacuated++;
        }
    }

    private static void EvacuateStaff(GameWorld world, int maxCount)
    {
        var net = world.RegionalNetwork;
        // Takes non-D-class staff, lowest health first. ToList fixes the selection before the loop
        // removes entries from the same collection.
        var staff = world.Personnel
            .Where(p => p.Type != PersonnelType.DClass)
            .OrderBy(p => p.Health)
            .Take(maxCount)
            .ToList();

        foreach (var s in staff)
        {
            world.Personnel.Remove(s);
            net.BackupEvacStaffEvacuated++;
        }
    }
}
