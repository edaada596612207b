/*
 * Keeps a 0–100 global anomaly index that moves once per game day toward a target. The target is
 * built from roaming breached SCPs, their highest escalation stage, GOC-locked SCPs, active breach
 * incidents and an active GOC observer. Other systems read the stored index through threshold
 * helpers: a capture penalty from 50, an income cut from 60, a joint-exercise block from 75 and a
 * CASSIE alert from 85.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Goc;

/// <summary>全球异常指数：每日加权聚合，调节 MTF 捕获惩罚、外援收费与联合演习门槛。</summary>
public static class GocGlobalAnomalyIndexSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;
        // Only ticks whose game minute is an exact multiple of 1440 run the daily step.
        if (world.GameMinute % 1440 != 0)
            return;

        UpdateDaily(world);
    }

    public static void UpdateDaily(GameWorld world)
    {
        var target = ComputeTarget(world);
        // Closes 35% of the gap to the target each day: at 40 with a target of 80 the index
        // becomes 54.
        world.GlobalAnomalyIndex = Math.Clamp(
            world.GlobalAnomalyIndex + (target - world.GlobalAnomalyIndex) * 0.35f,
            0f, 100f);

        // With nothing roaming the index drops a further 2 points, so it decays even while locks,
        // breaches or the observer keep the target above zero.
        if (ScpBreachQuery.CountRoamingEntities(world) == 0)
            world.GlobalAnomalyIndex = Math.Max(
                0f,
                world.GlobalAnomalyIndex - 2f);

        if (world.GlobalAnomalyIndex >= 85f)
            BroadcastCrit(world);
    }

    public static float ComputeTarget(GameWorld world)
    {
        var roaming = ScpBreachQuery.CountRoamingEntities(world);
        var maxEscalation = ScpBreachQuery.GetRoamingEntities(world)
            .Select(e => e.EscalationStage)
            .DefaultIfEmpty(0)
            .Max();
        var gocLocks = world.GocLockedScpIds.Count;
        var breaches = world.ActiveBreachIncidents.Count;
        var observerBonus = world.GocObserver.Active ? 5f : 0f;

        // Example: two roaming entities, top stage 3, one lock, one breach and an active observer
        // give 30 + 30 + 8 + 5 + 5 = 78.
        return Math.Min(
            100f,
            roaming * 15f +
            maxEscalation * 10f +
            gocLocks * 8f +
            breaches * 5f +
            observerBonus);
    }

    public static float GetMtfCapturePenalty(GameWorld world)
    {
        if (world.GlobalAnomalyIndex < 50f)
            return 0f;

        // Gives 0.05 per full 10 points above 50: an index of 72 yields floor(2.2) × 0.05 = 0.10,
        // which a deep information-sharing agreement cuts by 0.05, never below zero.
        var penalty = (int)Math.Floor(
            (world.GlobalAnomalyIndex - 50f) /
            10f) * 0.05f;
        return Math.Max(0f, penalty - GocInformationSharingSystem.GetMtfCapturePenaltyReduction(world));
    }

    public static decimal GetPeerIncomeMultiplier(GameWorld world) =>
        world.GlobalAnomalyIndex >= 60f
            ? 0.97m
            : decimal.One;

    public static bool BlocksJointExercise(GameWorld world) =>
        world.GlobalAnomalyIndex >= 75f;

    /// <summary>
    /// The percentage is truncated toward zero.
    /// </summary>
    public static string GetStatusLabel(GameWorld world) =>
        $"全球异常指数 {(int)world.GlobalAnomalyIndex}%";

    private static void BroadcastCrit(GameWorld world)
    {
        const string cooldownKey = "gai-crit";
        // With a 720-minute cooldown, a sustained critical index alerts at most once per half day.
        if (world.Cassie.IsOnResponseCooldown(cooldownKey, world.GameMinute, 720))
            return;

        world.Cassie.MarkResponseCooldown(cooldownKey, world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "GAI-CRIT",
            Headline = "全球态势告警。",
            Message = $"全球异常指数 {(int)world.GlobalAnomalyIndex}%。外援排程与捕获支援受限。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f
        }, cooldownKey, 720);
    }
}
