/*
 * Awards permanent black star marks when site breaches cluster in time. OnBreach records each
 * breach day, drops days older than the window, and once three remain awards at most one mark per
 * game day. Each mark raises the permanent threat baseline, empties the window, has threat
 * recalculated and a peer-site penalty applied, and sends an event, a mail and a CASSIE broadcast.
 * UpdateDaily prunes the window at day boundaries, and the other methods only read the state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RandomCrises;

public sealed class FoundationBlackStarState
{
    public int BlackStarCount { get; set; }
    public int PermanentThreatBaseline { get; set; }
    /// <summary>
    /// Holds one entry per breach, so several breaches on the same day appear as repeated days.
    /// </summary>
    public List<int> BreachDaysInWindow { get; } = new();
    public int LastAwardDay { get; set; } = -1;

    public void Reset()
    {
        BlackStarCount = 0;
        PermanentThreatBaseline = 0;
        BreachDaysInWindow.Clear();
        LastAwardDay = -1;
    }
}

public static class FoundationBlackStarSystem
{
    private const long MinutesPerDay = 1440L;
    private const int BreachWindowDays = 14;
    private const int BreachThreshold = 3;
    private const int BaselinePerMark = 1;

    public static void OnBreach(GameWorld world)
    {
        var state = world.FoundationBlackStar;
        state.BreachDaysInWindow.Add(world.GameDay);
        // A day exactly 14 days back is kept: breaches on days 10, 12 and 24 give 24 − 10 = 14,
        // three entries, and a mark.
        state.BreachDaysInWindow.RemoveAll(d => world.GameDay - d > BreachWindowDays);

        if (state.BreachDaysInWindow.Count < BreachThreshold)
            return;
        // Even after the window is emptied, three more breaches on the same day cannot earn a
        // second mark that day.
        if (state.LastAwardDay == world.GameDay)
            return;

        state.LastAwardDay = world.GameDay;
        state.BlackStarCount++;
        state.PermanentThreatBaseline += BaselinePerMark;
        state.BreachDaysInWindow.Clear();

        // Runs after the baseline change, so the recalculation sees the new value.
        SiteThreatSystem.Recalculate(world);
        PeerSiteRatingSystem.ApplyBlackStarPenalty(world);

        world.AddEvent(
            "基金会黑星",
            $"连续突破触发黑星标记（累计 ×{state.BlackStarCount}），威胁基线永久 +{BaselinePerMark}。",
            GameEventSeverity.Critical);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.blackstar.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "黑星标记通知",
            Body = NarrativeCatalog.FormatFoundationBlackStarMail(state.BlackStarCount),
            GameMinute = world.GameMinute
        });

        CassieAlertHelper.Broadcast(
            world,
            "THR-BLK-01",
            CassiePriority.Critical,
            "Foundation black star mark applied. Permanent threat baseline increased.",
            "thr:blk:01",
            cooldownMinutes: 720,
            holdSeconds: 6f);
    }

    public static int GetPermanentThreatBaseline(GameWorld world) =>
        world.FoundationBlackStar.PermanentThreatBaseline;

    public static string GetStatusLabel(GameWorld world)
    {
        if (world.FoundationBlackStar.BlackStarCount <= 0)
            return "";
        return $"基金会黑星 ×{world.FoundationBlackStar.BlackStarCount} · 基线 +{world.FoundationBlackStar.PermanentThreatBaseline}";
    }

    public static bool IsForecastCandidate(GameWorld world)
    {
        if (world.FoundationBlackStar.BlackStarCount > 0)
            return true;
        // Also true when the window is one breach short of a mark, which means two entries.
        return world.FoundationBlackStar.BreachDaysInWindow.Count >= BreachThreshold - 1;
    }

    public static void UpdateDaily(GameWorld world)
    {
        // Prunes only on exact day-boundary minutes, so a window can keep stale days until the
        // next such tick.
        if (world.GameMinute % MinutesPerDay != 0)
            return;
        world.FoundationBlackStar.BreachDaysInWindow.RemoveAll(d => world.GameDay - d > BreachWindowDays);
    }
}
