/*
 * Chooses which CASSIE node serves the site (Primary, Backup or Offline), holds it in
 * world.Cassie.ResponseState.NodeMode, and exposes what each mode limits. Failures go through
 * CompromisePrimary. An SCP-079 notice calls it directly; Update calls it when the primary hub has
 * been unpowered for 60 minutes during an entity breach emergency, or after an EMP notice once the
 * primary has been unpowered for 30 minutes. A compromise marks the primary offline for 360
 * minutes and fails over to a researched, powered, finished backup, or else disables CASSIE. From
 * Backup, a powered primary is repaired over 240 minutes.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>
/// CASSIE 节点冗余与 SCP-079 联动。
/// 主节点：CASSIE 机房（room.system.cassie）。冗余节点：room.system.cassie.backup（需 tech.cassie.redundancy）。
/// </summary>
public static class CassieNodeRedundancySystem
{
    public const string PrimaryRoomId = "room.system.cassie";
    public const string BackupRoomId = "room.system.cassie.backup";
    public const string RedundancyTechId = "tech.cassie.redundancy";

    /// <summary>SCP-079 渗透后离线时长（游戏分钟）。</summary>
    private const int CompromiseDurationMinutes = 360;
    /// <summary>主节点失电超过此阈值且存在收容突破 → 失效。</summary>
    private const int PrimaryUnpoweredThresholdMinutes = 60;
    /// <summary>EMP 触发后持续失电阈值（游戏分钟）。</summary>
    private const int EmpUnpoweredThresholdMinutes = 30;
    /// <summary>自动修复时间（游戏分钟）——冗余节点在线时工程队修复主节点。</summary>
    private const int RepairDurationMinutes = 240;

    /// <summary>
    /// Minute the primary hub was first seen unpowered, or -1 while it is powered or missing. It is
    /// static, so it is shared by every world and persists until Reset.
    /// </summary>
    private static long _primaryUnpoweredSince = -1;
    /// <summary>
    /// Set by NotifyEmpAftermath and consumed by the next Update, whether or not that check
    /// compromises the primary.
    /// </summary>
    private static bool _empCompromisePending;

    /// <summary>新游戏重置（供 RestoreFromStateLog）。</summary>
    public static void Reset()
    {
        _primaryUnpoweredSince = -1;
        _empCompromisePending = false;
    }

    public static bool IsRedundancyUnlocked(GameWorld world)
        => world.UnlockedTechs.Contains(RedundancyTechId);

    public static PlacedStructure? FindPrimaryHub(GameWorld world)
        => world.GetAllRooms().FirstOrDefault(r => r.DefinitionId == PrimaryRoomId);

    public static PlacedStructure? FindBackupHub(GameWorld world)
        => world.GetAllRooms().FirstOrDefault(r => r.DefinitionId == BackupRoomId);

    /// <summary>当前节点模式（默认 Primary）。</summary>
    public static CassieNodeMode GetNodeMode(GameWorld world)
        => world.Cassie.ResponseState.NodeMode;

    /// <summary>CASSIE 是否可用于日常响应/广播自动化。</summary>
    public static bool IsOperational(GameWorld world)
        => world.Cassie.Enabled && GetNodeMode(world) != CassieNodeMode.Offline;

    /// <summary>冗余模式下禁止全局模式切换（核弹/焚毁/隔离）。</summary>
    public static bool BlocksWarheadCommands(GameWorld world)
        => GetNodeMode(world) == CassieNodeMode.Backup;

    /// <summary>冗余模式降低人工封閉能力。</summary>
    public static int GetMaxSealedCorridorCells(GameWorld world)
        => GetNodeMode(world) == CassieNodeMode.Backup ? 4 : 8;

    /// <summary>冗余模式下 CASSIE 反应更慢。</summary>
    public static float GetResponseCooldownMultiplier(GameWorld world)
    {
        // Stacks on the critical-post multiplier; for example, 1.2 there becomes 1.8 in Backup
        // mode.
        var multiplier = CriticalPostRedundancySystem.GetCassieCooldownMultiplier(world);
        if (GetNodeMode(world) == CassieNodeMode.Backup) multiplier *= 1.5f;
        return multiplier;
    }

    /// <summary>冗余模式下日常播报减少。</summary>
    public static bool ShouldDropRoutineAnnouncements(GameWorld world)
        => GetNodeMode(world) == CassieNodeMode.Backup;

    /// <summary>
    /// 尝试对 SCP-079 网络渗透（OnEntityEvent 调用）。
    /// </summary>
    public static void NotifyScp079Compromise(GameWorld world)
    {
        // No power or breach check applies here, so this compromises at once unless CASSIE is
        // already Offline.
        CompromisePrimary(world, "SCP-079 网络渗透");
    }

    /// <summary>EMP 事件：标记待验证（Update 中确认主节点是否真断电）。</summary>
    public static void NotifyEmpAftermath(GameWorld world)
    {
        // If at the next Update the primary has not been unpowered for 30 minutes, the flag is
        // cleared and this EMP has no further effect.
        _empCompromisePending = true;
    }

    /// <summary>
    /// 每 5 分钟调用一次。检查主节点状态与破坏迹象，驱动切换/失效/修复。
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        // Power tracking runs before recovery, so a compromise raised this tick pushes
        // PrimaryOfflineUntil into the future and blocks recovery in the same tick.
        TrackPrimaryPower(world);
        TryRecoverPrimary(world);

        if (_empCompromisePending)
        {
            _empCompromisePending = false;
            var primary = FindPrimaryHub(world);
            if (primary != null && !primary.Powered && _primaryUnpoweredSince >= 0 &&
                world.GameMinute - _primaryUnpoweredSince >= EmpUnpoweredThresholdMinutes)
            {
                CompromisePrimary(world, "电磁脉冲余波");
            }
        }

        // Once the offline window has lapsed outside Primary mode, the stale timer and reason are
        // cleared; the mode itself is not changed here.
        var response = world.Cassie.ResponseState;
        if (response.NodeMode != CassieNodeMode.Primary &&
            response.PrimaryOfflineUntil > 0 &&
            response.PrimaryOfflineUntil <= world.GameMinute &&
            !HasActiveCompromise(world))
        {
            response.PrimaryOfflineUntil = 0;
            response.CompromisedReason = null;
        }
    }

    private static void TrackPrimaryPower(GameWorld world)
    {
        var primary = FindPrimaryHub(world);
        if (primary == null)
        {
            _primaryUnpoweredSince = -1;
            return;
        }

        if (primary.Powered)
        {
            _primaryUnpoweredSince = -1;
            return;
        }

        // The timer starts on the first unpowered tick and keeps that minute until power returns.
        if (_primaryUnpoweredSince < 0)
            _primaryUnpoweredSince = world.GameMinute;

        // With the primary unpowered since 1000 and a breach emergency present, the first Update
        // at or after 1060 compromises it. Later ticks repeat the call while both conditions hold.
        if (world.GameMinute - _primaryUnpoweredSince >= PrimaryUnpoweredThresholdMinutes &&
            ScpBreachQuery.HasEntityBreachEmergency(world))
        {
            CompromisePrimary(world, "主节点失电");
        }
    }

    private static void CompromisePrimary(GameWorld world, string reason)
    {
        var response = world.Cassie.ResponseState;
        // Offline ends this method early: no timer refresh, announcement or event.
        if (response.NodeMode == CassieNodeMode.Offline)
            return;

        response.CompromisedReason = reason;
        // In Backup mode a repeat compromise still restarts the 360-minute window from now,
        // extending the outage.
        response.PrimaryOfflineUntil = world.GameMinute + CompromiseDurationMinutes;

        var backup = FindBackupHub(world);
        // The backup counts only if redundancy is researched and its hub exists, is powered and is
        // not under construction.
        bool backupOnline = IsRedundancyUnlocked(world) && backup is { Powered: true } &&
                            backup is { IsUnderConstruction: false };

        if (backupOnline)
        {
            // The announcement and event fire only on the transition into Backup, not on repeat
            // compromises.
            if (response.NodeMode != CassieNodeMode.Backup)
            {
                response.NodeMode = CassieNodeMode.Backup;
                world.Cassie.Enqueue(new CassieAnnouncement
                {
                    Code = "SYS-CAS-01",
                    Headline = "系统通告。",
                    Message = $"主 C.A.S.S.I.E 节点因 {reason} 离线。已切换至冗余节点，部分协议功能受限。",
                    Priority = CassiePriority.Emergency,
                    GameMinute = world.GameMinute,
                    HoldSeconds = 8f
                }, "sys:cas:failover", cooldownMinutes: CompromiseDurationMinutes);

                world.AddEvent("C.A.S.S.I.E", $"主节点失效，已切换冗余节点（{reason}）。",
                    GameEventSeverity.Warning, GameEventCategory.Unknown);
            }

            return;
        }

        if (response.NodeMode != CassieNodeMode.Offline)
        {
            response.NodeMode = CassieNodeMode.Offline;
            // Offline effects are applied before disabling, and only when CASSIE was enabled.
            if (world.Cassie.Enabled)
            {
                world.Cassie.ApplyOfflineEffects(world);
                world.Cassie.Enabled = false;
            }

            world.Cassie.EnqueueImmediate(new CassieAnnouncement
            {
                Code = "SYS-CAS-02",
                Headline = "紧急通报。",
                Message = $"C.A.S.S.I.E 主节点因 {reason} 离线且无可用冗余。系统已全面离线。",
                Priority = CassiePriority.Critical,
                GameMinute = world.GameMinute,
                HoldSeconds = 9f
            });

            world.AddEvent("C.A.S.S.I.E", $"主节点失效且无冗余，系统离线（{reason}）。",
                GameEventSeverity.Critical, GameEventCategory.Unknown);
        }
    }

    private static void TryRecoverPrimary(GameWorld world)
    {
        var response = world.Cassie.ResponseState;
        if (response.NodeMode == CassieNodeMode.Primary)
            return;

        var primary = FindPrimaryHub(world);
        if (primary is not { Powered: true })
            return;

        if (HasActiveCompromise(world))
            return;

        if (ScpBreachQuery.HasEntityBreachEmergency(world))
            return;

        // From Offline neither branch below matches, so this method never leaves Offline. From
        // Backup, the first eligible tick only queues a 240-minute repair and returns.
        if (response.NodeMode == CassieNodeMode.Backup && !response.PrimaryRepairQueued)
        {
            response.PrimaryRepairQueued = true;
            response.PrimaryRepairCompleteMinute = world.GameMinute + RepairDurationMinutes;
            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "SYS-CAS-04",
                Headline = "通知。",
                Message = "工程师正在恢复主 C.A.S.S.I.E 节点，预计 4 游戏小时完成。",
                Priority = CassiePriority.Attention,
                GameMinute = world.GameMinute,
                HoldSeconds = 5f
            }, "sys:cas:repair", cooldownMinutes: CompromiseDurationMinutes * 2);
            return;
        }

        // A repair queued at 2000 completes at the first eligible Update at or after 2240. Because
        // the earlier checks run on every tick, lost power or a new breach emergency postpones
        // completion.
        if (response.NodeMode == CassieNodeMode.Backup && response.PrimaryRepairQueued &&
            world.GameMinute >= response.PrimaryRepairCompleteMinute)
        {
            response.NodeMode = CassieNodeMode.Primary;
            response.PrimaryRepairQueued = false;
            response.PrimaryOfflineUntil = 0;
            response.CompromisedReason = null;
            if (!world.Cassie.Enabled)
                world.Cassie.Enabled = true;

            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "SYS-CAS-03",
                Headline = "通知。",
                Message = "主 C.A.S.S.I.E 节点已恢复。冗余节点转入热备状态。",
                Priority = CassiePriority.Attention,
                GameMinute = world.GameMinute,
                HoldSeconds = 6f
            }, "sys:cas:restored", cooldownMinutes: CompromiseDurationMinutes * 2);

            world.AddEvent("C.A.S.S.I.E", "主节点已恢复，系统回到主模式。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
        }
    }

    /// <summary>
    /// A zero or past PrimaryOfflineUntil means no compromise is active.
    /// </summary>
    private static bool HasActiveCompromise(GameWorld world)
        => world.Cassie.ResponseState.PrimaryOfflineUntil > world.GameMinute;

    public static string GetNodeStatusLabel(GameWorld world)
    {
        var mode = GetNodeMode(world);
        var resp = world.Cassie.ResponseState;
        return mode switch
        {
            CassieNodeMode.Primary => resp.PrimaryRepairQueued ? "主节点（恢复中）" : "主节点",
            CassieNodeMode.Backup => "备用节点（受限）",
            CassieNodeMode.Offline => "离线",
            _ => "未知"
        };
    }
}
