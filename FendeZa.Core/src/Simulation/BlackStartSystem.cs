/*
 * Runs the staged power recovery after a site-wide blackout, with all state kept on
 * world.PowerNetwork. Update tracks how long the site has been dark and starts RelayRestore
 * automatically after 30 minutes. While a phase is active, Update advances once at least 80% of
 * the finished rooms in scope are powered, unless a wrong-order penalty is still running.
 * ApplyPowerRestrictions clears a room's powered flag when the room falls outside the current
 * phase, so the powered scope widens from relays to administrative, then light containment, then
 * everything. Manual begin, advance and abort all require C.A.S.S.I.E to be online.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 黑启动规程（布局·全站失电恢复）：按 relay → Admin → LCZ → HCZ 顺序恢复供电。
/// </summary>
public static class BlackStartSystem
{
    private const float PhaseCompletionRatio = 0.8f;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        var pn = world.PowerNetwork;
        if (pn.BlackStart == BlackStartPhase.Idle || pn.BlackStart == BlackStartPhase.Complete)
        {
            // Complete lasts for a single Update before returning to Idle; the same call still
            // tracks the blackout.
            if (pn.BlackStart == BlackStartPhase.Complete)
                pn.BlackStart = BlackStartPhase.Idle;
            TrackBlackout(world);
            return;
        }

        // A running penalty pauses automatic advancement as well as manual advancement.
        if (world.GameMinute < pn.BlackStartPenaltyUntil)
            return;

        if (IsPhaseComplete(world, pn.BlackStart))
            TryAdvance(world, out _);
    }

    public static void ApplyPowerRestrictions(GameWorld world, PlacedStructure structure,
        RoomDefinition def, SiteFloor floor, ref bool powered)
    {
        var phase = world.PowerNetwork.BlackStart;
        if (phase == BlackStartPhase.Idle || phase == BlackStartPhase.Complete)
            return;

        // This restriction only ever switches power off and never grants it.
        if (!powered)
            return;

        if (!IsRoomAllowedInPhase(world, structure, def, floor, phase))
            powered = false;
    }

    /// <summary>玩家提请启动黑启动（主失电超时后由系统自动启动，此方法用于手动提前）。</summary>
    public static bool TryBegin(GameWorld world, out string? message)
    {
        message = null;
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out message))
            return false;
        if (!IsSiteBlackout(world))
        {
            message = "当前并非全站失电状态。";
            return false;
        }

        // Sets RelayRestore whatever phase is current, as long as the site is dark.
        world.PowerNetwork.BlackStart = BlackStartPhase.RelayRestore;
        world.AddEvent("黑启动", "全站黑启动规程已启动：请按 relay → 行政 → LCZ → HCZ 顺序恢复。", GameEventSeverity.Warning);
        message = "黑启动规程已启动。";
        return true;
    }

    public static bool TryAdvance(GameWorld world, out string? message)
    {
        message = null;
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out message))
            return false;
        var pn = world.PowerNetwork;
        if (pn.BlackStart == BlackStartPhase.Idle || pn.BlackStart == BlackStartPhase.Complete)
        {
            message = "黑启动规程未激活。";
            return false;
        }

        if (world.GameMinute < pn.BlackStartPenaltyUntil)
        {
            var left = pn.BlackStartPenaltyUntil - world.GameMinute;
            message = $"黑启动顺序违规冷却中（剩余 {left} 分钟）。";
            return false;
        }

        if (!IsPhaseComplete(world, pn.BlackStart))
        {
            message = "当前阶段恢复未达标（须 ≥80% 设施恢复供电）。";
            return false;
        }

        var next = BlackStartPhaseHelper.GetNext(pn.BlackStart);
        if (next == null)
        {
            message = "已是最终阶段。";
            return false;
        }

        pn.BlackStart = next.Value;
        if (next.Value == BlackStartPhase.Complete)
        {
            world.AddEvent("黑启动", "全站黑启动规程已完成，电力分配恢复正常。", GameEventSeverity.Info);
            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "PWR-BS-04",
                Headline = "通知。",
                Message = "黑启动规程已完成，全站电力分配恢复正常。",
                Priority = CassiePriority.Attention,
                GameMinute = world.GameMinute,
                HoldSeconds = 5f
            }, "pwr:bs:complete", 30);
        }
        message = $"已进入阶段：{BlackStartPhaseHelper.GetDisplayName(pn.BlackStart)}。";
        return true;
    }

    public static bool TryAbort(GameWorld world, out string? message)
    {
        message = null;
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out message))
            return false;
        var pn = world.PowerNetwork;
        if (pn.BlackStart == BlackStartPhase.Idle)
        {
            message = "黑启动规程未激活。";
            return false;
        }

        pn.BlackStart = BlackStartPhase.Idle;
        // Resetting the blackout stamp restarts the 30-minute clock. If the site is still dark,
        // TrackBlackout starts the procedure again 30 minutes later.
        pn.BlackoutSinceMinute = 0;
        // The audit rating drops by 3 and is floored at 0.
        world.SiteAuditRating = Math.Max(0, world.SiteAuditRating - 3);
        world.AddEvent("黑启动", "主管提前终止黑启动规程，审计记录已更新。", GameEventSeverity.Warning);
        message = "黑启动规程已终止。";
        return true;
    }

    public static void PenalizeWrongOrder(GameWorld world)
    {
        // The deadline is overwritten rather than extended, so a repeated violation sets it to 30
        // minutes from the current minute.
        world.PowerNetwork.BlackStartPenaltyUntil = world.GameMinute + 30;
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "PWR-BS-03",
            Headline = "警告。",
            Message = "黑启动顺序违规，恢复进程延长 30 分钟。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 6f
        }, "pwr:bs:violation", 30);
    }

    private static void TrackBlackout(GameWorld world)
    {
        var pn = world.PowerNetwork;
        var blackout = IsSiteBlackout(world);
        if (!blackout)
        {
            pn.BlackoutSinceMinute = 0;
            return;
        }

        // Zero serves as the marker for not dark, so the first dark call stamps the start minute.
        if (pn.BlackoutSinceMinute == 0)
            pn.BlackoutSinceMinute = world.GameMinute;

        if (pn.BlackStart != BlackStartPhase.Idle)
            return;

        var minutesDark = world.GameMinute - pn.BlackoutSinceMinute;
        // For example, a blackout stamped at minute 1,000 starts the procedure automatically at
        // minute 1,030.
        if (minutesDark >= 30) // 30 游戏分钟
        {
            pn.BlackStart = BlackStartPhase.RelayRestore;
            world.AddEvent("黑启动", "全站失电超时，C.A.S.S.I.E 已自动启动黑启动规程。", GameEventSeverity.Critical);
        }
    }

    public static bool IsSiteBlackout(GameWorld world)
    {
        // Any generated power rules out a blackout before rooms are inspected.
        if (world.PowerGenerated > 0)
            return false;
        foreach (var structure in world.GetAllRooms())
        {
            if (structure.IsUnderConstruction)
                continue;
            var def = world.RoomRegistry.GetRoom(structure.DefinitionId);
            if (def == null)
                continue;
            // Power sources are ignored; a blackout needs at least one finished, non-source room
            // with a positive effective draw. With no such rooms, the site is not considered dark.
            if ((def.Tags & RoomTags.PowerSource) != 0)
                continue;
            if (UpgradeSystem.GetEffectivePowerDraw(def, structure) > 0)
                return true;
        }
        return false;
    }

    private static bool IsPhaseComplete(GameWorld world, BlackStartPhase phase)
    {
        var (total, powered) = CountPhaseRooms(world, phase);
        // An empty scope counts as complete, so a phase with no rooms passes at once.
        if (total == 0)
            return true;
        // For example, 4 powered out of 5 gives 0.8 and passes, while 3 out of 4 gives 0.75 and
        // fails.
        return (float)powered / total >= PhaseCompletionRatio;
    }

    private static (int Total, int Powered) CountPhaseRooms(GameWorld world, BlackStartPhase phase)
    {
        var total = 0;
        var powered = 0;
        foreach (var (structure, floor) in world.GetAllRoomsWithFloor())
        {
            if (structure.IsUnderConstruction)
                continue;
            var def = world.RoomRegistry.GetRoom(structure.DefinitionId);
            if (def == null)
                continue;
            if (!IsRoomInPhaseScope(world, structure, def, floor, phase))
                continue;
            total++;
            if (structure.Powered)
                powered++;
        }
        return (total, powered);
    }

    private static bool IsRoomInPhaseScope(GameWorld world, PlacedStructure room, RoomDefinition def,
        SiteFloor floor, BlackStartPhase phase)
    {
        // Scopes are cumulative: each phase includes the earlier phases' rooms, and HczRestore
        // covers every room.
        return phase switch
        {
            BlackStartPhase.RelayRestore => (def.Tags & RoomTags.PowerRelay) != 0
                || (def.Tags & RoomTags.PowerSource) != 0
                || VerticalConnectorSystem.IsPowerBus(def),
            BlackStartPhase.AdminRestore => world.Site.GetZoneMap(floor).GetRoomZone(room) == SiteZone.Administrative
                || IsRelayOrSource(def),
            BlackStartPhase.LczRestore => world.Site.GetZoneMap(floor).GetRoomZone(room) is SiteZone.Administrative or SiteZone.LightContainment
                || IsRelayOrSource(def),
            BlackStartPhase.HczRestore => true,
            _ => false
        };
    }

    private static bool IsRelayOrSource(RoomDefinition def)
        => (def.Tags & RoomTags.PowerRelay) != 0
            || (def.Tags & RoomTags.PowerSource) != 0
            || VerticalConnectorSystem.IsPowerBus(def);

    public static bool IsRoomAllowedInPhase(GameWorld world, PlacedStructure room,
        RoomDefinition def, SiteFloor floor, BlackStartPhase phase)
    {
        // Relay, source and power-bus rooms are allowed in any phase at or above RelayRestore in
        // the enum's order.
        if (IsRelayOrSource(def))
            return phase >= BlackStartPhase.RelayRestore;

        var zone = world.Site.GetZoneMap(floor).GetRoomZone(room);
        return phase switch
        {
            BlackStartPhase.RelayRestore => IsRelayOrSource(def),
            BlackStartPhase.AdminRestore => zone == SiteZone.Administrative || IsRelayOrSource(def),
            BlackStartPhase.LczRestore => zone is SiteZone.Administrative or SiteZone.LightContainment || IsRelayOrSource(def),
            BlackStartPhase.HczRestore => true,
            _ => true
        };
    }
}
