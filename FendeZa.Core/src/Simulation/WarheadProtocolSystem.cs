/*
 * Runs the site's nuclear warhead protocol from launch through countdown, detonation and
 * aftermath. Manual and O5 launch paths first run their precondition checks, then TriggerSingle or
 * TriggerSalvo reset world.WarheadProtocol, fill it with countdown entries and announce through
 * ActivateProtocolCommon. Update runs every tick and detonates each entry whose countdown minute
 * has arrived. Once all entries have detonated, FinalizeProtocol clears the protocol, decides
 * whether the site is lost, and may chain straight into a CASSIE-triggered O5 salvo when a single
 * warhead failed to kill its target. All state lives on the GameWorld passed in, and the class
 * keeps none of its own.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Goc;
using FendeZa.Core.Warhead;

namespace FendeZa.Core.Simulation;

public static class WarheadProtocolSystem
{
    /// <summary>
    /// The cooldown is 7 × 24 × 60 minutes, which is seven days. CheckManual divides what remains
    /// by 1440 to report it in days.
    /// </summary>
    private const long ManualCooldownMinutes = 10080;
    /// <summary>
    /// Audit points deducted on each authorized manual launch.
    /// </summary>
    private const int ManualAuditPenalty = 40;

    /// <summary>
    /// Launch authorization advances even while no protocol runs. When the protocol is idle, CASSIE
    /// may auto-respond and the method returns, so evacuation and detonation only run while the
    /// protocol is Active.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (world.Outcome != GameOutcome.Playing) return;

        WarheadLaunchAuthSystem.Update(world, deltaMinutes);

        if (!world.WarheadProtocol.Active)
        {
            CassieWarheadResponse.TryAutoRespond(world);
            return;
        }

        WarheadEvacuationSystem.Update(world);

        // A due entry detonates on the first tick where GameMinute has reached CountdownEndMinute.
        // For example, an entry ending at minute 1030 fires on a tick at 1030 or later. Salvo
        // entries with different countdowns therefore detonate on different ticks.
        foreach (var entry in world.WarheadProtocol.ActiveWarheads.Where(w => !w.Detonated).ToList())
        {
            if (world.GameMinute < entry.CountdownEndMinute) continue;
            ResolveDetonation(world, entry);
        }

        // All is also true for an empty list, so an Active protocol with no entries is finalized
        // on this tick.
        if (world.WarheadProtocol.ActiveWarheads.All(w => w.Detonated))
            FinalizeProtocol(world);
    }

    /// <summary>
    /// Public gate for manual launches. ignoreAuthPending lets a caller that is already inside the
    /// launch-authorization flow skip the pending-authorization check.
    /// </summary>
    public static bool CanTriggerManual(GameWorld world, WarheadType type, out string? reason, bool ignoreAuthPending = false, bool logEvent = false)
    {
        if (CheckManual(world, type, out reason, ignoreAuthPending)) return true;
        // With logEvent a refusal is also recorded in the event log, naming its reason.
        if (logEvent) world.AddEvent("核弹协议", $"手动启动被拒：{reason}", GameEventSeverity.Warning);
        return false;
    }

    /// <summary>
    /// The checks run in a fixed order, and the first failure fills reason. For example, a finished
    /// game is reported even if a cooldown is also running.
    /// </summary>
    private static bool CheckManual(GameWorld world, WarheadType type, out string? reason, bool ignoreAuthPending)
    {
        reason = null;
        if (world.Outcome != GameOutcome.Playing) { reason = "游戏已结束。"; return false; }
        if (world.WarheadProtocol.Active) { reason = "协议已在执行中。"; return false; }
        if (!ignoreAuthPending && world.WarheadLaunchAuth.IsPending) { reason = "核弹授权流程进行中。"; return false; }
        if (world.GameMinute < world.WarheadProtocol.ManualCooldownUntil)
        {
            // Integer division truncates, so 2000 remaining minutes shows as 1 day and anything
            // under 1440 shows as 0 days.
            var days = (world.WarheadProtocol.ManualCooldownUntil - world.GameMinute) / (24L * 60);
            reason = $"冷却中（剩余 {days} 天）。";
            return false;
        }
        if (!HasPoweredControlRoom(world)) { reason = "中层总控室未供电。"; return false; }
        if (CriticalPostRedundancySystem.BlocksWarheadPrep(world))
        {
            reason = "总控室主岗与 B 角均缺员，无法启动核弹协议。";
            return false;
        }
        if (!WarheadSelector.IsWarheadAvailable(world, type))
        {
            reason = "对应核弹井未建造、未通电或维护失效。";
            return false;
        }
        // The GOC check comes last and writes its own refusal text through reason.
        if (GocObserverSystem.BlocksNuclearUse(world, out reason)) return false;
        return true;
    }

    /// <summary>
    /// Rechecks the manual preconditions, charges the audit penalty, starts a single-warhead
    /// protocol from a powered silo of the requested type, and sets the cooldown. The cooldown is
    /// scaled by the CASSIE multiplier and truncated by the long cast; a multiplier of 1.5 gives
    /// 15120 minutes.
    /// </summary>
    public static bool TryTriggerManualAuthorized(
        GameWorld world,
        WarheadType type,
        string? targetSectorKey,
        string? targetScpId,
        out string message)
    {
        message = string.Empty;
        // This uses the default arguments, so a pending authorization blocks the launch and a
        // refusal is not logged.
        if (!CanTriggerManual(world, type, out message)) return false;

        // The rating is charged here, before the silo lookup that follows.
        AuditSystem.AdjustRating(world, -ManualAuditPenalty, "手动启动核弹协议");
        var silo = WarheadSelector.FindPoweredSilo(world, type);
        if (silo is null) { message = "无可用核弹井。"; return false; }

        TriggerSingle(
            world,
            type,
            silo.InstanceId,
            targetScpId,
            targetSectorKey,
            WarheadProtocolTrigger.Manual,
            "主管双密钥授权核弹协议已启动。");
        world.WarheadProtocol.ManualCooldownUntil = world.GameMinute +
            (long)(ManualCooldownMinutes * CriticalPostRedundancySystem.GetCassieCooldownMultiplier(world));
        message = world.WarheadRegistry.Get(type)?.DisplayName + " 已启动。";
        return true;
    }

    /// <summary>
    /// With no target SCP and no sector, ResolveAutoSectorKey returns null, so the entry carries no
    /// sector key.
    /// </summary>
    public static bool TryTriggerManual(GameWorld world, WarheadType type, out string message)
        => TryTriggerManualAuthorized(world, type, null, null, out message);

    /// <summary>
    /// Mirrors CheckManual with three differences. There is no cooldown check, it requires the O5
    /// research unlock, and it accepts any powered silo rather than one of a specific type.
    /// </summary>
    public static bool CanTriggerO5Salvo(GameWorld world, out string? reason)
    {
        reason = null;
        if (world.Outcome != GameOutcome.Playing) { reason = "游戏已结束。"; return false; }
        if (world.WarheadProtocol.Active) { reason = "协议已在执行中。"; return false; }
        if (world.WarheadLaunchAuth.IsPending) { reason = "核弹授权流程进行中。"; return false; }
        if (!WarheadSelector.IsO5ProtocolUnlocked(world)) { reason = "尚未研究 O5 全面毁灭协议。"; return false; }
        if (!HasPoweredControlRoom(world)) { reason = "中层总控室未供电。"; return false; }
        if (CriticalPostRedundancySystem.BlocksWarheadPrep(world))
        {
            reason = "总控室主岗与 B 角均缺员，无法启动核弹协议。";
            return false;
        }
        if (!WarheadSelector.GetAvailablePoweredSilos(world).Any())
        {
            reason = "无已建且通电的核弹井。";
            return false;
        }

        if (GocObserverSystem.BlocksNuclearUse(world, out reason)) return false;
        return true;
    }

    /// <summary>O5 指令或 CASSIE 齐射升级。</summary>
    public static bool TryTriggerO5Salvo(GameWorld world, WarheadProtocolTrigger trigger, string reason, out string message)
    {
        // Only O5Manual is checked against CanTriggerO5Salvo. A CASSIE-triggered salvo goes
        // straight to silo selection.
        message = string.Empty;
        if (trigger == WarheadProtocolTrigger.O5Manual && !CanTriggerO5Salvo(world, out message))
            return false;

        // Types are ordered by MinThreatLevel, highest first, with an unregistered type counting
        // as 0. That ordering sets LaunchOrder and decides which definition supplies the salvo
        // announcement.
        var types = WarheadSelector.GetAvailablePoweredSilos(world)
            .OrderByDescending(t => world.WarheadRegistry.Get(t)?.MinThreatLevel ?? 0)
            .ToList();
        if (types.Count == 0) { message = "无可用核弹井。"; return false; }

        TriggerSalvo(world, types, trigger, reason);
        message = $"O5 全面毁灭协议已启动（{types.Count} 枚弹头）。";
        return true;
    }

    /// <summary>
    /// Overload without a sector key; the sector is then derived from the target SCP's position
    /// when the warhead's scope needs one.
    /// </summary>
    public static void TriggerSingle(GameWorld world, WarheadType type, Guid siloId, string? targetScpId, WarheadProtocolTrigger trigger, string triggerReason)
        => TriggerSingle(world, type, siloId, targetScpId, null, trigger, triggerReason);

    /// <summary>
    /// Returns silently without starting anything when GOC blocks nuclear use or an overdue silo
    /// misfires. The misfire roll is seeded from GameMinute and the silo id, so the same silo in
    /// the same minute always rolls the same way.
    /// </summary>
    public static void TriggerSingle(
        GameWorld world,
        WarheadType type,
        Guid siloId,
        string? targetScpId,
        string? targetSectorKey,
        WarheadProtocolTrigger trigger,
        string triggerReason)
    {
        if (GocObserverSystem.BlocksNuclearUse(world, out var block)) return;
        if (WarheadSiloMaintenanceSystem.IsOverdue(world, siloId))
        {
            var rng = new Random(HashCode.Combine(world.GameMinute, siloId));
            if (WarheadSiloMaintenanceSystem.TryRollMisfire(world, siloId, rng, out var misfireCaused) && misfireCaused)
            {
                WarheadSiloMaintenanceSystem.ApplyMisfire(world, siloId);
                return;
            }
        }

        var def = world.WarheadRegistry.Get(type);
        // An explicit sector key wins. Otherwise one is built from the target SCP's current
        // position, and only for scopes that require a sector target.
        var sectorKey = targetSectorKey ?? ResolveAutoSectorKey(world, targetScpId, def.DetonationScope);
        var p = world.WarheadProtocol;
        // Reset runs before the new fields are set, so the entry below is added to a freshly reset
        // protocol.
        p.Reset();
        p.Active = true;
        p.Mode = WarheadProtocolMode.Single;
        p.Trigger = trigger;
        p.LastTriggerReason = triggerReason;
        p.BannerIntroStartedAtMinute = world.GameMinute;
        p.LaunchOrder.Add(type);
        p.ActiveWarheads.Add(new ActiveWarheadEntry
        {
            Type = type,
            SiloRoomId = siloId,
            CountdownEndMinute = world.GameMinute + def.CountdownMinutes,
            TargetScpId = targetScpId,
            TargetSectorKey = sectorKey
        });
        ActivateProtocolCommon(world, def, triggerReason, sectorKey);
    }

    /// <summary>
    /// Adds one entry for each type that has a definition and a powered silo, and silently skips
    /// the rest. Salvo entries carry no target SCP or sector key. If no type qualifies, the
    /// protocol is reset and nothing is announced. The first accepted type's definition drives the
    /// CASSIE message and the event text. The veto roll happens after the announcement.
    /// </summary>
    public static void TriggerSalvo(GameWorld world, IReadOnlyList<WarheadType> types, WarheadProtocolTrigger trigger, string triggerReason)
    {
        if (GocObserverSystem.BlocksNuclearUse(world, out var block)) return;
        var p = world.WarheadProtocol;
        p.Reset();
        p.Active = true;
        p.Mode = WarheadProtocolMode.O5Salvo;
        p.Trigger = trigger;
        p.LastTriggerReason = triggerReason;
        p.BannerIntroStartedAtMinute = world.GameMinute;

        WarheadDefinition? firstDef = null;
        foreach (var type in types)
        {
            var def = world.WarheadRegistry.Get(type);
            if (def is null) continue;
            var silo = WarheadSelector.FindPoweredSilo(world, type);
            if (silo is null) continue;
            p.LaunchOrder.Add(type);
            p.ActiveWarheads.Add(new ActiveWarheadEntry
            {
                Type = type,
                SiloRoomId = silo.InstanceId,
                CountdownEndMinute = world.GameMinute + def.CountdownMinutes
            });
            firstDef ??= def;
        }

        if (p.ActiveWarheads.Count == 0) { p.Reset(); return; }

        var titles = string.Join(" / ", p.LaunchOrder.Select(t => world.WarheadRegistry.Get(t)?.DisplayName ?? t.ToString()));
        ActivateProtocolCommon(world, firstDef!, "O5 全面毁灭协议：" + titles + "。" + triggerReason, null);
        WarheadO57VetoSystem.TryRollOnSalvoStart(world);
    }

    /// <summary>
    /// Mode must already be set, because it picks the announcement code between the salvo and
    /// single forms. The method also locks CASSIE down, starts shelter evacuation and logs a
    /// critical event that includes the target sector when there is one.
    /// </summary>
    private static void ActivateProtocolCommon(GameWorld world, WarheadDefinition def, string message, string? sectorKey)
    {
        world.Cassie.IsLockdownActive = true;
        var sectorNote = sectorKey is not null ? " 目标扇区：" + SectorFallenSystem.FormatSectorKey(sectorKey) + "。" : "";
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = world.WarheadProtocol.Mode == WarheadProtocolMode.O5Salvo ? "ACT-O5" : "ACT-05",
            Headline = "紧急通报。",
            Message = $"{def.CassieLaunchMessage} {message}{sectorNote}",
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute,
            HoldSeconds = 12f,
            AutonomousAction = "启动核弹协议"
        }, "act:warhead", 1440);
        WarheadEvacuationSystem.BeginShelterEvacuation(world);
        world.AddEvent("核弹协议", $"{def.DisplayName} 已启动，倒计时 {def.CountdownSeconds} 秒。{sectorNote}", GameEventSeverity.Critical);
    }

    private static void ResolveDetonation(GameWorld world, ActiveWarheadEntry entry)
    {
        // Marking the entry detonated first makes any repeat call a no-op.
        if (entry.Detonated) return;
        entry.Detonated = true;

        var def = world.WarheadRegistry.Get(entry.Type);
        var targetDef = entry.TargetScpId is not null ? world.ScpRegistry.Get(entry.TargetScpId) : null;
        var scpRemoved = 0;
        var removedTargetSurvived = false;

        foreach (var entity in world.ScpEntities.Where(e => e.IsLoose).ToList())
        {
            var entityDef = world.ScpRegistry.Get(entity.ScpDefinitionId);
            if (entityDef is null) continue;
            // The target is flagged as having survived only when it escapes removal and its
            // definition allows surviving a warhead.
            if (!ShouldRemoveScp(world, entity, entityDef, def, entry, targetDef))
            {
                if (entry.TargetScpId == entity.ScpDefinitionId && entityDef.CanSurviveWarhead)
                    removedTargetSurvived = true;
                continue;
            }

            // While Gate D is sealed, only Apollyon-scope warheads remove any SCP. The skip does
            // not count as the target surviving.
            if (GateSystem.IsGateDSealed(world) && def.DetonationScope != WarheadDetonationScope.Apollyon)
                continue;
            world.ScpEntities.Remove(entity);
            scpRemoved++;
        }

        WarheadSectorSystem.ApplyDestructionForScope(world, entry, def);

        // This snapshot lets the event below count casualties as the headcount before minus the
        // headcount after.
        var personnelBefore = world.Personnel.ToList();
        var useLocalSurvival = WarheadSectorSystem.UsesLocalizedSurvival(def.DetonationScope);
        var sectorKey = WarheadSectorSystem.ResolveSectorKey(world, entry);
        // For localized scopes with a resolved sector, survival is measured only among people
        // inside that sector; otherwise it covers everyone. D-Class are excluded from both the
        // count present and the count that survived. For example, 10 non-D-Class present with 7
        // surviving gives 0.7. With no one present the rate is 1.0.
        var presentInSector = (useLocalSurvival && sectorKey is not null
                ? personnelBefore.Where(p => WarheadSectorSystem.IsInTargetSector(
                    world,
                    p.Floor,
                    p.PosX,
                    p.PosY,
                    sectorKey))
                : personnelBefore)
            .ToList();
        var totalPresent = presentInSector.Count(p => p.Type != PersonnelType.DClass);
        var survived = 0;

        foreach (var person in personnelBefore.ToList())
        {
            if (!ShouldRemovePersonnel(world, person, def, entry))
            {
                if (person.Type != PersonnelType.DClass && (!useLocalSurvival || presentInSector.Contains(person)))
                    survived++;
                continue;
            }

            world.Personnel.Remove(person);
        }

        AuditSystem.AdjustRating(world, -def.AuditPenalty, $"{def.DisplayName} 结算");
        if (def.ExtraAuditPenalty > 0)
            AuditSystem.AdjustRating(world, -def.ExtraAuditPenalty, $"{def.DisplayName} 附加影响");
        // Each detonation adds one, so a three-warhead salvo raises the threat bonus by three.
        world.SiteThreatBonus += 1;

        // Failed attempts are counted only in Single mode. FinalizeProtocol uses them to decide on
        // escalating to a salvo.
        if (removedTargetSurvived && world.WarheadProtocol.Mode == WarheadProtocolMode.Single)
        {
            world.WarheadProtocol.FailedSingleAttempts++;
            world.AddEvent("核弹协议", $"{entry.TargetScpId} 在 {def.DisplayName} 后仍存活。C.A.S.S.I.E 评估升级方案。", GameEventSeverity.Critical);
        }

        world.AddEvent("核弹协议", $"{def.DisplayName} 执行完毕。清除 {scpRemoved} 个失控异常，{personnelBefore.Count - world.Personnel.Count} 名人员未能避险。", GameEventSeverity.Critical);
        // This is overwritten on every detonation, so after a salvo FinalizeProtocol sees only the
        // rate of the last warhead to fire.
        world.WarheadProtocol.LastSurvivalRate = totalPresent > 0 ? (double)survived / totalPresent : 1.0;
    }

    private static void FinalizeProtocol(GameWorld world)
    {
        // Every value used below is captured before Reset is called.
        var survivalRate = world.WarheadProtocol.LastSurvivalRate;
        var failedSingle = world.WarheadProtocol.FailedSingleAttempts;
        var localizedSurvival = world.WarheadProtocol.ActiveWarheads.Any(w =>
        {
            var def = world.WarheadRegistry.Get(w.Type);
            return def is not null && WarheadSectorSystem.UsesLocalizedSurvival(def.DetonationScope);
        });
        var wasOmega = world.WarheadProtocol.ActiveWarheads.Any(w => w.Type == WarheadType.Omega);
        var localizedStrike = world.WarheadProtocol.ActiveWarheads.Any(w =>
        {
            var scope = world.WarheadRegistry.Get(w.Type)?.DetonationScope;
            return scope is WarheadDetonationScope.FullUnderground or WarheadDetonationScope.Apollyon;
        });
        var chemicalContamination = world.ChemicalContaminatedSectors.Count > 0;

        world.WarheadProtocol.Reset();
        world.Cassie.IsLockdownActive = false;
        world.Cassie.IsManualLockdown = false;
        EvacuationSystem.End(world);

        // Loss needs both a survival rate under 30% and at least one non-D-Class staff member
        // still present. It is avoided when the rate is above zero and the strike was Omega,
        // full-underground or Apollyon, or left chemical contamination. For example, 0.25 after
        // Omega continues the site, while 0.25 after a Floor-scope strike with no contamination
        // loses. A rate of 0 always loses in this branch.
        if (survivalRate < 0.30 && world.Personnel.Any(p => p.Type != PersonnelType.DClass))
        {
            var omegaContinuity = wasOmega && survivalRate > 0;
            var massContinuity = localizedStrike && survivalRate > 0;
            var contaminationContinuity = chemicalContamination && survivalRate > 0;
            if (omegaContinuity || massContinuity || contaminationContinuity)
            {
                NarrativeMilestoneSystem.TryGrant(world, NarrativeMilestone.OmegaContinuitySurvived);
                world.SiteThreatBonus += 1;
                world.AddEvent("Ω 善后", "Ω/全地下协议善后：编内幸存者获重建授权，站点继续运营。", GameEventSeverity.Critical);
            }
            else
            {
                world.Outcome = GameOutcome.Lost;
                world.LossCause = LossCause.NuclearProtocol;
            }
        }
        else if (localizedSurvival)
            world.AddEvent("站点运营", "局部净化完成。基金会任务继续，请维持其余区域收容与合同 KPI。", GameEventSeverity.Info);

        // The recon attempt follows every finalization, whether or not the game was just lost.
        MtfRadiationReconSystem.TryQueueAfterDetonation(world);

        // failedSingle was read before Reset, so the escalation check still sees this protocol's
        // failed attempts. The CASSIE trigger skips CanTriggerO5Salvo.
        if (failedSingle > 0 && WarheadSelector.ShouldEscalateToO5Salvo(world, failedSingle))
            TryTriggerO5Salvo(world, WarheadProtocolTrigger.CassieAuto, "单弹未能清除目标，C.A.S.S.I.E 启动 O5 全面毁灭协议。", out _);
    }

    /// <summary>
    /// Warhead-resistant entities are immune only in Single mode, so a salvo can remove them too.
    /// The flag-based scopes remove an entity that has either of the two listed flags. Scopes not
    /// listed remove only the target SCP.
    /// </summary>
    private static bool ShouldRemoveScp(GameWorld world, ScpMapEntity entity, ScpDefinition entityDef, WarheadDefinition warhead, ActiveWarheadEntry entry, ScpDefinition? targetDef)
    {
        if (entityDef.CanSurviveWarhead && world.WarheadProtocol.Mode == WarheadProtocolMode.Single)
            return false;

        return warhead.DetonationScope switch
        {
            WarheadDetonationScope.FullUnderground => true,
            WarheadDetonationScope.AllLooseScp => true,
            WarheadDetonationScope.Apollyon => true,
            WarheadDetonationScope.SingleTarget => entry.TargetScpId == entity.ScpDefinitionId,
            WarheadDetonationScope.InfoHazard => (entityDef.BehaviorFlags & (ScpBehaviorFlags.NetworkIsolated | ScpBehaviorFlags.MemeticHazard)) != 0,
            WarheadDetonationScope.BioHazard => (entityDef.BehaviorFlags & (ScpBehaviorFlags.InfectionRisk | ScpBehaviorFlags.PlagueDoctor)) != 0,
            WarheadDetonationScope.Floor => entity.Floor == GetTargetFloor(world, entry),
            WarheadDetonationScope.Sector => WarheadSectorSystem.IsEntityInTargetSector(world, entity, entry),
            WarheadDetonationScope.CellAdjacent => entry.TargetScpId == entity.ScpDefinitionId || WarheadSectorSystem.IsEntityInTargetSector(world, entity, entry),
            _ => entry.TargetScpId == entity.ScpDefinitionId
        };
    }

    /// <summary>
    /// Evacuation survivors are spared before the scope is considered. FullUnderground spares only
    /// the surface. Scopes without their own case remove everyone below the Middle floor, including
    /// under SingleTarget or AllLooseScp strikes.
    /// </summary>
    private static bool ShouldRemovePersonnel(GameWorld world, StaffMember person, WarheadDefinition warhead, ActiveWarheadEntry entry)
    {
        if (WarheadEvacuationSystem.IsSurvivor(world, person, warhead, entry))
            return false;

        return warhead.DetonationScope switch
        {
            WarheadDetonationScope.FullUnderground => person.Floor != SiteFloor.Surface,
            WarheadDetonationScope.Floor => person.Floor == GetTargetFloor(world, entry),
            WarheadDetonationScope.Sector or WarheadDetonationScope.CellAdjacent => WarheadSectorSystem.IsPersonInTargetSector(world, person, entry),
            _ => person.Floor is not (SiteFloor.Surface or SiteFloor.Middle)
        };
    }

    /// <summary>
    /// The floor comes from the sector key when it parses, then from the target SCP's current
    /// floor, and falls back to Middle.
    /// </summary>
    private static SiteFloor GetTargetFloor(GameWorld world, ActiveWarheadEntry entry)
    {
        var sectorKey = WarheadSectorSystem.ResolveSectorKey(world, entry);
        if (sectorKey is not null && WarheadSectorSystem.TryParseSectorKey(sectorKey, out var sectorFloor, out _))
            return sectorFloor;
        if (entry.TargetScpId is null) return SiteFloor.Middle;
        return world.ScpEntities.FirstOrDefault(e => e.ScpDefinitionId == entry.TargetScpId)?.Floor ?? SiteFloor.Middle;
    }

    /// <summary>
    /// Returns null when the scope needs no sector, when no target is named, or when the target has
    /// no entity on the map.
    /// </summary>
    private static string? ResolveAutoSectorKey(GameWorld world, string? targetScpId, WarheadDetonationScope scope)
    {
        if (!WarheadSectorSystem.RequiresSectorTarget(scope))
            return null;

        if (targetScpId is null)
            return null;

        var entity = world.ScpEntities.FirstOrDefault(e => e.ScpDefinitionId == targetScpId);
        if (entity is null)
            return null;

        return SectorHelper.BuildSectorKey(world, entity.Floor, entity.PosX, entity.PosY);
    }

    /// <summary>
    /// Only a powered control room on the Middle floor counts. The same room definition on any
    /// other floor does not satisfy the check.
    /// </summary>
    private static bool HasPoweredControlRoom(GameWorld world)
    {
        foreach (var (room, floor) in world.Site.AllRooms())
        {
            if (floor != SiteFloor.Middle) continue;
            if (room.DefinitionId != "room.management.control") continue;
            if (room.Powered)
                return true;
        }

        return false;
    }
}
