/*
 * Runs the SCP-001 gate-guardian campaign. It sends three staged O5 mails across game days and
 * supplies the welcome text and ending narratives. Mail progress lives in world.CampaignFlags:
 * Scp001MailStage counts from 0 to 3, and Scp001LastMailDay limits sending to one mail per day.
 * Outside the campaign, the narrative getters return null so callers fall back to the global text.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-CN-001 专属战役：守门者提案邮件、开局演绎与特殊结局叙事。
/// </summary>
public static class Scp001CampaignSystem
{
    private const long MinutesPerDay = 1440L;

    /// <summary>
    /// 专属战役中每逻辑日最多追加一封 001 叙事邮件，阶段 1/2/3 分别于第 30/60/120 日到期。
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;
        if (!world.CampaignFlags.Scp001GateGuardianEnabled)
            return;
        // Acts only on ticks where GameMinute is an exact multiple of 1440.
        if (world.GameMinute % MinutesPerDay != 0)
            return;

        var cf = world.CampaignFlags;
        int day = world.GameDay;
        // Stage 0 waits for day 30. Once that mail is sent the stage becomes 1 and the next
        // threshold is day 60, then day 120.
        int triggerDay = cf.Scp001MailStage switch
        {
            0 => 30,
            1 => 60,
            _ => 120,
        };

        // Stage 3 means all three mails have been sent.
        if (cf.Scp001MailStage >= 3)
            return;
        if (day < triggerDay)
            return;
        // 三封要跨不同「逻辑日」节拍：Welcome(Update) 中途放开倍速会改日界，可能使「满 30 日」
        // 与「本日已发过一封」同时为真；关单会吞掉第二封，导致看起来只收到一次通知。
        if (cf.Scp001LastMailDay == day)
            return;

        // The stage is incremented first, so the Id, subject and body use the new value, from 1 to
        // 3.
        cf.Scp001MailStage++;
        cf.Scp001LastMailDay = day;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp001.campaign.{cf.Scp001MailStage}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = cf.Scp001MailStage switch
            {
                1 => "001 提案备忘 — 守门者（一）",
                2 => "001 提案备忘 — 守门者（二）",
                _ => "001 提案备忘 — 守门者（终)",
            },
            Body = NarrativeCatalog.FormatScp001CampaignMail(cf.Scp001MailStage),
            GameMinute = world.GameMinute,
        });

        world.AddEvent("001 提案", $"收到 SCP-001 守门者提案邮件（{cf.Scp001MailStage}/3）。", GameEventSeverity.Info);
    }

    /// <summary>开局邮件正文；专属战役时覆盖简报段落。</summary>
    public static string GetWelcomeMailBody(GameWorld world)
    {
        if (!world.CampaignFlags.Scp001GateGuardianEnabled)
        {
            // Carriage returns are stripped and the text trimmed before it is returned.
            return "O5 议会正式确认：您已被任命为 SCP-CN-465 站点主管。\n\n职责摘要：\n· 维持站点财政与补给稳定，确保月度审计不低于警戒阈值；\n· 严格执行各 SCP 项目的收容规程，防止收容失效升级；\n· 协调科研、安保与工程资源，完成理事会下发的合同任务。\n\n站点已预置基础设施及 SCP-999 收容单元。请立即查阅简报面板，熟悉站内态势与邮件通报系统。后续重要通知（审计、收容、MTF 调度等）均会通过邮件送达。\n\nSecure. Contain. Protect.".Replace("\r", "").Trim();
        }

        return NarrativeCatalog.FormatScp001WelcomeMail();
    }

    /// <summary>非专属战役时返回 null，沿用 <see cref="EndingEvaluator"/> 全局文案。</summary>
    public static string GetVictoryNarrativeOverride(GameWorld world, int rating)
    {
        // Null tells the caller to use the global victory text.
        if (!world.CampaignFlags.Scp001GateGuardianEnabled)
            return null;
        return NarrativeCatalog.GetVictoryNarrative001(rating);
    }

    /// <summary>非专属战役时返回 null，沿用 <see cref="EndingEvaluator"/> 死亡溢出文案。</summary>
    public static string GetDefeatNarrativeOverride(GameWorld world, int looseCount)
    {
        // Null tells the caller to use the global defeat text.
        if (!world.CampaignFlags.Scp001GateGuardianEnabled)
            return null;
        return NarrativeCatalog.GetDefeatNarrative001(looseCount);
    }
}
