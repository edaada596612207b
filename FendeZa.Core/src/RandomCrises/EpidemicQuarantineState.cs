/*
 * Holds the run-time state of the rare epidemic quarantine event: whether it is active, its
 * source, scope, origin, timing, the chosen response and alert flags. Minute and day fields use -1
 * to mean not set.
 */
using System;

namespace FendeZa.Core.RandomCrises;

/// <summary>
/// 低频流行病隔离事件运行状态（SCP-008同类示例）
/// </summary>
public sealed class EpidemicQuarantineState
{
    public bool Active { get; set; }
    public EpidemicSource Source { get; set; }
    /// <summary>开放区域为藏匿节点 id；层隔离为楼层路径标识。</summary>
    public string ScopeKey { get; set; } = "";
    public Guid OriginRoomId { get; set; }
    public int OriginFloor { get; set; }
    public long StartedMinute { get; set; } = -1;
    public long EndsAtMinute { get; set; } = -1;
    public EpidemicChoice Choice { get; set; }
    public bool ChoiceTaken { get; set; }
    /// <summary>已完成的自然天数（用于超时与自证虚假）。</summary>
    public int PurgeDaysCompleted { get; set; }
    public int DailyPenaltyAppliedDay { get; set; } = -1;
    public int LastCooldownDay { get; set; } = -1;
    /// <summary>SCP-008 感染态已持续的分钟数（用于扇区超时封存）。</summary>
    public long Scp008InfectionSinceMinute { get; set; } = -1;
    public bool AlertSent { get; set; }
    public bool SealSent { get; set; }

    /// <summary>
    /// Returns every field to its initial value, including LastCooldownDay and the -1 markers, so a
    /// reset object matches a newly constructed one.
    /// </summary>
    public void Reset()
    {
        Active = false;
        ScopeKey = "";
        Source = EpidemicSource.None;
        OriginRoomId = Guid.Empty;
        OriginFloor = 0;
        StartedMinute = -1;
        EndsAtMinute = -1;
        Choice = EpidemicChoice.None;
        ChoiceTaken = false;
        PurgeDaysCompleted = 0;
        DailyPenaltyAppliedDay = -1;
        LastCooldownDay = -1;
        Scp008InfectionSinceMinute = -1;
        AlertSent = false;
        SealSent = false;
    }
}
