/*
 * Sends three staged O5 mails about SCP-2317. On an update that lands on a day boundary, the stage
 * advances if ShouldTrigger holds and at least 7 days have passed since the last mail.
 * ShouldTrigger needs a stage below 3 plus one of: threat level 8 or more, day past 180, or four
 * Keter assignments. Each stage adds one mail and one event.
 */
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-2317 收容悖论叙事：分阶段 O5 邮件。</summary>
public static class Scp2317NarrativeSystem
{
    private const long MinutesPerDay = 1440L;

    public static bool ShouldTrigger(GameWorld world)
    {
        if (world.Scp2317Narrative.MailStage >= 3)
            return false;
        if (world.SiteThreatLevel >= 8)
            return true;
        if (world.GameDay > 180)
            return true;
        // Rooms are counted, not distinct SCPs, so one id in two rooms counts twice. Ids missing
        // from the registry give null and are not counted.
        return world.GetAllRooms()
            .Select(r => r.AssignedScpId)
            .Where(id => !string.IsNullOrEmpty(id))
            .Select(id => world.ScpRegistry.Get(id))
            .Count(s => s?.ObjectClass == "Keter") >= 4;
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;
        if (world.GameMinute % MinutesPerDay != 0)
            return;

        if (!ShouldTrigger(world))
            return;

        var narrative = world.Scp2317Narrative;
        int day = world.GameDay;
        // The first mail has no wait. After stage 1 on day 181, stage 2 cannot arrive before day
        // 188.
        if (narrative.MailStage > 0 && day - narrative.LastMailDay < 7)
            return;

        narrative.MailStage++;
        narrative.LastMailDay = day;
        // The default arm covers stage 3; after that ShouldTrigger returns false.
        var (subject, body) = narrative.MailStage switch
        {
            1 => ("Containment Area-179 合规审计", NarrativeCatalog.FormatScp2317MailPart1()),
            2 => ("Procedure 220-Calabasas 执行摘要", NarrativeCatalog.FormatScp2317MailPart2()),
            _ => ("诸界吞噬者 — 不可完成之收容", NarrativeCatalog.FormatScp2317MailPart3())
        };

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp2317.{narrative.MailStage}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = subject,
            Body = body,
            GameMinute = world.GameMinute
        });
        world.AddEvent("2317 文档", $"收到 SCP-2317 相关 O5 文档（阶段 {narrative.MailStage}/3）。",
            GameEventSeverity.Info, GameEventCategory.Unknown);
    }
}
