/*
 * Holds the mutable state of the nuclear protocol: whether it runs, its mode and trigger, each
 * loaded silo entry with its countdown and target, the salvo order, the manual cooldown and the
 * evacuation roster. FacilityProtocolState wraps one WarheadProtocolState and exposes part of it
 * through FacilityProtocolTrigger. It converts triggers in both directions and forwards the other
 * members.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeZa.Core.Simulation;

/// <summary>一枚已装药的核弹井条目。</summary>
public sealed class ActiveWarheadEntry
{
    public Warhead.WarheadType Type { get; set; }
    public Guid SiloRoomId { get; set; }
    public long CountdownEndMinute { get; set; }
    public string? TargetScpId { get; set; }
    public string? TargetSectorKey { get; set; }
    /// <summary>已执行引爆结算（含判因与扇区风险）。</summary>
    public bool Detonated { get; set; }
    /// <summary>已被 O5-7 否决取消。</summary>
    public bool Cancelled { get; set; }
}

/// <summary>PR9.1：核弹协议（4 型弹药 / 4 种装药 / 多枚连锁）。</summary>
public sealed class WarheadProtocolState
{
    public bool Active { get; set; }
    public WarheadProtocolMode Mode { get; set; }
    public WarheadProtocolTrigger Trigger { get; set; }

    /// <summary>全部在轨核弹条目（含未倒计时完毕的单枚锁定态）。</summary>
    public List<ActiveWarheadEntry> ActiveWarheads { get; } = new();

    /// <summary>O5 齐射的发射顺序（按武器等级递增）。</summary>
    public List<Warhead.WarheadType> LaunchOrder { get; } = new();

    public long ManualCooldownUntil { get; set; }
    public bool EvacuationActive { get; set; }
    public HashSet<Guid> EvacuatedStaffIds { get; } = new();
    public int FailedSingleAttempts { get; set; }
    /// <summary>最近一次协议触发原因（审计面板展示）。</summary>
    public string? LastTriggerReason { get; set; }
    /// <summary>上一次协议结束的总体生存率（供 UI / 判词显示）。</summary>
    public double LastSurvivalRate { get; set; } = 1.0;
    /// <summary>O5 齐射横幅动画起始局内分钟（倒计时归零时记入，供 UI 节奏参考）。</summary>
    public long BannerIntroStartedAtMinute { get; set; }

    /// <summary>活跃单枚倒计时结束的局内分钟（无活跃 silo 时为 0）。</summary>
    public long CountdownEndMinute =>
        ActiveWarheads.Count > 0 ? ActiveWarheads.Max(w => w.CountdownEndMinute) : 0;

    /// <summary>
    /// Only CassieAuto and Manual have FacilityProtocolTrigger counterparts; every other trigger,
    /// O5Manual included, reads as None.
    /// </summary>
    public FacilityProtocolTrigger TriggerLegacy => Trigger switch
    {
        WarheadProtocolTrigger.CassieAuto => FacilityProtocolTrigger.O5Auto,
        WarheadProtocolTrigger.Manual => FacilityProtocolTrigger.Manual,
        _ => FacilityProtocolTrigger.None,
    };

    /// <summary>
    /// Clears the manual cooldown along with the live protocol but keeps LastSurvivalRate, so the
    /// last result can still be shown.
    /// </summary>
    public void Reset()
    {
        Active = false;
        Mode = WarheadProtocolMode.None;
        Trigger = WarheadProtocolTrigger.None;
        ManualCooldownUntil = 0;
        EvacuationActive = false;
        FailedSingleAttempts = 0;
        LastTriggerReason = null;
        ActiveWarheads.Clear();
        LaunchOrder.Clear();
        EvacuatedStaffIds.Clear();
        BannerIntroStartedAtMinute = 0;
    }
}

/// <summary>兼容旧代码的别名（PR8 原名）。</summary>
public sealed class FacilityProtocolState
{
    private readonly WarheadProtocolState _inner = new();

    public WarheadProtocolState Inner => _inner;
    public bool Active { get => _inner.Active; set => _inner.Active = value; }
    public FacilityProtocolTrigger Trigger
    {
        get => _inner.TriggerLegacy;
        // The two shared values round-trip: setting O5Auto stores CassieAuto, which reads back as
        // O5Auto, and any other value stores None.
        set => _inner.Trigger = value switch
        {
            FacilityProtocolTrigger.O5Auto => WarheadProtocolTrigger.CassieAuto,
            FacilityProtocolTrigger.Manual => WarheadProtocolTrigger.Manual,
            _ => WarheadProtocolTrigger.None,
        };
    }
    public long CountdownEndMinute
    {
        get => _inner.CountdownEndMinute;
        // Assignments have no effect; the value is always derived from the inner warhead entries.
        set { }
    }
    public long ManualCooldownUntil { get => _inner.ManualCooldownUntil; set => _inner.ManualCooldownUntil = value; }
    public bool EvacuationActive { get => _inner.EvacuationActive; set => _inner.EvacuationActive = value; }
    public HashSet<Guid> EvacuatedStaffIds => _inner.EvacuatedStaffIds;

    public void Reset() => _inner.Reset();
}
