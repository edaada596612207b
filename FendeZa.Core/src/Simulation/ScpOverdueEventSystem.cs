/*
 * Raises escalating penalties for anomalies that were reported but stay uncontained, based on the
 * days since the report. Update compares those days against the balance thresholds and fires every
 * tier not yet reached, in order, recording the highest tier fired for each id. TriggerEscalation
 * applies each tier's effects through mails, events, threat, audit rating, fines, spawns or a GOC
 * lock. ClearOverdueTracking resets the record so escalation can start again from the first tier.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Goc;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>异常超期收容：各阶段世界事件与审计。</summary>
public static class ScpOverdueEventSystem
{
    public static void Update(GameWorld world, Random rng)
    {
        if (world.Outcome != GameOutcome.Playing)
            return;

        // The loop walks a snapshot of the reported ids, so it stays valid if an escalation
        // handler changes that collection. Contained and GOC-locked ids are skipped, so tier 5's
        // lock stops any further escalation for that id.
        foreach (var scpId in world.ReportedScpIds.ToList())
        {
            if (world.IsScpContained(scpId) || world.GocLockedScpIds.Contains(scpId))
                continue;

            var days = ScpReportSystem.GetDaysSinceReport(world, scpId);
            var last = world.ScpOverdueEscalation.GetValueOrDefault(scpId, 0);
            // Tiers are fired from the last recorded one upward, so a large jump in days fires
            // several tiers in one call. For example, with a recorded tier of 1 and days past
            // thresholds[1] and thresholds[2] but not thresholds[3], tiers 2 and 3 fire and 3 is
            // stored.
            for (var tier = last; tier < ScpReportBalance.OverdueThresholdDays.Length; tier++)
            {
                if (days < ScpReportBalance.OverdueThresholdDays[tier])
                    break;

                TriggerEscalation(world, rng, scpId, tier + 1);
                world.ScpOverdueEscalation[scpId] = tier + 1;
            }
        }
    }

    /// <summary>
    /// After removal, GetValueOrDefault yields 0, so an id that is still reported and uncontained
    /// would go through every passed tier again.
    /// </summary>
    public static void ClearOverdueTracking(GameWorld world, string scpId)
    {
        world.ScpOverdueEscalation.Remove(scpId);
    }

    private static void TriggerEscalation(GameWorld world, Random rng, string scpId, int tier)
    {
        var scp = world.ScpRegistry.Get(scpId);
        var name = scp?.Name ?? scpId;
        // A missing definition makes this comparison false and sets the fine threat to 3, so
        // unknown ids always take the low-threat branches.
        var highThreat = scp?.ThreatLevel >= 5;
        var fineThreat = scp?.ThreatLevel ?? 3;
        switch (tier)
        {
            case 1:
                world.SiteThreatBonus += 1;
                PublicLeakFineSystem.TryApplyOverdueFine(world, scpId, tier, fineThreat);
                world.Mails.Add(new MailMessage
                {
                    Id = $"mail.scp.overdue.t1.{scpId}.{world.GameMinute}",
                    Sender = "内部安保部",
                    Subject = $"民间目击传闻 — {name}",
                    Body = NarrativeCatalog.FormatScpOverdueRumorMail(name, scpId, tier),
                    GameMinute = world.GameMinute
                });
                world.AddEvent("异常超期", $"{name} 上报已超 14 日未收容，民间出现目击传闻。", GameEventSeverity.Warning);
                break;
            case 2:
                AuditSystem.AdjustRating(world, -3, $"{name} 长期未收容");
                world.Mails.Add(new MailMessage
                {
                    Id = $"mail.scp.overdue.t2.{scpId}.{world.GameMinute}",
                    Sender = "O5 议会",
                    Subject = $"O5 催办 — {name} 收容进度",
                    Body = NarrativeCatalog.FormatScpOverdueO5Mail(name, scpId, tier),
                    GameMinute = world.GameMinute
                });
                world.AddEvent("异常超期", $"O5 议会催办 {name} 收容进度（超期 28 日）。", GameEventSeverity.Warning);
                break;
            case 3:
                world.SiteThreatBonus += 1;
                // The foundation review length is drawn from 3 to 5 inclusive, since the upper
                // bound of Next is exclusive.
                AuditSystem.StartFoundationReview(world, rng.Next(3, 6));
                world.AddEvent("异常超期", $"{name} 超期 42 日未收容，基金会审查组介入。", GameEventSeverity.Warning);
                break;
            case 4:
                // A loose spawn needs threat 5+, the Entity kind and no entity of this definition
                // already on the map. Every other case gets the fine instead.
                if (highThreat && scp != null && scp.EntityKind == ScpEntityKind.Entity &&
                    !world.ScpEntities.Any(e => e.ScpDefinitionId == scpId))
                {
                    EntityPositionSystem.SpawnLooseScpFromOverdue(world, scpId);
                    world.AddEvent("异常超期", $"{name} 在站点外围失控游荡（超期 56 日）。", GameEventSeverity.Critical);
                }
                else
                {
                    PublicLeakFineSystem.TryApplyOverdueFine(world, scpId, tier, fineThreat);
                    world.AddEvent("异常超期", $"{name} 引发区域骚动与媒体关注（超期 56 日）。", GameEventSeverity.Warning);
                }
                break;
            case 5:
                if (highThreat)
                {
                    AuditSystem.AdjustRating(world, -5, $"{name} GOC 关注");
                    // The count of locked ids is taken before this id is added, so
                    // EvaluatePostLock sees only the locks that existed earlier.
                    var other = world.GocLockedScpIds.Count;
                    GocStrikeSystem.EvaluatePostLock(world, scpId, scp, other);
                    world.GocLockedScpIds.Add(scpId);
                    world.Mails.Add(new MailMessage
                    {
                        Id = $"mail.scp.overdue.t5.{scpId}.{world.GameMinute}",
                        Sender = "O5 议会",
                        Subject = $"GOC 关注通知 — {name}",
                        Body = NarrativeCatalog.FormatScpGocAttentionMail(name, scpId),
                        GameMinute = world.GameMinute
                    });
                    world.AddEvent("GOC 关注", $"{name} 超期 70 日，全球超自然联盟已列入观察，MTF 捕获暂停。", GameEventSeverity.Critical);
                    GocObserverSystem.OnGocLock(world);
                }
                else
                {
                    AuditSystem.AdjustRating(world, -3, $"{name} 长期未收容");
                    PublicLeakFineSystem.TryApplyOverdueFine(world, scpId, tier, fineThreat);
                    world.AddEvent("异常超期", $"{name} 超期 70 日，基金会声誉受损。", GameEventSeverity.Warning);
                }
                break;
        }
    }
}
