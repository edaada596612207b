/*
 * Runs a timed fake lockdown broadcast whose state lives in the world's CassieDeceptionState.
 * CanExecute gates activation on research, CASSIE being online, audit rating, no real lockdown, no
 * run already active, and a cooldown. TryExecute then stamps the run's minutes and queues the fake
 * announcement through the director. Update, called per tick, ends the run once its expiry minute
 * is reached and applies a small morale penalty on qualifying days. OnRealLockdown cancels an
 * active run when a real lockdown starts, costing 3 audit points and opening an ethics case, and
 * an active run scales infiltration gains to 0.4.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Cassie;

/// <summary>
/// Per-world deception run state; the minute and day fields use -1 to mean never set.
/// </summary>
public sealed class CassieDeceptionState
{
    /// <summary>
    /// 48 game hours, 2880 minutes, from activation to expiry.
    /// </summary>
    public const int DurationMinutes = 48 * 60;
    /// <summary>
    /// Seven days, 10080 minutes, before EffectiveCooldown applies its node-mode multiplier.
    /// </summary>
    public const int CooldownMinutes = 7 * 24 * 60;

    public bool Active { get; set; }
    public long StartedMinute { get; set; } = -1;
    public long ExpiresMinute { get; set; } = -1;
    public long LastUsedMinute { get; set; } = -1;
    public bool ContradictionTriggered { get; set; }
    /// <summary>
    /// Game day of the last morale penalty, so the penalty applies at most once per day.
    /// </summary>
    public int LastMoralePenaltyDay { get; set; } = -1;

    public void Reset()
    {
        Active = false;
        StartedMinute = -1;
        ExpiresMinute = -1;
        LastUsedMinute = -1;
        ContradictionTriggered = false;
        LastMoralePenaltyDay = -1;
    }
}

public static class CassieDeceptionSystem
{
    public const string DeceptionTechId = "tech.cassie.deception";
    public const string DeceptionCommandId = "deception_lockdown";

    public static bool IsUnlocked(GameWorld world)
        => world.UnlockedTechs.Contains(DeceptionTechId);

    public static void Update(GameWorld world, int deltaMinutes)
    {
        var st = world.CassieDeception;
        if (!st.Active) return;

        // The comparison uses >=, so the run ends on the first tick whose minute reaches
        // ExpiresMinute.
        if (world.GameMinute >= st.ExpiresMinute)
            EndDeception(world, completed: true);

        // The penalty needs a new day and a day index (GameMinute / 1440) that is a multiple of 3.
        // For example, minute 4320 is day index 3, and 3 % 3 == 0. This check still runs on the
        // tick that just ended the run.
        if (world.GameDay > st.LastMoralePenaltyDay
            && world.GameMinute / 1440 % 3 == 0)
        {
            st.LastMoralePenaltyDay = world.GameDay;
            SiteMoraleSystem.Adjust(world, -1f, "欺骗协议困惑");
        }
    }

    /// <summary>
    /// Checks run in this order, and the first failure sets reason; reason stays null only when
    /// every check passes.
    /// </summary>
    public static bool CanExecute(GameWorld world, out string? reason)
    {
        reason = null;
        if (!IsUnlocked(world))
        {
            reason = "须完成「通讯欺骗协议」科研。";
            return false;
        }
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out reason)) return false;
        if (world.SiteAuditRating < 40)
        {
            reason = "审计评级须 ≥40。";
            return false;
        }
        if (world.SiteAuditRating < 35)
        {
            reason = "O5 已限制低审计站点使用欺骗协议。";
            return false;
        }
        if (world.Cassie.IsLockdownActive)
        {
            reason = "真实封锁生效中，无法启动欺骗广播。";
            return false;
        }
        if (world.CassieDeception.Active)
        {
            reason = "欺骗协议已生效。";
            return false;
        }

        // Elapsed time counts from LastUsedMinute. With a 10080-minute cooldown and 9000 minutes
        // elapsed, 1080 remain, and the message shows 1080 / 60 = 18 hours.
        var cooldown = EffectiveCooldown(world);
        if (world.CassieDeception.LastUsedMinute > 0
            && world.GameMinute - world.CassieDeception.LastUsedMinute < cooldown)
        {
            var left = cooldown - (world.GameMinute - world.CassieDeception.LastUsedMinute);
            reason = $"冷却中（剩余约 {left / 60} 小时）。";
            return false;
        }

        return true;
    }

    public static bool TryExecute(GameWorld world, out string message)
    {
        if (!CanExecute(world, out var reason))
        {
            message = reason!;
            return false;
        }

        // Start, expiry and last-used are all stamped with the same minute, so the cooldown is
        // measured from activation, not from expiry.
        var st = world.CassieDeception;
        st.Active = true;
        st.StartedMinute = world.GameMinute;
        st.ExpiresMinute = world.GameMinute + CassieDeceptionState.DurationMinutes;
        st.LastUsedMinute = world.GameMinute;
        st.ContradictionTriggered = false;

        var fake = new CassieAnnouncement
        {
            Code = "DEC-01",
            Headline = "紧急通报。",
            Message = "全站紧急封锁协议已启动。非战斗人员请就地避险。",
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute,
            HoldSeconds = 8f,
            AutonomousAction = "对外虚假封锁广播",
        };
        // The director applies its own 10080-minute cooldown to the dec:activate key. If the
        // director is disabled or the key is still cooling, the broadcast is dropped silently, but
        // the run still starts.
        world.Cassie.Enqueue(fake, "dec:activate", 10080);
        CassieCommandHistorySystem.RecordFromAnnouncement(world, fake, "Deception", wasDeceptive: true);
        CassieBroadcastAckSystem.OnAnnouncement(world, fake);
        world.AddEvent("C.A.S.S.I.E", "主管启动通讯欺骗协议：对外播放虚假封锁状态。",
            Events.GameEventSeverity.Info, Events.GameEventCategory.Unknown);
        message = "欺骗协议已启动（48 游戏小时）。";
        return true;
    }

    public static void OnRealLockdown(GameWorld world)
    {
        var st = world.CassieDeception;
        // ContradictionTriggered keeps this to once per run until the next TryExecute clears it.
        if (!st.Active || st.ContradictionTriggered) return;

        st.ContradictionTriggered = true;
        st.Active = false;
        // Audit is lowered by 3 but clamped at zero, so a rating of 2 becomes 0.
        world.SiteAuditRating = Math.Max(0, world.SiteAuditRating - 3);
        EthicsSystem.OpenDeceptionContradictionCase(world);
        var fake = new CassieAnnouncement
        {
            Code = "DEC-03",
            Headline = "严重。",
            Message = "欺骗协议与真实危机响应发生冲突。O5 将审查此次通讯误导。",
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute,
            HoldSeconds = 8f,
        };
        world.Cassie.Enqueue(fake, "dec:contradiction", 1440);
        CassieCommandHistorySystem.Record(world, "DEC-03", "Deception", "欺骗协议与真实封锁矛盾", "审计 −3", wasDeceptive: false);
    }

    private static void EndDeception(GameWorld world, bool completed)
    {
        var st = world.CassieDeception;
        // Update calls this with completed true, so the guard does not stop it there.
        if (!st.Active && !completed) return;
        st.Active = false;
        // After a contradiction, the normal end notice and its history record are skipped.
        if (!st.ContradictionTriggered)
        {
            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "DEC-02",
                Headline = "通知。",
                Message = "通讯欺骗协议周期结束，对外虚假封锁广播已停止。",
                Priority = CassiePriority.Routine,
                GameMinute = world.GameMinute,
                HoldSeconds = 4f,
            }, "dec:expire", 720);
            CassieCommandHistorySystem.Record(world, "DEC-02", "Deception", "欺骗协议正常结束", null, wasDeceptive: false);
        }
    }

    public static int EffectiveCooldown(GameWorld world)
    {
        var mult = 1.0;
        // Backup node mode raises the cooldown by half, to 10080 * 1.5 = 15120 minutes, and rounds
        // up.
        if (world.Cassie.ResponseState.NodeMode == CassieNodeMode.Backup)
            mult = 1.5;
        return (int)Math.Ceiling(CassieDeceptionState.CooldownMinutes * mult);
    }

    /// <summary>
    /// While a run is active, infiltration gains are cut to 40 percent.
    /// </summary>
    public static float GetInfiltrationGainMultiplier(GameWorld world)
        => world.CassieDeception.Active ? 0.4f : 1f;
}
