/*
 * Holds the mutable state behind CASSIE automation: lockdown fatigue and rolling lockdown
 * statistics, a per-zone response-mode table, advisories awaiting the player, and acknowledgement
 * waves for site-wide broadcasts. Only the zone table has logic here. A scope with no entry counts
 * as FullAuto, and setting FullAuto removes the entry, so the table only holds non-default modes.
 * Each Reset method returns its object to the field initializers' values, including the -1 markers
 * that mean a throttle has never fired.
 */
using System;
using System.Collections.Generic;
using CassieHelper = FendeZa.Core.Cassie.CassieAlertHelper;

namespace FendeZa.Core.Cassie;

/// <summary>单次锁定事件记录。</summary>
public sealed class LockdownEpisode
{
    public long StartMinute { get; set; }

    public long EndMinute { get; set; }

    public bool HadLooseAtStart { get; set; }

    public int MaxLooseDuring { get; set; }

    /// <summary>解除锁定时无异常 SCP 在散 → 频繁误报统计。</summary>
    public bool WasFalseAlarm { get; set; }
}

/// <summary>
/// Zone lookups go through ScopeKey, so GetZoneMode, SetZoneMode and ZonePolicies always agree on
/// the key format.
/// </summary>
public sealed class CassieAutomationState
{
    public const int MaxLockdownHistory = 32;

    /// <summary>7 天滚动统计窗口（游戏分钟）。</summary>
    public const int RollingWindowMinutes = 7 * 1440;

    /// <summary>锁定疲劳 0~1；越高提示越克制。</summary>
    public float LockdownFatigueLevel { get; set; }

    /// <summary>7 天内锁定事件总数。</summary>
    public int RollingLockdownCount7d { get; set; }

    /// <summary>7 天内误报数。</summary>
    public int FalseAlarmCount7d { get; set; }

    /// <summary>自动补充观察通告开关（默认关闭）。</summary>
    public bool AutoObservationFillEnabled { get; set; }

    public bool LockdownActiveTracked { get; set; }

    public long CurrentLockdownStartMinute { get; set; }

    public bool CurrentLockdownHadLooseAtStart { get; set; }

    public int CurrentLockdownMaxLoose { get; set; }

    /// <summary>滚动窗口内锁定历史（用于滚动计数）。</summary>
    public List<LockdownEpisode> LockdownHistory { get; } = new();

    /// <summary>每日误报惩罚的最后触发日。</summary>
    public int LastFatigueMoralePenaltyDay { get; set; } = -1;

    /// <summary>高疲劳红色活动告警的最后触发分钟（低频节流）。</summary>
    public long LastHighFatigueAlertMinute { get; set; } = -1;

    /// <summary>当前生效的区域模式表（key = <see cref="ScopeKey"/>）。</summary>
    public Dictionary<string, CassieZoneResponseMode> ZonePolicies { get; } = new(StringComparer.Ordinal);

    /// <summary>待玩家确认的 AssistOnly 区域升级建议。</summary>
    public List<CassiePendingAdvisory> PendingAdvisories { get; } = new();

    /// <summary>
    /// Looks up the scope by its Zone:Wing key. A scope that was never set, or was set back to
    /// FullAuto, returns FullAuto.
    /// </summary>
    public CassieZoneResponseMode GetZoneMode(CassieZoneScope scope)
    {
        var key = ScopeKey(scope);
        return ZonePolicies.TryGetValue(key, out var mode)
            ? mode
            : CassieZoneResponseMode.FullAuto;
    }

    /// <summary>
    /// Keeps the table limited to non-FullAuto modes. Setting FullAuto deletes the key, and
    /// GetZoneMode then falls back to the same default.
    /// </summary>
    public void SetZoneMode(CassieZoneScope scope, CassieZoneResponseMode mode)
    {
        var key = ScopeKey(scope);
        if (mode == CassieZoneResponseMode.FullAuto)
        {
            ZonePolicies.Remove(key);
            return;
        }

        ZonePolicies[key] = mode;
    }

    /// <summary>非全自动面板格子数量。</summary>
    public int CountNonDefaultZonePolicies()
    {
        var count = 0;
        // Only scopes listed in PanelScopes are counted, so a stored policy for any other scope
        // does not add to the total.
        foreach (var scope in CassieZoneScope.PanelScopes)
        {
            if (GetZoneMode(scope) != CassieZoneResponseMode.FullAuto)
                count++;
        }

        return count;
    }

    public void Reset()
    {
        LockdownFatigueLevel = 0f;
        RollingLockdownCount7d = 0;
        FalseAlarmCount7d = 0;
        AutoObservationFillEnabled = false;
        LockdownActiveTracked = false;
        CurrentLockdownStartMinute = 0;
        CurrentLockdownHadLooseAtStart = false;
        CurrentLockdownMaxLoose = 0;
        // -1 marks both throttles as never fired, matching their initializers.
        LastFatigueMoralePenaltyDay = -1;
        LastHighFatigueAlertMinute = -1;
        LockdownHistory.Clear();
        ZonePolicies.Clear();
        PendingAdvisories.Clear();
    }

    /// <summary>
    /// An ordinal key built from zone and wing. For example, zone A and wing 2 give "A:2".
    /// </summary>
    public static string ScopeKey(CassieZoneScope scope) => $"{scope.Zone}:{scope.Wing}";
}

/// <summary>待处理的 AssistOnly 建议。</summary>
public sealed class CassiePendingAdvisory
{
    /// <summary>
    /// A new Guid is generated for each instance unless an assignment overwrites it.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    public long GameMinute { get; set; }

    public CassieZoneScope Scope { get; set; }

    public string ActionLabel { get; set; } = "";

    public string Detail { get; set; } = "";

    public string Code { get; set; } = "SUG-ZONE-01";
}

/// <summary>指令确认中的单名人员追踪。</summary>
public sealed class PersonnelAckEntry
{
    public Guid PersonnelId { get; set; }

    public long DueMinute { get; set; }

    public bool Acknowledged { get; set; }

    public bool Overdue { get; set; }

    public int DelayMinutes { get; set; }
}

/// <summary>单次全站广播的确认波次。</summary>
public sealed class BroadcastAckWave
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string TriggerCode { get; set; } = "";

    public string TriggerSummary { get; set; } = "";

    public long StartMinute { get; set; }

    public List<PersonnelAckEntry> Targets { get; } = new();

    public bool Resolved { get; set; }

    public bool LateAlertSent { get; set; }

    /// <summary>
    /// -1 means this wave has not sent a late alert yet.
    /// </summary>
    public long LastLateAlertMinute { get; set; } = -1;
}

public sealed class CassieBroadcastAckState
{
    public BroadcastAckWave? ActiveWave { get; set; }

    /// <summary>任务推进/逃生/战斗减益（1.0=无减益）。</summary>
    public float ResponseDebuffMultiplier { get; set; } = 1f;

    /// <summary>最近一次波次结算响应率（0~1）。</summary>
    public float LastResponseRate { get; set; } = 1f;

    public int LastOverdueCount { get; set; }

    public long LastLateAlertMinute { get; set; } = -1;

    /// <summary>
    /// Restores the no-wave state: multiplier and response rate go back to 1, the overdue count to
    /// 0, and the late-alert marker to -1.
    /// </summary>
    public void Reset()
    {
        ActiveWave = null;
        ResponseDebuffMultiplier = 1f;
        LastResponseRate = 1f;
        LastOverdueCount = 0;
        LastLateAlertMinute = -1;
    }
}
