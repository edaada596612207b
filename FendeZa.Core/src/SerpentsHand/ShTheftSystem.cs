/*
 * Runs the Serpent's Hand theft as a timed state machine on each simulation tick. When no attempt
 * is active, a daily roll may start one. It targets the highest-scoring Safe object and moves
 * through PerimeterBreach (120 min), UnitAccess (180 min) and Exfiltration (120 min). During
 * exfiltration a per-tick roll can complete the theft early, and when the window runs out the
 * theft completes for sure. Success triggers a breach and penalties, and thwarting lowers
 * activity. Both outcomes clear ActiveTheft and start the 21-day cooldown.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.SerpentsHand;

public static class ShTheftSystem
{
    /// <summary>
    /// Per tick the order is: expire the phase, open the access window, send the MTF mail once,
    /// then roll for the theft. A theft resolved during AdvancePhase returns early, so none of the
    /// later steps run for it.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        var theft = world.SerpentsHand.ActiveTheft;
        if (theft == null)
        {
            TryBeginAmbient(world);
            return;
        }

        // Drops a resolved theft that is still attached. The normal resolve paths already set this
        // to null themselves.
        if (theft.Resolved)
        {
            world.SerpentsHand.ActiveTheft = null;
            return;
        }

        if (world.GameMinute >= theft.PhaseEndsAtMinute)
        {
            AdvancePhase(world, theft);
            if (theft.Resolved)
                return;
        }

        if (theft.Phase == ShTheftPhase.UnitAccess)
            TryOpenAccessWindow(world, theft);

        if (theft.Phase == ShTheftPhase.Exfiltration && !theft.MtfSuggested)
            SuggestMtfResponse(world, theft);

        if (theft.Phase == ShTheftPhase.Exfiltration)
            TryTheftRoll(world, theft, deltaMinutes);
    }

    /// <summary>
    /// Skips straight to a fresh 120-minute exfiltration window. MtfSuggested is reset so the O5
    /// mail goes out on the next Update.
    /// </summary>
    public static void OnAccessWindowFailed(GameWorld world, Guid roomId)
    {
        var theft = world.SerpentsHand.ActiveTheft;
        if (theft == null || theft.Resolved || theft.TargetRoomId != roomId)
            return;
        if (theft.Phase == ShTheftPhase.UnitAccess)
        {
            theft.Phase = ShTheftPhase.Exfiltration;
            theft.PhaseStartedMinute = world.GameMinute;
            theft.PhaseEndsAtMinute = world.GameMinute + 120;
            theft.MtfSuggested = false;
            ShHelper.Broadcast(world, "SH-THEFT-03", CassiePriority.Critical,
                "Containment access compromised. Exfiltration window active.", 30);
        }
    }

    private static void TryBeginAmbient(GameWorld world)
    {
        // Only rolls on a tick where GameMinute is an exact multiple of 1440. It also needs day 25
        // or later, no unresolved CI theft, at least two eligible SCPs, and 30240 minutes (21
        // days) since the last attempt ended.
        if (world.GameMinute % 1440L != 0)
            return;
        if (world.GameDay < 25)
            return;
        if (ShHelper.IsCiTheftBlocking(world))
            return;
        if (ShHelper.CountSafeObjectScps(world) < 2)
            return;
        if (world.SerpentsHand.LastTheftEndMinute >= 0 &&
            world.GameMinute - world.SerpentsHand.LastTheftEndMinute < 21 * 1440L)
            return;

        float chance = ShHelper.ComputeDailyTriggerWeight(world);
        // For example, a weight of 0.30 starts an attempt when NextDouble returns a value below
        // 0.30.
        if (chance <= 0f || Random.Shared.NextDouble() >= chance)
            return;

        TryBegin(world);
    }

    /// <summary>
    /// Public entry point that skips the day, cooldown and probability gates. It still requires no
    /// active theft, no blocking CI theft and at least one candidate.
    /// </summary>
    public static void TryBegin(GameWorld world)
    {
        var theft = world.SerpentsHand.ActiveTheft;
        if (theft != null)
            return;

        if (ShHelper.IsCiTheftBlocking(world))
            return;

        var ranked = ShHelper.GetSafeTheftCandidates(world).OrderByDescending(c => c.Score).ToList();
        if (ranked.Count == 0)
            return;

        var (room, scp, _) = ranked[0];
        long now = world.GameMinute;
        world.SerpentsHand.ActiveTheft = new ShTheftState
        {
            TargetScpId = scp.Id,
            TargetRoomId = room.InstanceId,
            Phase = ShTheftPhase.PerimeterBreach,
            PhaseStartedMinute = now,
            PhaseEndsAtMinute = now + 120
        };

        // Activity is clamped at 100. A start adds 20, a success adds 25 and a thwart subtracts 15
        // with a floor of 0.
        world.SerpentsHand.ActivityLevel = Math.Min(100f, world.SerpentsHand.ActivityLevel + 20f);
        world.AddEvent("蛇之手渗透", $"图书馆联络处情报显示蛇之手正试图劫走 {scp.Name}（Safe）。",
            GameEventSeverity.Critical, GameEventCategory.Unknown);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.sh.theft.{world.GameMinute}",
            Sender = "图书馆联络处",
            Subject = "蛇之手渗透预警 — 异常解放行动",
            Body = NarrativeCatalog.FormatShTheftWarningMail(scp.Name, scp.Id),
            GameMinute = world.GameMinute,
            IsShTheftWarning = true,
            ShTheftTargetScpId = scp.Id
        });
        ShHelper.Broadcast(world, "SH-THEFT-01", CassiePriority.Critical,
            $"Serpent's Hand exfiltration attempt detected. Target: {scp.Id}. Secure perimeter and containment.", 30);
    }

    /// <summary>
    /// The 30% retreat roll happens only at the end of the perimeter phase, and only when the alert
    /// was raised. Otherwise the theft moves to the next phase with a new deadline. When
    /// exfiltration expires, the theft is carried out with no further roll.
    /// </summary>
    private static void AdvancePhase(GameWorld world, ShTheftState theft)
    {
        if (theft.Phase == ShTheftPhase.PerimeterBreach && theft.PerimeterAlertRaised)
        {
            if (Random.Shared.NextDouble() < 0.3f)
            {
                ResolveThwarted(world, theft, "外围警戒迫使蛇之手行动中止。");
                return;
            }
        }

        theft.PhaseStartedMinute = world.GameMinute;
        switch (theft.Phase)
        {
            case ShTheftPhase.PerimeterBreach:
                theft.Phase = ShTheftPhase.UnitAccess;
                theft.PhaseEndsAtMinute = world.GameMinute + 180;
                ShHelper.Broadcast(world, "SH-THEFT-02", CassiePriority.Critical,
                    "Hostile operatives approaching containment unit. Lock sector and confirm dual authorization.", 30);
                break;
            case ShTheftPhase.UnitAccess:
                theft.Phase = ShTheftPhase.Exfiltration;
                theft.PhaseEndsAtMinute = world.GameMinute + 120;
                ShHelper.Broadcast(world, "SH-THEFT-03", CassiePriority.Critical,
                    "Exfiltration window active. Deploy MTF intercept or seal access corridors.", 30);
                break;
            case ShTheftPhase.Exfiltration:
                ExecuteTheft(world, theft);
                break;
        }
    }

    /// <summary>
    /// Opens the dual-auth intrusion window once per attempt, and only on a tick where exactly one
    /// guard is near the room. With zero guards, or two or more, no window opens on that tick.
    /// </summary>
    private static void TryOpenAccessWindow(GameWorld world, ShTheftState theft)
    {
        if (theft.AccessWindowOpened)
            return;
        var room = world.FindStructure(theft.TargetRoomId);
        if (room == null)
            return;
        int sec = ShHelper.CountSecurityNear(world, room);
        if (sec != 1)
            return;
        theft.AccessWindowOpened = true;
        DualAuthAccessSystem.BeginSerpentHandIntrusionWindow(world, room, theft.TargetScpId);
    }

    private static void SuggestMtfResponse(GameWorld world, ShTheftState theft)
    {
        theft.MtfSuggested = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.sh.mtf.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "O5 安保指令 — 蛇之手拦截",
            Body = NarrativeCatalog.FormatShMtfInterceptMail(world.ScpRegistry.Get(theft.TargetScpId)?.Name ?? theft.TargetScpId),
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// The base chance is 0.004 per minute of the tick, so a 10-minute tick gives 0.04. Lockdown,
    /// two or more nearby guards, dual-auth-safe and MTF present multiply it by 0.35, 0.5, 0.6 and
    /// 0.4. With all four at delta 10, the chance is 0.04*0.35*0.5*0.6*0.4 = 0.00168. With no
    /// reductions, a tick of 250 minutes or more reaches 1 and always succeeds.
    /// </summary>
    private static void TryTheftRoll(GameWorld world, ShTheftState theft, int deltaMinutes)
    {
        float chancePerMinute = 0.004f * deltaMinutes;
        var room = world.FindStructure(theft.TargetRoomId);
        if (room == null)
        {
            ResolveThwarted(world, theft, "目标单元已不可用，蛇之手放弃行动。");
            return;
        }

        if (world.Cassie.IsLockdownActive)
            chancePerMinute *= 0.35f;
        if (ShHelper.CountSecurityNear(world, room) >= 2)
            chancePerMinute *= 0.5f;
        if (room.ActiveMeasureIds.Contains("dual-auth-safe"))
            chancePerMinute *= 0.6f;
        if (ShHelper.HasMtfAtRoom(world, theft.TargetRoomId))
            chancePerMinute *= 0.4f;

        if (Random.Shared.NextDouble() >= chancePerMinute)
            return;

        ExecuteTheft(world, theft);
    }

    /// <summary>
    /// If the room has been removed, or the room now holds a different SCP, the attempt counts as
    /// thwarted rather than a theft.
    /// </summary>
    private static void ExecuteTheft(GameWorld world, ShTheftState theft)
    {
        var room = world.FindStructure(theft.TargetRoomId);
        if (room == null || room.AssignedScpId != theft.TargetScpId)
        {
            ResolveThwarted(world, theft, "蛇之手未能定位目标，行动失败。");
            return;
        }

        theft.Resolved = true;
        // State is cleared before TriggerBreach runs, so code reached from the breach sees no
        // active theft.
        world.SerpentsHand.ActiveTheft = null;
        world.SerpentsHand.LastTheftEndMinute = world.GameMinute;
        world.SerpentsHand.SuccessfulThefts++;
        world.SerpentsHand.ActivityLevel = Math.Min(100f, world.SerpentsHand.ActivityLevel + 25f);

        ScpBreachRouter.TriggerBreach(world, room, theft.TargetScpId,
            $"蛇之手突袭成功，{world.ScpRegistry.Get(theft.TargetScpId)?.Name ?? theft.TargetScpId} 遭劫走。");
        HandleTheftConsequences(world, theft.TargetScpId);
        ShHelper.Broadcast(world, "SH-THEFT-FAIL", CassiePriority.Critical,
            "Serpent's Hand exfiltration successful. Containment asset lost.", 30);
    }

    /// <summary>
    /// When the active unfinished ContainScp mission targets this SCP, the mission fails with -30.
    /// It then returns early, so the audit penalty, threat bonus and ethics case apply only when no
    /// such mission exists.
    /// </summary>
    private static void HandleTheftConsequences(GameWorld world, string scpId)
    {
        var mission = world.ActiveMission;
        if (mission is { IsComplete: false, IsFailed: false } && mission.Type == MissionType.ContainScp &&
            mission.TargetScpId == scpId)
        {
            MissionSystem.FailMissionImmediate(world, mission, "O5 合同 SCP 失窃", -30);
            return;
        }

        AuditSystem.AdjustRating(world, -18, "SCP 遭蛇之手窃取");
        world.SiteThreatBonus += 2;

        EthicsSystem.OpenSerpentHandTheftAccountability(world, scpId);
    }

    /// <summary>
    /// Public so that the intercept path can end an attempt. It updates the same cooldown timestamp
    /// as a successful theft, so either outcome blocks a new ambient attempt for 21 days.
    /// </summary>
    public static void ResolveThwarted(GameWorld world, ShTheftState theft, string reason)
    {
        theft.Resolved = true;
        world.SerpentsHand.ActiveTheft = null;
        world.SerpentsHand.LastTheftEndMinute = world.GameMinute;
        world.SerpentsHand.ThwartedAttempts++;
        world.SerpentsHand.ActivityLevel = Math.Max(0f, world.SerpentsHand.ActivityLevel - 15f);
        world.AddEvent("蛇之手拦截", reason, GameEventSeverity.Info, GameEventCategory.Unknown);
        ShHelper.Broadcast(world, "SH-THEFT-OK", CassiePriority.Warning,
            "Serpent's Hand exfiltration attempt neutralized.", 30);
    }
}
