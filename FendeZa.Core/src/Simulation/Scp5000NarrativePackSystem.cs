/*
 * Releases a five-part classified mail series, one part every three game days, once the game is
 * past day 60 and either ethics censure is at least 2 or some ethics case is still open. Update
 * works only on ticks landing exactly on a day boundary. The first eligible boundary activates the
 * series and sends part 1 at once. The fifth part also triggers a one-time choice mail, a codex
 * unlock and an ethical reputation decision. Active is never cleared here, so the series runs at
 * most once.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Delayed classified archive release after high censure (FUN-262 / FUN-118 bounded).
/// </summary>
public static class Scp5000NarrativePackSystem
{
    private const long MinutesPerDay = 1440;
    private const int TotalParts = 5;

    public static bool ShouldStart(GameWorld world)
    {
        if (world.Scp5000Narrative.Active)
            return false;
        if (world.GameDay <= 60)
            return false;
        if (world.EthicsCensureLevel >= 2)
            return true;
        return world.EthicsCases.Any(c => !c.IsResolved);
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;
        // A tick that steps over the day boundary without landing on it is skipped for that day.
        if (world.GameMinute % MinutesPerDay != 0)
            return;

        var ns = world.Scp5000Narrative;
        if (!ns.Active)
        {
            if (!ShouldStart(world))
                return;
            ns.Active = true;
            ns.PartIndex = 0;
            ns.NextPartDay = world.GameDay;
        }

        if (ns.PartIndex >= TotalParts)
            return;

        if (world.GameDay < ns.NextPartDay)
            return;

        ns.PartIndex++;
        // Parts land on days D, D+3, D+6, D+9 and D+12, where D is the activation day.
        ns.NextPartDay = world.GameDay + 3;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp5000.{ns.PartIndex}.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = $"[CLASSIFIED] SCP-5000 档案 — 第 {ns.PartIndex} 部分",
            Body = NarrativeCatalog.FormatScp5000Part(ns.PartIndex),
            GameMinute = world.GameMinute,
        });
        world.AddEvent(
            "分级档案",
            $"收到 SCP-5000 风格分级档案（{ns.PartIndex}/{TotalParts}）。",
            GameEventSeverity.Info);

        if (ns.PartIndex == TotalParts && !ns.ChoiceResolved)
        {
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.scp5000.choice.{world.GameMinute}",
                Sender = "伦理委员会",
                Subject = "[CLASSIFIED] 伦理评估 — Why?",
                Body = NarrativeCatalog.FormatScp5000ChoiceMail(),
                GameMinute = world.GameMinute,
            });
            ns.ChoiceResolved = true;
            NarrativeMilestoneSystem.UnlockCodex(world, "codex.classified.scp5000.summary");
            FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Ethical, 3);
        }
    }
}
