/*
 * Runs a day-driven narrative and reward track for the "scp-001-ex" archive once a secure,
 * powered, finished room holds it and other site conditions hold. On each day-boundary tick,
 * Update sends three story mails, then a choice mail, and later a review mail. It then runs the
 * monthly effects of the chosen feeding mode and may send a one-off cross mail. TryApplyChoice is
 * the player's answer to a pending choice mail and sets the mode, cooldowns and next review day.
 * Every method reads and writes the shared world.Scp001ExFactory state, so mail stage, choice
 * flags and cooldown days carry across calls.
 */
using System;
using System.Linq;
using FendeZa.Core;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class Scp001ExFactorySystem
{
    private const string ScpId = "scp-001-ex";
    /// <summary>
    /// Update acts only when GameMinute is an exact multiple of this, so a tick that steps over a
    /// day boundary without landing on it skips that day.
    /// </summary>
    private const long MinutesPerDay = 1440L;

    /// <summary>
    /// The archive counts only if at least one room meets all four conditions at once: it holds
    /// this SCP, is Secure, is powered and is not under construction.
    /// </summary>
    public static bool IsFactoryAssigned(GameWorld world)
        => world.GetAllRooms().Any(r =>
            r.AssignedScpId == ScpId &&
            r.ContainmentStatus == ContainmentStatus.Secure &&
            r.Powered &&
            !r.IsUnderConstruction);

    /// <summary>
    /// The checks run in order and stop at the first failure: assignment, day 120 or later, audit
    /// rating 55 or higher, and at least one powered, finished room whose registry definition
    /// carries the Production tag.
    /// </summary>
    public static bool ShouldActivate(GameWorld world)
    {
        if (!IsFactoryAssigned(world))
            return false;
        if (world.GameDay < 120)
            return false;
        if (world.SiteAuditRating < 55)
            return false;

        return world.GetAllRooms().Any(r =>
        {
            if (!r.Powered || r.IsUnderConstruction)
                return false;
            // Rooms whose definition is missing from the registry are treated as non-production
            // rather than failing.
            var def = world.RoomRegistry.GetRoom(r.DefinitionId);
            return def != null && def.Tags.HasFlag(RoomTags.Production);
        });
    }

    /// <summary>
    /// This reads only the feeding mode and not ShouldActivate, so Blessing keeps the 1.35 factor
    /// even while the archive is unassigned.
    /// </summary>
    public static float GetProductionMultiplier(GameWorld world)
        => world.Scp001ExFactory.FeedingMode == FactoryFeedingMode.Blessing ? 1.35f : 1f;

    public static float GetLogisticsMultiplier(GameWorld world)
        => world.Scp001ExFactory.FeedingMode == FactoryFeedingMode.Blessing ? 1.15f : 1f;

    /// <summary>
    /// A non-positive delta is ignored before the day-boundary test, so a paused or zero-length
    /// tick never fires daily logic.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (deltaMinutes <= 0)
            return;
        if (world.GameMinute % MinutesPerDay != 0)
            return;
        if (!ShouldActivate(world))
            return;

        var s = world.Scp001ExFactory;
        var day = world.GameDay;

        // Each call advances the mail stage by at most one, and LastMailDay blocks a second
        // advance on the same day. If activation first happens on day 140, all three thresholds
        // have passed, so stages 1, 2 and 3 arrive on days 140, 141 and 142.
        if (s.MailStage < 3)
        {
            var threshold = s.MailStage switch
            {
                0 => 120,
                1 => 127,
                _ => 134
            };
            if (day >= threshold && s.LastMailDay != day)
            {
                s.MailStage++;
                s.LastMailDay = day;
                world.Mails.Add(new MailMessage
                {
                    Id = $"mail.scp001ex.factory.{s.MailStage}.{world.GameMinute}",
                    Sender = "O5 议会",
                    Subject = s.MailStage switch
                    {
                        1 => "001-EX 工厂档案 — Anderson 遗产（一）",
                        2 => "001-EX 工厂档案 — 封存与标签（二）",
                        _ => "001-EX 工厂档案 — 供奉提案（三）"
                    },
                    Body = NarrativeCatalog.FormatScp001ExFactoryMail(s.MailStage),
                    GameMinute = world.GameMinute
                });
                world.AddEvent("001-EX 档案", $"收到 SCP-001-EX 工厂叙事邮件（{s.MailStage}/3）。", GameEventSeverity.Info);
            }
        }

        // The first choice mail goes out once, when stage 3 is reached and no choice has been made
        // yet. ChoiceMailSent stays true until TryApplyChoice clears it.
        if (s.MailStage >= 3 && !s.ChoiceMailSent && !s.ChoiceTaken)
        {
            s.ChoiceMailSent = true;
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.scp001ex.factory.choice.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "O5 表决备忘 — 工厂产线供奉",
                Body = NarrativeCatalog.FormatScp001ExFactoryChoiceMail(),
                GameMinute = world.GameMinute,
                IsFactoryFeedingChoice = true
            });
            CassieAlertHelper.Broadcast(
                world,
                "FAC-001-01",
                CassiePriority.Warning,
                "SCP-001-EX factory feeding proposal pending O5 response.",
                "fac:001:01",
                720);
        }

        // The review mail is sent only after a choice has set NextProposalDay, and only while no
        // choice mail is pending. For example, a choice on day 140 makes this fire on the first
        // active day from day 230.
        if (s.ChoiceTaken && s.NextProposalDay > 0 && day >= s.NextProposalDay && !s.ChoiceMailSent)
        {
            s.ChoiceMailSent = true;
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.scp001ex.factory.rechoice.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "O5 复审 — 工厂产线轨道",
                Body = "距上次工厂供奉/封存抉择已满 90 日。您可维持现行轨道，或支付审计代价换轨（−8 审计，伦理备忘案）。请在邮件中重新确认。",
                GameMinute = world.GameMinute,
                IsFactoryFeedingChoice = true
            });
        }

        // The Blessing and Curse ticks run every active day and enforce their own day cooldowns.
        // Any other mode does nothing here.
        if (s.FeedingMode == FactoryFeedingMode.Blessing)
            TickBlessing(world, day, rng);
        else if (s.FeedingMode == FactoryFeedingMode.Curse)
            TickCurse(world, day, rng);

        TrySendCrossNarrative(world);
    }

    /// <summary>
    /// Fails with a reason unless ShouldActivate holds and a choice mail is pending, so one mail
    /// allows exactly one answer.
    /// </summary>
    public static bool TryApplyChoice(GameWorld world, FactoryFeedingMode mode, bool isRechoice, out string reason)
    {
        reason = null;
        if (!ShouldActivate(world))
        {
            reason = "工厂档案库未就绪或触发条件未满足。";
            return false;
        }

        var s = world.Scp001ExFactory;
        if (!s.ChoiceMailSent)
        {
            reason = "暂无待决工厂抉择邮件。";
            return false;
        }

        // The −8 audit and the ethics case apply whenever the caller flags a rechoice after an
        // earlier choice, even if the same mode is picked again.
        if (isRechoice && s.ChoiceTaken)
        {
            AuditSystem.AdjustRating(world, -8, "工厂产线换轨");
            EthicsSystem.OpenMemeticComplianceCase(world, "SCP-001-EX 工厂换轨");
        }

        s.ChoiceTaken = true;
        s.FeedingMode = mode;
        s.LastChoiceDay = world.GameDay;
        s.NextProposalDay = world.GameDay + 90;
        // Clearing the pending flag closes this mail and lets Update send the review mail once
        // NextProposalDay arrives.
        s.ChoiceMailSent = false;

        if (mode == FactoryFeedingMode.Blessing)
        {
            s.HiddenLiability += 1;
            world.AddEvent("工厂供奉", "已恢复抽象「供奉产线」：工坊产出 +35%，后勤 +15%，伴随隐藏伦理负债。", GameEventSeverity.Warning);
            FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Aggressive, 2);
        }
        else
        {
            AuditSystem.AdjustRating(world, 5, "维持工厂封存诅咒");
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.scp001ex.factory.curse.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "封存维持 — 工厂诅咒轨道",
                Body = "您选择维持瓦砾封存。审计委员会赞许您的克制，但带 Factory 标签的器物仍可能骚扰站点后勤。",
                GameMinute = world.GameMinute
            });
            world.AddEvent("工厂封存", "维持工厂封存诅咒轨道：基线产能，周期性标签器物骚扰。", GameEventSeverity.Info);
            FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Ethical, 2);
        }

        reason = mode == FactoryFeedingMode.Blessing ? "已恢复供奉产线。" : "已维持封存诅咒。";
        return true;
    }

    public static void OnProcedureComplete(GameWorld world)
    {
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp001ex.registry.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "工厂产出登记终端已上线",
            Body = "SCP-001-EX 工厂造物登记规程已部署。任何带 Factory 标签的入库须双人核验并记入伦理台账。",
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// The "unassigned" label wins over every choice state, because it is checked first.
    /// </summary>
    public static string GetStatusLabel(GameWorld world)
    {
        var s = world.Scp001ExFactory;
        if (!IsFactoryAssigned(world))
            return "未分配档案库";
        if (!s.ChoiceTaken)
            return $"叙事 {s.MailStage}/3 · 抉择待决";
        return s.FeedingMode switch
        {
            FactoryFeedingMode.Blessing => "供奉中 · 产出 +35% · 后勤 +15%",
            FactoryFeedingMode.Curse => "已封存 · 标签骚扰风险",
            _ => "档案库就绪"
        };
    }

    /// <summary>
    /// Acts at most once per 28 days, counted from MonthlyEventCooldownDay, and resets the cooldown
    /// before rolling so either outcome uses up the window.
    /// </summary>
    private static void TickBlessing(GameWorld world, int day, Random rng)
    {
        var s = world.Scp001ExFactory;
        if (day - s.MonthlyEventCooldownDay < 28)
            return;
        s.MonthlyEventCooldownDay = day;

        // There is a 60% chance of a reward. The fund is 4000 to 6999, and materials rise by 8 to
        // 13, clamped to the workshop cap.
        if (rng.NextDouble() < 0.6)
        {
            var fund = 4000 + rng.Next(0, 3000);
            world.Balance += fund;
            world.Logistics.BuildingMaterials = Math.Min(
                WorkshopMaterialSystem.GetMaterialCap(world),
                world.Logistics.BuildingMaterials + 8 + rng.Next(0, 6));
            CassieAlertHelper.Broadcast(
                world,
                "FAC-001-02",
                CassiePriority.Attention,
                "Factory-tagged artifact credited to site logistics.",
                "fac:001:02",
                20160);
            world.AddEvent("工厂造物", $"工厂供奉回报：拨款 ¥{fund:N0}，建材入库。", GameEventSeverity.Info);
        }
        else
        {
            // Otherwise hidden liability grows. With even odds, the first listed non-evacuated
            // D-class is marked evacuated, or, if there is none, nothing happens; the other branch
            // opens an ethics case. The −2 audit applies in either branch.
            s.HiddenLiability++;
            if (rng.NextDouble() < 0.5)
            {
                var cost = world.Personnel.FirstOrDefault(p => p.Type == PersonnelType.DClass && !p.Evacuated);
                if (cost != null)
                {
                    cost.Evacuated = true;
                    world.AddEvent("工厂供奉代价", $"抽象供奉协议消耗 1 名 D 级（{cost.Name}）。", GameEventSeverity.Critical);
                }
            }
            else
                EthicsSystem.OpenMemeticComplianceCase(world, "SCP-001-EX 工厂供奉");
            AuditSystem.AdjustRating(world, -2, "工厂供奉隐藏负债");
        }
    }

    /// <summary>
    /// The cooldown is 45 days, but it resets only when the roughly 55% roll passes. After a failed
    /// roll the check repeats on each following active day until one succeeds.
    /// </summary>
    private static void TickCurse(GameWorld world, int day, Random rng)
    {
        var s = world.Scp001ExFactory;
        if (day - s.MonthlyEventCooldownDay < 45)
            return;
        if (rng.NextDouble() > 0.55)
            return;
        s.MonthlyEventCooldownDay = day;
        // rng.Next(0, 3) yields 0 to 2, so the audit loss is 1 to 3.
        var loss = 1 + rng.Next(0, 3);
        AuditSystem.AdjustRating(world, -loss, "Factory 标签器物骚扰");
        CassieAlertHelper.Broadcast(
            world,
            "FAC-001-03",
            CassiePriority.Warning,
            "Factory-labeled nuisance artifact detected in logistics audit.",
            "fac:001:03",
            28800);
        world.AddEvent("标签骚扰", $"带 Factory 标签的器物引发后勤审计骚扰（审计 −{loss}）。", GameEventSeverity.Warning);
    }

    /// <summary>
    /// Sent at most once per save, and only when this archive is assigned and the 4000 system
    /// reports its containment secure.
    /// </summary>
    private static void TrySendCrossNarrative(GameWorld world)
    {
        var s = world.Scp001ExFactory;
        if (s.CrossNarrativeMailSent)
            return;
        if (!IsFactoryAssigned(world) || !Scp4000NamingSystem.Is4000ContainedSecure(world))
            return;

        s.CrossNarrativeMailSent = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp001ex.4000.cross.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "[CLASSIFIED] 1911 围攻交叉备忘",
            Body = NarrativeCatalog.FormatScp001Ex4000CrossMail(),
            GameMinute = world.GameMinute
        });
    }
}
