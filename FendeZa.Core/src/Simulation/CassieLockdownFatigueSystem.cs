/*
 * Keeps a 0–100 lockdown fatigue level in world.CassieAutomation. OnLockdownStarted and
 * OnLockdownEnded bracket one tracked lockdown; the end call logs an episode, judges whether it
 * was a false alarm and refreshes the 7-day counts. Update adds fatigue for each lockdown minute,
 * ends tracking itself if the director's lockdown is gone, runs one decay per day boundary
 * crossed, then applies morale, staff-fatigue and alert effects. The level is read by the getters
 * here and by ComputeAckDelayMinutes.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// CASSIE 高频全站封锁疲劳系统。
/// 封锁时间 + 误报 → 疲劳 → 响应效率下降 → 广播延迟更重 → 触发不确定性。
/// </summary>
public static class CassieLockdownFatigueSystem
{
    /// <summary>每封锁游戏分钟增加的疲劳度。</summary>
    private const float FatiguePerLockdownMinute = 0.8f;
    /// <summary>误报额外疲劳惩罚。</summary>
    private const float FalseAlarmFatigueBonus = 12f;
    /// <summary>7 天内重复封锁额外惩罚。</summary>
    private const float RepeatLockdownBonus = 5f;
    /// <summary>每天自然疲劳衰减。</summary>
    private const float DailyDecay = 8f;
    /// <summary>没有封锁时的额外衰减。</summary>
    private const float WeeklyClearBonus = 15f;
    /// <summary>封锁持续多久且无破坏算误报（分钟）。小于此值 → 误报。</summary>
    private const int FalseAlarmMaxDurationMinutes = 45;

    /// <summary>封锁开始时调用。</summary>
    public static void OnLockdownStarted(GameWorld world, int looseCount)
    {
        var auto = world.CassieAutomation;
        // A repeated start while tracking is ignored, so the first start minute and loose count
        // are kept.
        if (auto.LockdownActiveTracked)
            return;

        auto.LockdownActiveTracked = true;
        auto.CurrentLockdownStartMinute = world.GameMinute;
        auto.CurrentLockdownHadLooseAtStart = looseCount > 0;
        auto.CurrentLockdownMaxLoose = looseCount;
    }

    /// <summary>封锁结束时调用。记录并评估误报。</summary>
    public static void OnLockdownEnded(GameWorld world)
    {
        var auto = world.CassieAutomation;
        if (!auto.LockdownActiveTracked)
            return;

        var duration = (int)(world.GameMinute - auto.CurrentLockdownStartMinute);
        // A lockdown is a false alarm when no entity was loose at its start or at any Update
        // during it and it lasted under 45 minutes. A lockdown from 1000 to 1030 with none loose
        // qualifies and adds 12 fatigue.
        var wasFalseAlarm = auto.CurrentLockdownMaxLoose == 0 && duration < FalseAlarmMaxDurationMinutes;

        var episode = new LockdownEpisode
        {
            StartMinute = auto.CurrentLockdownStartMinute,
            EndMinute = world.GameMinute,
            HadLooseAtStart = auto.CurrentLockdownHadLooseAtStart,
            MaxLooseDuring = auto.CurrentLockdownMaxLoose,
            WasFalseAlarm = wasFalseAlarm
        };

        // History is newest first and capped at 32 episodes, with the oldest dropped; the 7-day
        // counts are derived from it.
        auto.LockdownHistory.Insert(0, episode);
        while (auto.LockdownHistory.Count > 32)
            auto.LockdownHistory.RemoveAt(auto.LockdownHistory.Count - 1);

        if (wasFalseAlarm)
        {
            auto.FalseAlarmCount7d++;
            auto.LockdownFatigueLevel = Math.Min(100f,
                auto.LockdownFatigueLevel + FalseAlarmFatigueBonus);

            CassieAlertHelper.Broadcast(world, "LCK-FAT-01", CassiePriority.Warning,
                "全站封锁解除：未检测到失控异常。人员报告频繁误报导致响应疲劳。",
                "lck:fat:false", 240, 5f);

            world.AddEvent("C.A.S.S.I.E",
                "误报封锁记入疲劳统计。",
                GameEventSeverity.Info,
                GameEventCategory.Unknown);
        }

        auto.LockdownActiveTracked = false;

        // 重新计算滚动计数
        RecalculateRollingCounts(world);
    }

    /// <summary>周期调用。封锁期间累积疲劳，每日自然衰减 + 效果应用。</summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        var auto = world.CassieAutomation;
        var director = world.Cassie;

        // 封锁时间累计疲劳
        if (director.IsLockdownActive && auto.LockdownActiveTracked)
        {
            // The peak loose count is refreshed each tick, so an entity that escapes mid-lockdown
            // rules out a false-alarm verdict.
            var currentLoose = ScpBreachQuery.CountRoamingEntities(world);
            auto.CurrentLockdownMaxLoose = Math.Max(auto.CurrentLockdownMaxLoose, currentLoose);

            // A 5-minute tick adds 4 points. With 3 or more lockdowns started in the last 7 days
            // it adds 1.25 more, capped at 100.
            auto.LockdownFatigueLevel = Math.Min(100f,
                auto.LockdownFatigueLevel + FatiguePerLockdownMinute * deltaMinutes);

            if (auto.RollingLockdownCount7d >= 3)
            {
                auto.LockdownFatigueLevel = Math.Min(100f,
                    auto.LockdownFatigueLevel + 0.25f * deltaMinutes);
            }
        }
        else if (!director.IsLockdownActive && auto.LockdownActiveTracked)
        {
            // 封锁已解除但 Director 忘记调用 OnLockdownEnded（防御性）
            OnLockdownEnded(world);
        }

        // 每日自然衰减
        var daysCrossed = world.GameMinute / 1440 - (world.GameMinute - deltaMinutes) / 1440;
        // daysCrossed counts day boundaries between the previous and current minute by integer
        // division; going from 2875 to 2885 moves from day 1 to day 2, so one decay runs.
        for (long d = 0; d < daysCrossed; d++)
        {
            ApplyDailyDecay(world);
        }

        // 高疲劳效果
        ApplyFatigueEffects(world);
    }

    /// <summary>
    /// 返回当前疲劳效率乘数。
    /// </summary>
    public static float GetEfficiencyMultiplier(GameWorld world)
    {
        var fatigue = world.CassieAutomation.LockdownFatigueLevel;

        if (fatigue >= 80f) return 0.82f;
        if (fatigue >= 60f) return 0.88f;
        if (fatigue >= 30f) return 0.95f;
        return 1.0f;
    }

    /// <summary>疲劳对冷却时间的影响。高疲劳 → 事件间隔更长。</summary>
    public static float GetFatigueCooldownMultiplier(GameWorld world)
    {
        if (world.CassieAutomation.LockdownFatigueLevel >= 80f)
            return 1.5f; // 冷却时间增加 50%
        return 1.0f;
    }

    /// <summary>疲劳标签（供 UI 显示）。</summary>
    public static string GetFatigueLabel(GameWorld world)
    {
        var level = world.CassieAutomation.LockdownFatigueLevel;
        return level switch
        {
            >= 80f => "严重疲劳",
            >= 60f => "高度疲劳",
            >= 30f => "轻度疲劳",
            _ => "正常"
        };
    }

    // ──────── 内部方法 ────────

    private static void RecalculateRollingCounts(GameWorld world)
    {
        // 10080 minutes is 7 days. Counts go by episode start minute, so an episode that ends
        // inside the window but started before it is left out.
        var auto = world.CassieAutomation;
        var cutoff = world.GameMinute - 10080;

        auto.RollingLockdownCount7d = auto.LockdownHistory.Count(e => e.StartMinute >= cutoff);
        auto.FalseAlarmCount7d = auto.LockdownHistory.Count(e =>
            e.StartMinute >= cutoff && e.WasFalseAlarm);
    }

    private static void ApplyDailyDecay(GameWorld world)
    {
        var auto = world.CassieAutomation;

        // 封锁期间不衰减
        if (!world.Cassie.IsLockdownActive)
        {
            // Decay, including the recount, is skipped entirely during a lockdown. Otherwise it
            // removes 8 points, plus 15 more if no logged episode started within 7 days, floored
            // at 0.
            auto.LockdownFatigueLevel = Math.Max(0f,
                auto.LockdownFatigueLevel - DailyDecay);

            // 本周无封锁的额外恢复
            var cutoff = world.GameMinute - 10080;
            if (!auto.LockdownHistory.Any(e => e.StartMinute >= cutoff))
            {
                auto.LockdownFatigueLevel = Math.Max(0f,
                    auto.LockdownFatigueLevel - WeeklyClearBonus);
            }

            RecalculateRollingCounts(world);
        }
    }

    private static void ApplyFatigueEffects(GameWorld world)
    {
        var auto = world.CassieAutomation;
        var fatigue = auto.LockdownFatigueLevel;

        // 轻度疲劳：轻量士气惩罚（每天最多一次）
        if (fatigue >= 30f && auto.LastFatigueMoralePenaltyDay != world.GameDay)
        {
            // The once-per-GameDay guard means the morale hit is -3 between 30 and 60 and -5 from
            // 60 up, at most once per day however often Update runs.
            auto.LastFatigueMoralePenaltyDay = world.GameDay;
            var penalty = fatigue >= 60f ? -5f : -3f;
            SiteMoraleSystem.Adjust(world, penalty, "封锁疲劳");
        }

        // 高度疲劳：非安保人员疲劳加速
        if (fatigue >= 60f)
        {
            // Adds 0.15 per call rather than per minute, so the rate depends on how often Update
            // runs. Security, MTF, and dead or distressed staff are exempt.
            foreach (var person in world.Personnel.Where(p =>
                         p.Type != PersonnelType.Security &&
                         p.Type != PersonnelType.Mtf))
            {
                if (person.State != PersonnelState.Dead && person.State != PersonnelState.Distressed)
                {
                    person.Fatigue = Math.Min(100f, person.Fatigue + (0.15f));
                }
            }
        }

        // 严重疲劳：广播警告
        if (fatigue >= 80f &&
            (int)(auto.LastHighFatigueAlertMinute / 720) != (int)(world.GameMinute / 720))
        {
            // Alerts are grouped into 720-minute windows rather than spaced 720 minutes apart: an
            // alert at 700 and another at 730 fall in different windows, so both fire.
            auto.LastHighFatigueAlertMinute = world.GameMinute;
            CassieAlertHelper.Broadcast(world, "LCK-FAT-02", CassiePriority.Emergency,
                "封锁响应疲劳已达临界。人员效率与士气持续下降，请减少非必要全站封锁。",
                "lck:fat:high", 720, 5f);
        }
    }
}
