/*
 * Simulates a containment failure at an outside site that spills extra threat into this site for a
 * limited window. Update runs on 1440-minute ticks: it first ends an expired window, then, if no
 * window or reply is open, may start a new one. Starting a window raises SiteThreatBonus and posts
 * a proposal mail. TryApplyChoice consumes that mail once and can shrink the bonus or the window.
 * EndJointBreach later subtracts the stored bonus, so that stored value is kept equal to the part
 * still added to SiteThreatBonus.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;
using FendeZa.Core.Cassie;
using FendeZa.Core.Localization;

namespace FendeZa.Core.RegionalNetwork;

/// <summary>外站联合 breach — GoC/MTF 联合收容失效，本站临时威胁传导（AC16）。</summary>
public static class ExternalBreachContagionSystem
{
    public static void Update(GameWorld world, Random rng)
    {
        if (world.Outcome != GameOutcome.Playing) return;
        if (world.GameMinute % 1440 != 0) return;

        var net = world.RegionalNetwork;
        // Because the window is ended before the guard below, a new breach can start on the same
        // tick that an old one expires.
        if (net.JointBreachActive && world.GameDay >= net.JointBreachUntilDay)
            EndJointBreach(world);

        if (net.JointBreachActive || net.JointBreachMailPending) return;

        TryTrigger(world, rng);
    }

    public static int GetActiveThreatBonus(GameWorld world)
    {
        // Returns the bonus only while a window is active. The same amount has already been added
        // to SiteThreatBonus, and this method does not change it.
        return world.RegionalNetwork.JointBreachActive ? world.RegionalNetwork.JointBreachThreatBonus : 0;
    }

    public static bool TryApplyChoice(GameWorld world, MailMessage mail, JointBreachChoice choice)
    {
        if (!mail.IsJointBreachProposal || mail.JointBreachChoiceTaken) return false;
        var net = world.RegionalNetwork;
        // Returns false once the pending flag is cleared, which happens here or when the window
        // ends, so an unanswered mail cannot be used after that.
        if (!net.JointBreachMailPending) return false;
        // The balance check comes before any flag is set, so a refused MTF choice leaves the mail
        // open for another answer.
        if (choice == JointBreachChoice.MtfSupport && world.Balance < 40000m) return false;

        mail.JointBreachChoiceTaken = true;
        mail.JointBreachChoice = choice;
        net.JointBreachMailPending = false;

        switch (choice)
        {
            case JointBreachChoice.MtfSupport:
                world.Balance -= 40000m;
                // Halves the bonus but keeps at least 1. A bonus of 2 becomes 1 and removes 1 from
                // SiteThreatBonus, while a bonus of 1 stays 1 and removes nothing. Storing the
                // reduced value means EndJointBreach later removes only what is left.
                var reducedBonus = Math.Max(1, net.JointBreachThreatBonus / 2);
                world.SiteThreatBonus = Math.Max(0, world.SiteThreatBonus - (net.JointBreachThreatBonus - reducedBonus));
                net.JointBreachThreatBonus = reducedBonus;
                break;
            case JointBreachChoice.ShareIntel:
                AuditSystem.AdjustRating(world, -2, "外站 breach 情报共享");
                // Shortens the window by 3 days, but never to earlier than tomorrow. For a window
                // ending on day 30 and a choice made on day 28, this gives max(29, 27) = 29.
                net.JointBreachUntilDay = Math.Max(world.GameDay + 1, net.JointBreachUntilDay - 3);
                break;
            case JointBreachChoice.Decline:
                break;
        }

        world.AddEvent("联合 breach", $"外站收容危机响应：{GetChoiceLabel(choice)}。", GameEventSeverity.Warning);
        return true;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        var net = world.RegionalNetwork;
        if (net.JointBreachMailPending)
            return $"外站 breach · {net.JointBreachSourceSite} · 待响应";
        if (!net.JointBreachActive) return "";
        // Days left are clamped at 0 in case the window is still active on or after its end day.
        var days = Math.Max(0, net.JointBreachUntilDay - world.GameDay);
        return $"外站威胁传导 · +{net.JointBreachThreatBonus} · {days} 日";
    }

    private static void TryTrigger(GameWorld world, Random rng)
    {
        var net = world.RegionalNetwork;
        const int cooldownDays = 45;
        // Within 45 days of the last breach, only a global anomaly index of 70 or more triggers
        // one. After that, 70 or more always triggers, and otherwise rng.Next(16) must return 0, a
        // 1-in-16 chance per tick.
        if (net.LastJointBreachDay >= 0 && world.GameDay - net.LastJointBreachDay < cooldownDays)
        {
            if (world.GlobalAnomalyIndex < 70f) return;
        }
        else if (world.GlobalAnomalyIndex < 70f && rng.Next(60 - cooldownDays + 1) != 0)
            return;

        var source = "Site-██";
        // The upper bound is exclusive, so the bonus is 1 or 2. It lasts 10 days and is added to
        // SiteThreatBonus below.
        var bonus = rng.Next(1, 3);
        net.JointBreachActive = true;
        net.JointBreachUntilDay = world.GameDay + 10;
        net.JointBreachThreatBonus = bonus;
        net.JointBreachSourceSite = source;
        net.LastJointBreachDay = world.GameDay;
        net.JointBreachMailPending = true;

        world.GlobalAnomalyIndex = Math.Min(100f, world.GlobalAnomalyIndex + 5f);
        world.SiteThreatBonus += bonus;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.joint.breach.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = $"联合 breach 响应 — {source} 收容失效",
            Body = NarrativeCatalog.FormatJointBreachProposalMail(source, bonus),
            GameMinute = world.GameMinute,
            IsJointBreachProposal = true,
        });

        world.AddEvent("联合 breach", $"{source} 报告 loose SCP，本站威胁基线 +{bonus}（持续 {10} 日）。", GameEventSeverity.Critical);
        FendeZa.Core.Cassie.CassieAlertHelper.Broadcast(
            world,
            "REG-BRH-01",
            FendeZa.Core.Cassie.CassiePriority.Critical,
            "Regional breach contagion. External site containment failure.",
            "reg:brh:01",
            cooldownMinutes: 720,
            holdSeconds: 5f);
    }

    private static void EndJointBreach(GameWorld world)
    {
        var net = world.RegionalNetwork;
        // Subtracts the current stored bonus, which may already have been reduced by MtfSupport,
        // and floors the result at 0.
        world.SiteThreatBonus = Math.Max(0, world.SiteThreatBonus - net.JointBreachThreatBonus);
        net.JointBreachActive = false;
        net.JointBreachMailPending = false;
        net.JointBreachThreatBonus = 0;
        net.JointBreachSourceSite = null;
        world.AddEvent("联合 breach", "外站威胁传导窗口结束。", GameEventSeverity.Info);
    }

    private static string GetChoiceLabel(JointBreachChoice choice) => choice switch
    {
        JointBreachChoice.MtfSupport => "MTF 远程支援",
        JointBreachChoice.ShareIntel => "共享情报",
        JointBreachChoice.Decline => "拒绝支援",
        _ => "—",
    };
}
