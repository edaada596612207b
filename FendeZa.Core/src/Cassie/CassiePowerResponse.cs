/*
 * Handles C.A.S.S.I.E power crises, where a crisis means consumption above generation or any
 * unpowered containment room. Observe reacts to a crisis by turning on load shedding, holding
 * unpowered containment stable for a while, and starting backup output unless it is cooling down.
 * Maintain expires old entries, tracks nuclear plant outages and, once power is sound, lets the
 * protocols wind down. Each manual command pairs a Can check that returns a reason with a Try that
 * acts on it. All paths read and write the same CassieResponseState on the director, which
 * world.Cassie supplies for the manual commands.
 */
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Cassie;

/// <summary>电力危机应急：负荷削减、备用出力与失电收容单元临时稳压。</summary>
public static class CassiePowerResponse
{
    /// <summary>
    /// Refuses while C.A.S.S.I.E is offline or shedding is already on. It also refuses when there
    /// is neither a deficit nor an unpowered containment room; either condition alone is enough to
    /// allow shedding.
    /// </summary>
    public static bool CanManualLoadShedding(GameWorld world, out string? reason)
    {
        reason = null;
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out reason))
            return false;

        if (world.Cassie.ResponseState.LoadSheddingActive)
        {
            reason = "负荷削减已生效。";
            return false;
        }

        var unpowered = CassieDirector.CountUnpoweredContainment(world);
        if (world.PowerConsumed <= world.PowerGenerated && unpowered == 0)
        {
            reason = "当前无电力危机。";
            return false;
        }

        return true;
    }

    public static bool TryManualLoadShedding(GameWorld world, out string message)
    {
        message = string.Empty;
        if (!CanManualLoadShedding(world, out var reason))
        {
            message = reason!;
            return false;
        }

        // Reuses the automatic activation, so the same ACT-PWR-01 broadcast goes out, and the
        // manual start is also logged as a warning event.
        ActivateLoadShedding(world, world.Cassie);
        world.AddEvent("C.A.S.S.I.E", "主管手动启动非关键负荷削减。", GameEventSeverity.Warning);
        message = "非关键负荷削减已启动。";
        return true;
    }

    public static bool CanManualEmergencyPower(GameWorld world, out string? reason)
    {
        reason = null;
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out reason))
            return false;

        var state = world.Cassie.ResponseState;
        var gameMinute = world.GameMinute;
        if (state.IsEmergencyPowerActive(gameMinute))
        {
            reason = "备用电力已生效。";
            return false;
        }

        // Remaining cooldown is EmergencyPowerAvailableAfter minus the current minute. For
        // example, available after 500 at minute 430 gives 70 minutes.
        if (state.IsEmergencyPowerOnCooldown(gameMinute))
        {
            var remaining = state.EmergencyPowerAvailableAfter - gameMinute;
            reason = $"备用电力冷却中（剩余 {remaining} 分钟）。";
            return false;
        }

        // Unlike the automatic path, a manual start does not need load shedding to be active, only
        // a deficit or an unpowered containment room.
        var deficit = world.PowerConsumed - world.PowerGenerated;
        if (deficit <= 0 && CassieDirector.CountUnpoweredContainment(world) == 0)
        {
            reason = "当前无电力缺口。";
            return false;
        }

        return true;
    }

    public static bool TryManualEmergencyPower(GameWorld world, out string message)
    {
        message = string.Empty;
        if (!CanManualEmergencyPower(world, out var reason))
        {
            message = reason!;
            return false;
        }

        var state = world.Cassie.ResponseState;
        // Same values as the automatic start: +60 output until 120 minutes from now, which the
        // broadcast states as 2 hours. These numbers are set separately in both places.
        state.EmergencyPowerBoost = 60;
        state.EmergencyPowerUntil = world.GameMinute + 120;
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "ACT-PWR-02",
            Headline = "紧急通报。",
            Message = $"主管授权：备用电力协议已启动，临时出力 +{state.EmergencyPowerBoost} 单位，" +
                      $"持续 {2} 小时。",
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute,
            HoldSeconds = 8,
            AutonomousAction = "启动备用电力"
        }, "act:pwr:backup", 180);
        world.AddEvent("C.A.S.S.I.E", "主管手动启动备用电力协议。", GameEventSeverity.Warning);
        message = "备用电力协议已启动。";
        return true;
    }

    public static bool CanManualEndPowerProtocols(GameWorld world, out string? reason)
    {
        reason = null;
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out reason))
            return false;

        var state = world.Cassie.ResponseState;
        if (!state.LoadSheddingActive && !state.IsEmergencyPowerActive(world.GameMinute))
        {
            reason = "无活跃电力应急协议。";
            return false;
        }

        return true;
    }

    public static bool TryManualEndPowerProtocols(GameWorld world, out string message)
    {
        message = string.Empty;
        if (!CanManualEndPowerProtocols(world, out var reason))
        {
            message = reason!;
            return false;
        }

        ForceDeactivatePowerProtocols(world, world.Cassie);
        world.AddEvent("C.A.S.S.I.E", "主管手动解除电力应急协议。", GameEventSeverity.Info);
        message = "电力应急协议已解除。";
        return true;
    }

    public static void Maintain(GameWorld world, CassieDirector director, int deltaMinutes)
    {
        director.ResponseState.ExpireStaleEntries(world.GameMinute);
        MaintainNuclearOutage(world, director);
        var deficit = world.PowerConsumed - world.PowerGenerated;
        var unpowered = CassieDirector.CountUnpoweredContainment(world);
        // Deactivation is attempted only when power is sound, and TryDeactivatePowerProtocols
        // still waits for 30 calm minutes.
        if (deficit <= 0 && unpowered == 0)
            TryDeactivatePowerProtocols(world, director);
    }

    /// <summary>
    /// Only rooms built from this definition count as nuclear plants; rooms still under
    /// construction are ignored.
    /// </summary>
    private const string NuclearRoomId = "room.power.nuclear";
    /// <summary>
    /// Minutes a nuclear room may stay unpowered before its single warning.
    /// </summary>
    private const int NuclearOutageWarningMinutes = 60;

    private static void MaintainNuclearOutage(GameWorld world, CassieDirector director)
    {
        var state = director.ResponseState;
        var nuclearRooms = world.GetAllRooms()
            .Where(r => r.DefinitionId == NuclearRoomId && !r.IsUnderConstruction)
            .ToList();
        var activeIds = nuclearRooms.Select(r => r.InstanceId).ToHashSet();

        // Drops tracking for rooms that were removed or are back under construction. ToList copies
        // the keys so the dictionary can be edited inside the loop.
        foreach (var id in state.NuclearOutageSince.Keys
                     .Where(id => !activeIds.Contains(id))
                     .ToList())
        {
            state.NuclearOutageSince.Remove(id);
            state.NuclearWarningsSent.Remove(id);
        }

        foreach (var room in nuclearRooms)
        {
            // Regaining power clears both the start time and the sent flag, so a later outage is
            // timed afresh and can warn again.
            if (room.Powered)
            {
                state.NuclearOutageSince.Remove(room.InstanceId);
                state.NuclearWarningsSent.Remove(room.InstanceId);
                continue;
            }

            // The start minute is recorded once and kept across calls. For example, an outage
            // first seen at 200 warns on the first call at 260 or later.
            if (!state.NuclearOutageSince.ContainsKey(room.InstanceId))
                state.NuclearOutageSince[room.InstanceId] = world.GameMinute;

            // Warns once per outage per room.
            if (state.NuclearWarningsSent.Contains(room.InstanceId))
                continue;

            var elapsed = world.GameMinute - state.NuclearOutageSince[room.InstanceId];
            if (elapsed < NuclearOutageWarningMinutes)
                continue;

            state.NuclearWarningsSent.Add(room.InstanceId);
            director.Enqueue(new CassieAnnouncement
            {
                Code = "PWR-NUC-01",
                Headline = "紧急通报。",
                Message = "核电站失电超时。请立即调度工程组恢复供电，并检查输电竖井与中继节点。",
                Priority = CassiePriority.Critical,
                GameMinute = world.GameMinute,
                HoldSeconds = 8,
                AutonomousAction = "核电站失电预警"
            }, "pwr:nuc:outage", 240);
            world.AddEvent("C.A.S.S.I.E", "核电站失电超过 1 小时，已发布 PWR-NUC-01 预警。", GameEventSeverity.Warning);
        }
    }

    /// <summary>
    /// A crisis resets PowerStableSince to 0, so the 30-minute calm count in
    /// TryDeactivatePowerProtocols restarts from the next calm check.
    /// </summary>
    public static void Observe(GameWorld world, CassieDirector director)
    {
        var deficit = world.PowerConsumed - world.PowerGenerated;
        var unpowered = CassieDirector.CountUnpoweredContainment(world);
        if (deficit > 0 || unpowered > 0)
        {
            director.ResponseState.PowerStableSince = 0;
            ActivateLoadShedding(world, director);
            StabilizeUnpoweredContainment(world, director);
            if (director.ResponseState.LoadSheddingActive)
                TryActivateEmergencyPower(world, director);
            return;
        }

        TryDeactivatePowerProtocols(world, director);
    }

    public static void ApplyLoadShedding(GameWorld world, CassieDirector director) =>
        PowerLoadSheddingSystem.Apply(world, director);

    /// <summary>
    /// Returns the boost only while IsEmergencyPowerActive holds, so a leftover EmergencyPowerBoost
    /// value adds nothing once the window has closed.
    /// </summary>
    public static int GetEffectivePowerBoost(CassieDirector director, long gameMinute)
    {
        var state = director.ResponseState;
        return state.IsEmergencyPowerActive(gameMinute) ? state.EmergencyPowerBoost : 0;
    }

    /// <summary>
    /// A second call while shedding is active neither resets the flag nor broadcasts again.
    /// </summary>
    private static void ActivateLoadShedding(GameWorld world, CassieDirector director)
    {
        if (director.ResponseState.LoadSheddingActive)
            return;

        director.ResponseState.LoadSheddingActive = true;
        director.Enqueue(new CassieAnnouncement
        {
            Code = "ACT-PWR-01",
            Headline = "紧急通报。",
            Message = "经由站内广播：已启动非关键负荷削减，优先保障收容与安保系统供电。",
            Priority = CassiePriority.Emergency,
            GameMinute = world.GameMinute,
            HoldSeconds = 7,
            AutonomousAction = "非关键负荷削减"
        }, "act:pwr:shed", 120);
    }

    private static void TryActivateEmergencyPower(GameWorld world, CassieDirector director)
    {
        var state = director.ResponseState;
        var gameMinute = world.GameMinute;
        // A repeat crisis never extends a running backup window.
        if (state.IsEmergencyPowerActive(gameMinute))
            return;

        var deficit = world.PowerConsumed - world.PowerGenerated;
        if (deficit <= 0 && CassieDirector.CountUnpoweredContainment(world) == 0)
            return;

        // While on cooldown, a throttled notice is sent instead of a new start.
        if (state.IsEmergencyPowerOnCooldown(gameMinute))
        {
            NotifyEmergencyPowerCooldown(world, director, state, deficit);
            return;
        }

        state.EmergencyPowerBoost = 60;
        state.EmergencyPowerUntil = gameMinute + 120;
        director.Enqueue(new CassieAnnouncement
        {
            Code = "ACT-PWR-02",
            Headline = "紧急通报。",
            Message = $"备用电力协议已启动，临时出力 +{state.EmergencyPowerBoost} 单位，" +
                      $"持续 {2} 小时。",
            Priority = CassiePriority.Critical,
            GameMinute = gameMinute,
            HoldSeconds = 8,
            AutonomousAction = "启动备用电力"
        }, "act:pwr:backup", 180);
    }

    private static void NotifyEmergencyPowerCooldown(
        GameWorld world,
        CassieDirector director,
        CassieResponseState state,
        int deficit)
    {
        // The notice is limited by the act:pwr:backup:cd response cooldown, which is marked before
        // the broadcast. The deficit is named only when it is positive, because a crisis may come
        // only from unpowered containment.
        if (!director.IsOnResponseCooldown("act:pwr:backup:cd", world.GameMinute, 120))
        {
            director.MarkResponseCooldown("act:pwr:backup:cd", world.GameMinute);
            var remaining = state.EmergencyPowerAvailableAfter - world.GameMinute;
            director.Enqueue(new CassieAnnouncement
            {
                Code = "ACT-PWR-02",
                Headline = "注意。",
                Message = $"备用电力协议冷却中（剩余 {remaining} 分钟），暂无法再次启动。" +
                          (deficit > 0 ? $" 当前电力缺口 {deficit} 单位。" : ""),
                Priority = CassiePriority.Warning,
                GameMinute = world.GameMinute,
                HoldSeconds = 6
            }, "act:pwr:backup:cd:announce", 120);
        }
    }

    private static void StabilizeUnpoweredContainment(GameWorld world, CassieDirector director)
    {
        var state = director.ResponseState;
        var stabilized = 0;
        foreach (var room in world.GetAllRooms())
        {
            // Only containment-tagged rooms with an assigned SCP, no power and no breach are held;
            // Keter rooms are skipped here.
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def == null || !def.Tags.HasFlag(RoomTags.Containment))
                continue;
            if (string.IsNullOrEmpty(room.AssignedScpId) || room.Powered)
                continue;
            if (room.ContainmentStatus == ContainmentStatus.Breach)
                continue;
            if (KeterUpsSystem.IsKeterRoom(world, room))
                continue;
            // Each call refreshes the hold with 30, but only rooms not already held count as new,
            // so an ongoing outage is not announced again on every check.
            var wasStabilized = state.IsRoomStabilized(room.InstanceId, world.GameMinute);
            state.StabilizeRoom(room.InstanceId, world.GameMinute, 30);
            if (!wasStabilized)
                stabilized++;
        }

        // Broadcasts only when at least one room is newly held and the act:pwr:stab cooldown of 30
        // has passed. For example, two new rooms give the plural message with 2.
        if (stabilized <= 0 ||
            director.IsOnResponseCooldown("act:pwr:stab", world.GameMinute, 30))
            return;

        director.MarkResponseCooldown("act:pwr:stab", world.GameMinute);
        director.Enqueue(new CassieAnnouncement
        {
            Code = "ACT-PWR-03",
            Headline = "警告。",
            Message = stabilized == 1
                ? "已对 1 处失电收容单元实施临时稳压，争取恢复供电时间。"
                : $"已对 {stabilized} 处失电收容单元实施临时稳压，争取恢复供电时间。",
            Priority = CassiePriority.Emergency,
            GameMinute = world.GameMinute,
            HoldSeconds = 6,
            AutonomousAction = $"稳压 {stabilized} 处收容单元"
        }, "act:pwr:stab:announce", 30);
    }

    private static void TryDeactivatePowerProtocols(GameWorld world, CassieDirector director)
    {
        var state = director.ResponseState;
        if (!state.LoadSheddingActive && !state.IsEmergencyPowerActive(world.GameMinute))
            return;

        // A value of 0 means timing has not started, and the first calm check records the start
        // minute. Deactivation then waits until 30 minutes have passed; for example, calm from
        // 1000 clears at 1030.
        if (state.PowerStableSince == 0)
            state.PowerStableSince = world.GameMinute;

        if (world.GameMinute - state.PowerStableSince < 30)
            return;

        // The flags are read before clearing, so the cooldown starts only if backup output was
        // actually running.
        var wasShedding = state.LoadSheddingActive;
        var wasBackup = state.IsEmergencyPowerActive(world.GameMinute);
        state.LoadSheddingActive = false;
        if (wasBackup)
            state.BeginEmergencyPowerCooldown(world.GameMinute);
        // Boost and end time are zeroed in every case, including when the backup window had
        // already expired.
        state.EmergencyPowerBoost = 0;
        state.EmergencyPowerUntil = 0;
        state.PowerStableSince = 0;
        if (!wasShedding && !wasBackup)
            return;

        AnnouncePowerRestore(world, director);
    }

    /// <summary>
    /// Manual shutdown skips the 30-minute calm wait and is allowed even during a crisis. Otherwise
    /// it clears state the same way as the timed shutdown.
    /// </summary>
    private static void ForceDeactivatePowerProtocols(GameWorld world, CassieDirector director)
    {
        var state = director.ResponseState;
        var wasShedding = state.LoadSheddingActive;
        var wasBackup = state.IsEmergencyPowerActive(world.GameMinute);
        state.LoadSheddingActive = false;
        if (wasBackup)
            state.BeginEmergencyPowerCooldown(world.GameMinute);
        state.EmergencyPowerBoost = 0;
        state.EmergencyPowerUntil = 0;
        state.PowerStableSince = 0;
        if (wasShedding || wasBackup)
            AnnouncePowerRestore(world, director);
    }

    /// <summary>
    /// Shared restore broadcast for both the timed and the manual shutdown.
    /// </summary>
    private static void AnnouncePowerRestore(GameWorld world, CassieDirector director)
    {
        director.Enqueue(new CassieAnnouncement
        {
            Code = "ACT-PWR-04",
            Headline = "通知。",
            Message = "经由站内广播：电力应急协议已解除，负荷分配恢复正常。",
            Priority = CassiePriority.Attention,
            GameMinute = world.GameMinute,
            HoldSeconds = 5,
            AutonomousAction = "解除电力应急协议"
        }, "act:pwr:restore", 30);
    }
}
