/*
 * Carries out player responses to an active Serpent's Hand theft, and each response only works in
 * one phase. A perimeter alert during PerimeterBreach sets a flag that AdvancePhase later rolls
 * against. A sector lockdown during UnitAccess hands off to the CASSIE manual lockdown. An
 * intercept during Exfiltration ends the attempt at once, provided an MTF unit is at the room, can
 * be deployed there, or at least three guards are nearby. Each method returns false and a reason
 * message when a precondition fails.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Mtf;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Core.World;

namespace FendeZa.Core.SerpentsHand;

public static class ShInterceptSystem
{
    /// <summary>
    /// Works only once per attempt. The flag is checked only when the perimeter phase ends, where
    /// it gives a 30% chance to end the attempt.
    /// </summary>
    public static bool TryPerimeterAlert(GameWorld world, out string message)
    {
        message = null;
        var theft = world.SerpentsHand.ActiveTheft;
        if (theft is null or { Resolved: true })
        {
            message = "当前无蛇之手渗透行动。";
            return false;
        }

        if (theft.Phase != ShTheftPhase.PerimeterBreach)
        {
            message = "外围警戒仅在外围渗透阶段可用。";
            return false;
        }

        if (theft.PerimeterAlertRaised)
        {
            message = "外围警戒已提升。";
            return false;
        }

        // Uses the site-wide guard count, not the count near the target room.
        if (ShHelper.CountSecurity(world) < 2)
        {
            message = "至少需要 2 名安保执行外围警戒。";
            return false;
        }

        theft.PerimeterAlertRaised = true;
        message = "外围警戒已提升，蛇之手撤退概率增加。";
        ShHelper.Broadcast(world, "SH-PERIM-01", CassiePriority.Warning,
            "Perimeter alert raised. Hostile exfiltration retreat probability increased.", 30);
        return true;
    }

    public static bool TryLockSector(GameWorld world, out string message)
    {
        message = null;
        var theft = world.SerpentsHand.ActiveTheft;
        if (theft is null or { Resolved: true })
        {
            message = "当前无蛇之手渗透行动。";
            return false;
        }

        if (theft.Phase != ShTheftPhase.UnitAccess)
        {
            message = "区域封锁仅在单元接近阶段可用。";
            return false;
        }

        // When the lockdown is refused, the message written by TryManualLockdown is returned
        // unchanged. No broadcast is sent.
        if (!CassieResponseSystem.TryManualLockdown(world, out message))
            return false;

        ShHelper.Broadcast(world, "SH-LOCK-01", CassiePriority.Critical,
            "Sector lockdown engaged against Serpent's Hand intrusion.", 30);
        return true;
    }

    public static bool TryIntercept(GameWorld world, out string message)
    {
        message = null;
        var theft = world.SerpentsHand.ActiveTheft;
        if (theft is null or { Resolved: true })
        {
            message = "当前无蛇之手渗透行动。";
            return false;
        }

        if (theft.Phase != ShTheftPhase.Exfiltration)
        {
            message = "拦截指令仅在撤离窗口阶段可用。";
            return false;
        }

        var room = world.FindStructure(theft.TargetRoomId);
        if (room == null)
        {
            message = "目标单元不可用。";
            return false;
        }

        // Existing MTF at the room counts first. Next a new anti-theft deployment is tried, and
        // only if that fails does the three-nearby-guards rule decide.
        bool mtfPresent = ShHelper.HasMtfAtRoom(world, theft.TargetRoomId);
        if (!mtfPresent)
        {
            if (TryDeployAntiTheftMtf(world, room, out string deployMsg))
                mtfPresent = true;
            else
            {
                int sec = ShHelper.CountSecurityNear(world, room);
                if (sec < 3)
                {
                    message = "需要 MTF 到场或目标单元附近至少 3 名安保。";
                    return false;
                }
            }
        }

        // Marks the attempt as thwarted, which starts the 21-day cooldown. The audit rating then
        // gets +2.
        ShTheftSystem.ResolveThwarted(world, theft, "安保与 MTF 成功拦截蛇之手撤离行动。");
        AuditSystem.AdjustRating(world, 2, "蛇之手拦截成功");
        message = "蛇之手撤离行动已被拦截。";
        ShHelper.Broadcast(world, "SH-INTERCEPT-01", CassiePriority.Critical,
            "Serpent's Hand exfiltration intercepted. Target remains secured.", 30);
        return true;
    }

    /// <summary>
    /// Checks run in order: CASSIE online, default squad exists, squad not already deployed, fewer
    /// than 2 active deployments, squad ready. The first check that fails supplies the message.
    /// </summary>
    public static bool TryDeployAntiTheftMtf(GameWorld world, PlacedStructure room, out string message)
    {
        message = null;
        if (!world.Cassie.Enabled)
        {
            message = "C.A.S.S.I.E 系统离线。";
            return false;
        }

        var squad = MtfSquadSystem.GetDefaultRecallSquad(world);
        if (squad == null)
        {
            message = "无可用特遣编队。";
            return false;
        }

        if (world.ActiveMtfDeployments.Any(d => d.SquadId == squad.Id))
        {
            message = "编队已在行动中。";
            return false;
        }

        if (world.ActiveMtfDeployments.Count >= 2)
        {
            message = "已达并行 MTF 行动上限。";
            return false;
        }

        if (!MtfSquadSystem.IsSquadDeployReady(world, squad, recall: false))
        {
            message = $"编队 {squad.Designation} 未就绪。";
            return false;
        }

        squad.Status = MtfSquadStatus.OnSiteDeploy;
        MtfCommanderSystem.EnsureCommander(world, squad);
        MtfEquipmentSystem.TryConsumeAmmunition(world, squad.EquippedLoadout ?? MtfEquipmentLoadout.Breach, out _);
        _ = MtfCommanderSystem.GetStagingMultiplier(world, squad);

        // The deployment starts in Engagement with no entry delay. This makes HasMtfAtRoom true
        // straight away, both for the intercept and for the 0.4 multiplier in the theft roll.
        world.ActiveMtfDeployments.Add(new ActiveMtfDeployment
        {
            SquadId = squad.Id,
            ScpDefinitionId = world.SerpentsHand.ActiveTheft?.TargetScpId ?? "",
            TargetRoomId = room.InstanceId,
            IsRecallMission = false,
            MissionKind = MtfMissionKind.AntiTheft,
            Phase = MtfDeploymentPhase.Engagement,
            EntryDelayRemainingSeconds = 0f,
            DeploymentStartedMinute = world.GameMinute
        });

        DeployGuardsToRoom(world, squad, room);
        // Uses a fixed key and a 360-minute cooldown instead of the 30-minute default in
        // ShHelper.Broadcast.
        CassieAlertHelper.Broadcast(world, "SH-MTF-01", CassiePriority.Critical,
            "MTF anti-theft deployment inbound to containment target.", "sh:mtf:01", 360);
        return true;
    }

    /// <summary>
    /// Places operatives in two columns around the room centre. With index i, x is offset by -40
    /// for even i and +40 for odd i, and y by (i/2)*30. For example, i=0 goes to (-40,0), 1 to
    /// (+40,0), 2 to (-40,30) and 3 to (+40,30).
    /// </summary>
    private static void DeployGuardsToRoom(GameWorld world, MtfSquad squad, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, room);
        int i = 0;
        foreach (var opId in squad.OperativeIds)
        {
            var op = world.Personnel.FirstOrDefault(p => p.Id == opId);
            // A missing operative does not advance i, so the ones found still fill the slots
            // without gaps.
            if (op == null) continue;
            op.Floor = floor;
            op.PosX = center.X + ((i % 2 == 0) ? -40f : 40f);
            op.PosY = center.Y + (i / 2) * 30f;
            i++;
        }
    }
}
