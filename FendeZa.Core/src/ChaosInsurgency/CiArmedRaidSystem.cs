/*
 * Runs a Chaos Insurgency armed raid as a state machine stored in world.CiInsurgency.ActiveRaid.
 * With no raid active, Update makes a per-tick roll to start one. Once running, TickRaid drains
 * RaidHp and moves the phase forward from PerimeterEngagement through CoordinatedBreach to
 * GateContention. Player actions (sealing Gate A, repelling) change rates or remove RaidHp
 * directly. The raid is won when RaidHp reaches zero and lost when CiPerimeterHp reaches zero
 * during GateContention. A loss chains into the supply poison, theft and bomb systems. ClearRaid
 * records the end minute that drives the 10-day cooldown.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.ChaosInsurgency;

/// <summary>CI 武装突袭四阶段状态机。</summary>
public static class CiArmedRaidSystem
{
    /// <summary>
    /// Has nothing to clear, since all raid state lives on world.CiInsurgency.
    /// </summary>
    public static void Reset()
    {
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        var raid = world.CiInsurgency.ActiveRaid;
        if (raid is null)
        {
            TryTriggerRaid(world, deltaMinutes);
            return;
        }

        TickRaid(world, raid, deltaMinutes);
    }

    /// <summary>
    /// Removes 25 RaidHp, so four calls take a fresh raid from 100 to 0. It never ends the raid
    /// itself; a zero is resolved on the next TickRaid. From CoordinatedBreach with RaidHp left, it
    /// jumps straight to GateContention.
    /// </summary>
    public static bool NotifyMtfResponse(GameWorld world)
    {
        var raid = world.CiInsurgency.ActiveRaid;
        if (raid is null)
            return false;
        raid.RaidHp -= 25f;
        if (raid.Phase == CiRaidPhase.CoordinatedBreach && raid.RaidHp > 0f)
            AdvancePhase(world, raid, CiRaidPhase.GateContention);
        return true;
    }

    public static bool TrySealGateA(GameWorld world, out string? message)
    {
        message = null;
        var raid = world.CiInsurgency.ActiveRaid;
        if (raid is null)
        {
            message = "当前无 CI 武装突袭。";
            return false;
        }

        // Needs at least 3 security staff and an existing, powered Gate A. The sealed flag lowers
        // pressure in both the perimeter phase and the gate phase. It stays set until BeginRaid
        // creates a new state.
        if (CiHelper.CountSecurity(world) < 3)
        {
            message = "至少需要 3 名安保密封 GATE A。";
            return false;
        }

        var gateA = CiHelper.FindGateA(world);
        if (gateA is null || !gateA.Powered)
        {
            message = "GATE A 未通电。";
            return false;
        }

        raid.GateASealed = true;
        message = "GATE A 已进入战时密封状态。";
        CiHelper.Broadcast(world, "CI-RAID-GATE", CassiePriority.Critical,
            "GATE A sealed against hostile assault.");
        return true;
    }

    public static bool TryRepelAssault(GameWorld world, out string? message)
    {
        message = null;
        var raid = world.CiInsurgency.ActiveRaid;
        if (raid is null)
        {
            message = "当前无 CI 武装突袭。";
            return false;
        }

        // Allowed if any MTF squad exists or at least 2 security staff are present. Each
        // successful call removes 25 RaidHp through NotifyMtfResponse.
        if (world.MtfSquads.Count == 0 && CiHelper.CountSecurity(world) < 2)
        {
            message = "需要特遣编队或足够安保编制。";
            return false;
        }

        NotifyMtfResponse(world);
        message = "反击编队已投入交火，袭击强度下降。";
        return true;
    }

    private static void TryTriggerRaid(GameWorld world, int deltaMinutes)
    {
        // Gates before rolling: day 15 or later, pressure at or above the difficulty-adjusted
        // threshold from 55, no active bomb, and at least 10 whole days since the last raid ended.
        // A negative LastRaidEndMinute means no raid has ended yet. The day count uses integer
        // division: ending at minute 0 blocks until minute 14400.
        if (world.GameDay < 15)
            return;
        if (world.CiInfiltrationPressure <
            DifficultyModifierSystem.GetEffectiveCiThreshold(world, 55f))
            return;
        if (world.CiInsurgency.ActiveBomb is not null)
            return;
        if (world.CiInsurgency.LastRaidEndMinute >= 0 &&
            (world.GameMinute - world.CiInsurgency.LastRaidEndMinute) / (60L * 24L) < 10)
            return;

        // Base chance is 0.002 per minute. For a 10-minute tick that is 0.02. With sleepers, fewer
        // than 4 security and a loose SCP it becomes 0.02×1.4×1.5×1.3 = 0.0546, and about 0.0764
        // with 079 resonance. Values of 1 or more always trigger.
        var chance = 0.002 * deltaMinutes;
        if (CiHelper.CountSleepers(world) > 0)
            chance *= 1.4;
        if (CiHelper.CountSecurity(world) < 4)
            chance *= 1.5;
        if (world.ScpEntities.Any(e => e.IsLoose))
            chance *= 1.3;
        chance *= world.CiInsurgency.RaidWeightMultiplier;
        chance *= Ci079ResonanceSystem.GetEventWeightMultiplier(world);

        if (Random.Shared.NextDouble() >= chance)
            return;

        BeginRaid(world);
    }

    /// <summary>
    /// Public entry that replaces any current raid with a fresh one at 100/100. It resets the raid
    /// weight multiplier to 1 and turns on lockdown, which later scales the perimeter and gate
    /// pressure by 0.7. It also raises the site threat bonus by 1.
    /// </summary>
    public static void BeginRaid(GameWorld world)
    {
        world.CiInsurgency.ActiveRaid = new CiArmedRaidState
        {
            Phase = CiRaidPhase.PerimeterEngagement,
            RaidHp = 100f,
            StartedMinute = world.GameMinute,
            PhaseStartedMinute = world.GameMinute,
            CiPerimeterHp = 100f
        };
        world.CiInsurgency.RaidWeightMultiplier = 1f;
        world.Cassie.IsLockdownActive = true;
        world.SiteThreatBonus += 1;

        world.AddEvent("CI 武装突袭",
            "混沌分裂者发动协同武装突袭！外围交火已开始，请封锁 GATE 并调度 MTF。",
            GameEventSeverity.Critical,
            GameEventCategory.Unknown);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.ci.raid.{world.GameMinute}",
            Sender = "内部安保部",
            Subject = "红色警报 — 武装突袭",
            Body = NarrativeCatalog.FormatCiRaidMail(),
            GameMinute = world.GameMinute
        });
        CiHelper.Broadcast(world, "CI-RAID-01", CassiePriority.Critical,
            "Hostile assault in progress. All security respond. Seal surface access points.");
    }

    private static void TickRaid(GameWorld world, CiArmedRaidState raid, int deltaMinutes)
    {
        // Measured from raid start rather than phase start, so both 8-hour transitions use total
        // raid time.
        var elapsedHours = (world.GameMinute - raid.StartedMinute) / 60f;

        switch (raid.Phase)
        {
            case CiRaidPhase.PerimeterEngagement:
                TickPerimeter(world, raid, deltaMinutes);
                // TickPerimeter may already have moved the phase to CoordinatedBreach.
                // AdvancePhase still accepts GateContention because it is later. Only this path
                // attempts an EMP.
                if (elapsedHours >= 8f && raid.RaidHp > 0f)
                {
                    AdvancePhase(world, raid, CiRaidPhase.GateContention);
                    TryEmp(world, raid);
                }
                break;
            case CiRaidPhase.CoordinatedBreach:
                TickCoordinatedBreach(world, raid, deltaMinutes);
                // A raid that reaches zero here is won. Otherwise, 8 hours after the raid began it
                // moves on to the gate.
                if (raid.RaidHp <= 0f)
                    EndRaidVictory(world, raid);
                else if (elapsedHours >= 8f)
                    AdvancePhase(world, raid, CiRaidPhase.GateContention);
                break;
            case CiRaidPhase.GateContention:
                TickGateContention(world, raid, deltaMinutes);
                break;
        }

        // Catches RaidHp that reached zero during the perimeter phase. The identity check stops a
        // second victory when this tick already ended the raid. In GateContention, victory is left
        // to TickGateContention so its perimeter failure check comes first.
        if (raid.RaidHp <= 0f && raid.Phase != CiRaidPhase.GateContention &&
            world.CiInsurgency.ActiveRaid == raid)
            EndRaidVictory(world, raid);
    }

    private static void TickPerimeter(GameWorld world, CiArmedRaidState raid, int deltaMinutes)
    {
        // Drain is 6/h, or 3/h with 2+ guards near the gate, then ×0.7 under lockdown and ×0.65
        // when sealed. With no guards and lockdown on, the rate is 4.2/h, leaving 66.4 RaidHp
        // after 8 hours. So without MTF damage the 8-hour move to GateContention usually arrives
        // before the 50 threshold.
        var pressureRate = CiHelper.CountGuardsNearGate(world) >= 2 ? 3f : 6f;
        if (world.Cassie.IsLockdownActive)
            pressureRate *= 0.7f;
        if (raid.GateASealed)
            pressureRate *= 0.65f;

        raid.RaidHp -= pressureRate * deltaMinutes / 60f;
        // The flag makes the 50-HP transition fire only once per raid.
        if (raid.RaidHp <= 50f && !raid.LowHpAlertSent)
        {
            raid.LowHpAlertSent = true;
            AdvancePhase(world, raid, CiRaidPhase.CoordinatedBreach);
        }
    }

    private static void TickCoordinatedBreach(GameWorld world, CiArmedRaidState raid, int deltaMinutes)
    {
        // Breach pressure chance is 0.01 per minute, so 10% on a 10-minute tick.
        if (Random.Shared.NextDouble() < 0.01 * deltaMinutes)
            TryCoordinatedBreachPressure(world);

        // Each security member drains 0.5 RaidHp per hour, so 6 guards give 3/h.
        var defense = CiHelper.CountSecurity(world);
        raid.RaidHp -= defense * 0.5f * deltaMinutes / 60f;
    }

    private static void TickGateContention(GameWorld world, CiArmedRaidState raid, int deltaMinutes)
    {
        // Perimeter loss is 5/h, or 2/h sealed, ×0.7 under lockdown. At 3.5/h, 100 HP lasts about
        // 28.6 hours; sealed, at 1.4/h, about 71.4. RaidHp is not drained by time in this phase,
        // and failure is checked before victory.
        var ciPressure = raid.GateASealed ? 2f : 5f;
        if (world.Cassie.IsLockdownActive)
            ciPressure *= 0.7f;

        raid.CiPerimeterHp -= ciPressure * deltaMinutes / 60f;
        if (raid.CiPerimeterHp <= 0f)
        {
            EndRaidFailure(world, raid);
            return;
        }

        if (raid.RaidHp <= 0f)
            EndRaidVictory(world, raid);
    }

    private static void TryCoordinatedBreachPressure(GameWorld world)
    {
        // Only the first loose entity is considered. If it is already at stage 5, the code falls
        // through to breaching a room even when other loose entities are lower.
        var looseEntity = world.ScpEntities.FirstOrDefault(e => e.IsLoose);
        if (looseEntity is not null && looseEntity.EscalationStage < 5)
        {
            looseEntity.EscalationStage++;
            world.AddEvent("CI 协同突破",
                "袭击者利用混乱升级既有失控异常威胁等级。",
                GameEventSeverity.Critical,
                GameEventCategory.Unknown);
            return;
        }

        // Picks a random secure containment room. Definitions of kind Structure or Entity are
        // skipped and cause no breach.
        var secureRoom = world.GetAllRooms()
            .Where(r => !string.IsNullOrEmpty(r.AssignedScpId) &&
                        r.ContainmentStatus == Build.ContainmentStatus.Secure)
            .OrderBy(_ => Random.Shared.Next())
            .FirstOrDefault();

        if (secureRoom is null)
            return;

        var definition = world.ScpRegistry.Get(secureRoom.AssignedScpId!);
        if (definition is null ||
            definition.EntityKind is ScpEntityKind.Structure or ScpEntityKind.Entity)
            return;

        ScpBreachRouter.TriggerBreach(world, secureRoom, definition.Id,
            "CI 协同突破导致收容失效。");
    }

    private static void AdvancePhase(GameWorld world, CiArmedRaidState raid, CiRaidPhase phase)
    {
        // Phases only move forward by enum order. A same or earlier target is ignored, so repeated
        // calls do not re-broadcast.
        if ((int)raid.Phase >= (int)phase)
            return;
        raid.Phase = phase;
        raid.PhaseStartedMinute = world.GameMinute;
        world.AddEvent("CI 武装突袭", phase switch
        {
            CiRaidPhase.CoordinatedBreach => "袭击者转入协同突破阶段，收容区风险上升。",
            CiRaidPhase.GateContention => "袭击者逼近 GATE A，外围防线告急！",
            _ => "袭击阶段升级。"
        }, GameEventSeverity.Critical, GameEventCategory.Unknown);
        CiHelper.Broadcast(world, "CI-RAID-02", CassiePriority.Critical,
            "Hostile assault phase escalated.");
    }

    private static void TryEmp(GameWorld world, CiArmedRaidState raid)
    {
        // At most one EMP per raid, with a base chance of 40%.
        if (raid.EmpTriggered)
            return;
        if (Random.Shared.NextDouble() >= 0.4 + Ci079ResonanceSystem.GetEmpBonus(world))
            return;
        raid.EmpTriggered = true;
        EmpAftermathSystem.TriggerFromCiAttack(world);
    }

    private static void EndRaidVictory(GameWorld world, CiArmedRaidState raid)
    {
        // Victory lowers infiltration pressure by 15, floored at 0, and adds 3 to the audit
        // rating.
        world.CiInfiltrationPressure = Math.Max(0f, world.CiInfiltrationPressure - 15f);
        AuditSystem.AdjustRating(world, 3, "击退 CI 武装突袭");
        world.AddEvent("CI 武装突袭", "混沌分裂者武装突袭已被击退。",
            GameEventSeverity.Warning,
            GameEventCategory.Unknown);
        CiHelper.Broadcast(world, "CI-RAID-03", CassiePriority.Attention,
            "Hostile assault repelled. Resume normal security posture.");
        ClearRaid(world);
    }

    private static void EndRaidFailure(GameWorld world, CiArmedRaidState raid)
    {
        AuditSystem.AdjustRating(world, -25, "CI 突破 GATE 防线");
        world.SiteThreatBonus += 2;
        world.AddEvent("CI 武装突袭", "混沌分裂者突破外围防线，站点进入失窃高危窗口！",
            GameEventSeverity.Critical,
            GameEventCategory.Unknown);
        CiHelper.Broadcast(world, "CI-RAID-FAIL", CassiePriority.Critical,
            "Hostile assault breached perimeter. Containment theft imminent.");
        // The raid is cleared and its end minute recorded before the follow-up systems run, so
        // they see ActiveRaid as null.
        ClearRaid(world);
        CiSupplyPoisonSystem.TryTriggerFromRaidFailure(world);
        CiTheftObjectiveSystem.TryBeginFromRaid(world);
        CiBombThreatSystem.TryTriggerFromRaid(world);
    }

    private static void ClearRaid(GameWorld world)
    {
        // Feeds the 10-day cooldown check in TryTriggerRaid.
        world.CiInsurgency.LastRaidEndMinute = world.GameMinute;
        world.CiInsurgency.ActiveRaid = null;
    }
}
