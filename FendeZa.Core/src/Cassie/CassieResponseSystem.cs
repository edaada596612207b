/*
 * Runs C.A.S.S.I.E's emergency responses: site lockdown and its release, security intercept
 * dispatch, sheltering of non-combat staff, and warnings for containment failures that stay in
 * place. ExecuteResponses is the automatic path, run with a time delta; it snapshots the roaming
 * entities once and passes them to the lockdown and dispatch steps. Manual commands come as
 * Can/Try pairs: the Can method fills a reason, and the Try method runs it again before changing
 * state. Both paths share the director's IsLockdownActive and IsManualLockdown flags, its cooldown
 * keys, and each staff member's CassieDirective.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Cassie;

public static class CassieResponseSystem
{
    public static bool HasActiveContainmentEmergency(GameWorld world)
    {
        return ScpBreachQuery.HasEntityBreachEmergency(world);
    }

    /// <summary>
    /// Checks run in order and the first failure sets the reason; the online check writes its own
    /// reason. With no roaming entity, a threat level of 4 is refused and 5 is allowed. Any roaming
    /// entity allows the lockdown at any threat level.
    /// </summary>
    public static bool CanManualLockdown(GameWorld world, out string? reason)
    {
        reason = null;
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out reason))
            return false;
        if (world.Outcome != GameOutcome.Playing)
        {
            reason = "游戏已结束。";
            return false;
        }
        if (world.FacilityProtocol.Active)
        {
            reason = "设施毁灭协议执行中。";
            return false;
        }
        if (world.Cassie.IsLockdownActive)
        {
            reason = "全站封锁已生效。";
            return false;
        }
        var roamingCount = ScpBreachQuery.CountRoamingEntities(world);
        if (roamingCount == 0 && world.SiteThreatLevel < 5)
        {
            reason = "威胁等级不足（需 ≥5 或存在失控异常）。";
            return false;
        }
        return true;
    }

    /// <summary>
    /// IsManualLockdown keeps the automatic release branch in UpdateLockdown from ending this
    /// lockdown when the emergency clears. An automatic lockdown pass that the zone policy allows
    /// resets the flag to false, and after that the lockdown can be released automatically.
    /// </summary>
    public static bool TryManualLockdown(GameWorld world, out string? message)
    {
        message = null;
        if (!CanManualLockdown(world, out message))
            return false;

        // The count is queried again because the Can check does not return it. It picks the
        // announcement wording and is passed to lockdown fatigue.
        var roamingCount = ScpBreachQuery.CountRoamingEntities(world);
        var director = world.Cassie;
        director.IsLockdownActive = true;
        director.IsManualLockdown = true;
        CassieLockdownFatigueSystem.OnLockdownStarted(world, roamingCount);
        CassieDeceptionSystem.OnRealLockdown(world);
        var announcement = new CassieAnnouncement
        {
            Code = "ACT-02",
            Headline = "紧急通报。",
            Message = roamingCount > 0
                ? "主管授权：全站紧急封锁已启动。非战斗人员请就地避险。"
                : "主管授权：全站应急封锁已启动。非必要人员活动受限。",
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute,
            HoldSeconds = 8f,
            AutonomousAction = "执行全站封锁"
        };
        // Uses the same "act:lockdown" key and 120-minute cooldown as the automatic lockdown.
        director.Enqueue(announcement, "act:lockdown", 120);
        // A second announcement object with the same text but no HoldSeconds goes to the
        // acknowledgement system. The automatic path passes its single queued object instead.
        var ackAnnouncement = new CassieAnnouncement
        {
            Code = "ACT-02",
            Headline = "紧急通报。",
            Message = roamingCount > 0
                ? "主管授权：全站紧急封锁已启动。非战斗人员请就地避险。"
                : "主管授权：全站应急封锁已启动。非必要人员活动受限。",
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute,
            AutonomousAction = "执行全站封锁"
        };
        CassieBroadcastAckSystem.OnAnnouncement(world, ackAnnouncement);
        // Shelters staff now instead of waiting for the next ExecuteResponses pass, which repeats
        // this while the lockdown flag stays set.
        ShelterNonCombatPersonnel(world, director, lockdown: true);
        world.AddEvent("C.A.S.S.I.E", "主管手动下达全站封锁指令。", Events.GameEventSeverity.Warning);
        message = "全站封锁已启动。";
        return true;
    }

    /// <summary>
    /// Release is refused while an entity breach emergency remains, so a manual release cannot cut
    /// short an active breach.
    /// </summary>
    public static bool CanManualReleaseLockdown(GameWorld world, out string? reason)
    {
        reason = null;
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out reason))
            return false;
        if (!world.Cassie.IsLockdownActive)
        {
            reason = "当前未处于封锁状态。";
            return false;
        }
        if (world.FacilityProtocol.Active)
        {
            reason = "设施毁灭协议执行中，无法解除封锁。";
            return false;
        }
        if (ScpBreachQuery.HasEntityBreachEmergency(world))
        {
            reason = "仍有失控异常。";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Both flags are cleared, and sheltered or evacuating staff return to no directive. Intercept
    /// directives are not touched here.
    /// </summary>
    public static bool TryManualReleaseLockdown(GameWorld world, out string? message)
    {
        message = null;
        if (!CanManualReleaseLockdown(world, out message))
            return false;

        var director = world.Cassie;
        director.IsLockdownActive = false;
        director.IsManualLockdown = false;
        CassieLockdownFatigueSystem.OnLockdownEnded(world);
        ClearShelterDirectives(world);
        director.Enqueue(
            new CassieAnnouncement
            {
                Code = "ACT-03",
                Headline = "通知。",
                Message = "主管授权：全站紧急封锁已解除。恢复正常勤务编组。",
                Priority = CassiePriority.Attention,
                GameMinute = world.GameMinute,
                HoldSeconds = 5f,
                AutonomousAction = "解除全站封锁"
            },
            "act:unlock",
            cooldownMinutes: 30);
        world.AddEvent("C.A.S.S.I.E", "主管手动解除全站封锁。", Events.GameEventSeverity.Info);
        message = "全站封锁已解除。";
        return true;
    }

    public static bool CanManualDispatchSecurity(GameWorld world, out string? reason)
    {
        reason = null;
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out reason))
            return false;
        if (!ScpBreachQuery.HasEntityBreachEmergency(world))
        {
            reason = "无失控异常。";
            return false;
        }
        if (!world.Personnel.Any(p => p.Type == PersonnelType.Security))
        {
            reason = "无在编安保人员。";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Goes through the same DispatchSecurityIntercept routine as the automatic path, so its zone
    /// policy, cap and ranking rules apply.
    /// </summary>
    public static bool TryManualDispatchSecurity(GameWorld world, out string? message)
    {
        message = null;
        if (!CanManualDispatchSecurity(world, out message))
            return false;

        var loose = ScpBreachQuery.GetRoamingEntities(world).ToList();
        DispatchSecurityIntercept(world, world.Cassie, loose);
        world.AddEvent("C.A.S.S.I.E", "主管手动调度安保拦截。", Events.GameEventSeverity.Warning);
        message = "安保拦截调度已下达。";
        return true;
    }

    /// <summary>自动响应链（C.A.S.S.I.E 为主、世界对象为辅）。</summary>
    public static void ExecuteResponses(GameWorld world, CassieDirector director, int deltaMinutes)
    {
        // When the director is disabled nothing runs, including the acknowledgement and fatigue
        // updates.
        if (!director.Enabled)
            return;

        CassieProtocolScriptSystem.ExecuteBeforeResponses(world, director);
        // Stale response entries expire only after the protocol script's pre-step has run.
        director.ResponseState.ExpireStaleEntries(world.GameMinute);

        CassiePowerResponse.Maintain(world, director, deltaMinutes);

        // One materialised snapshot means the lockdown and dispatch steps work on the same set of
        // entities in this pass.
        var loose = ScpBreachQuery.GetRoamingEntities(world).ToList();
        var hasEmergency = HasActiveContainmentEmergency(world);
        var objectFailures = ScpBreachQuery.GetInPlaceFailures(world).ToList();

        // An active protocol script can replace the default lockdown logic. It gets only the
        // emergency flag and the roaming count.
        if (CassieProtocolScriptSystem.ShouldSkipDefaultLockdown(world))
            CassieProtocolScriptSystem.ApplyScriptLockdown(world, director, hasEmergency, loose.Count);
        else
            UpdateLockdown(world, director, hasEmergency, loose);
        AnnounceObjectFailures(world, director, objectFailures);

        if (!CassieProtocolScriptSystem.ShouldSkipDefaultDispatch(world))
            DispatchSecurityIntercept(world, director, loose);

        // Runs after the lockdown update, so a lockdown started in this pass shelters staff in the
        // same pass.
        ShelterNonCombatPersonnel(world, director, director.IsLockdownActive);
        CassieBroadcastAckSystem.Update(world, deltaMinutes);
        if (!CassieProtocolScriptSystem.ShouldSkipDefaultIsolation(world))
            CassieIsolationResponse.Execute(world, director);
        CassieDispatchResponse.Execute(world, director);
        CassieLockdownFatigueSystem.Update(world, deltaMinutes);
    }

    /// <summary>CASSIE 只读观察：电力状态。</summary>
    public static void ObserveResponses(GameWorld world, CassieDirector director)
    {
        if (!director.Enabled)
            return;
        CassiePowerResponse.Observe(world, director);
    }

    /// <summary>
    /// needsAutoLockdown is the breach emergency flag. If the zone policy refuses a lockdown, the
    /// method only queues advisories and returns, so an active lockdown is neither started nor
    /// released in that pass.
    /// </summary>
    private static void UpdateLockdown(
        GameWorld world,
        CassieDirector director,
        bool needsAutoLockdown,
        List<ScpMapEntity> looseScps)
    {
        var looseCount = looseScps.Count;
        var scopes = CassieZonePolicySystem.GetScopesForLooseEntities(world).ToList();

        if (needsAutoLockdown)
        {
            // 区域化策略：按受影响分区决定是否执行全站封锁
            if (!CassieZonePolicySystem.ShouldExecuteLockdown(world, scopes))
            {
                // Advisory scopes come from the loose-entity scopes first. Only when none are
                // advisory is each entity's own scope checked, skipping entities in an unassigned
                // zone.
                var advisoryScopes = scopes
                    .Where(s => CassieZonePolicySystem.GetMode(world, s)
                                == CassieZoneResponseMode.AdvisoryOnly)
                    .ToList();
                if (advisoryScopes.Count == 0)
                {
                    foreach (var entity in looseScps)
                    {
                        var scope = CassieZoneScope.FromEntity(world, entity);
                        if (scope.Zone == SiteZone.Unassigned)
                            continue;
                        if (CassieZonePolicySystem.GetMode(world, scope)
                            == CassieZoneResponseMode.AdvisoryOnly)
                            advisoryScopes.Add(scope);
                    }
                }
                // Distinct drops repeated scopes, as the scope type's equality defines them, so
                // each zone gets one advisory per pass.
                foreach (var scope in advisoryScopes.Distinct())
                {
                    CassieZonePolicySystem.EnqueueAdvisory(
                        world,
                        scope,
                        "全站封锁",
                        "检测到实体突破，建议启动全站紧急封锁。",
                        "SUG-ZONE-01");
                }
                return;
            }

            // An allowed automatic lockdown takes over a manual one, so it becomes eligible for
            // automatic release.
            director.IsManualLockdown = false;
            // Side effects and the announcement happen only on the change from unlocked to locked,
            // not on every pass during an emergency.
            if (!director.IsLockdownActive)
            {
                director.IsLockdownActive = true;
                CassieLockdownFatigueSystem.OnLockdownStarted(world, looseCount);
                CassieDeceptionSystem.OnRealLockdown(world);
                var announcement = new CassieAnnouncement
                {
                    Code = "ACT-02",
                    Headline = "紧急通报。",
                    Message = looseCount > 0
                        ? "全站紧急封锁已启动。非战斗人员请就地避险，经由广播频道等待进一步指令。"
                        : "全站应急封锁已启动。非必要人员活动受限，请服从 C.A.S.S.I.E 调度。",
                    Priority = CassiePriority.Critical,
                    GameMinute = world.GameMinute,
                    HoldSeconds = 8f,
                    AutonomousAction = "执行全站封锁"
                };
                director.Enqueue(announcement, "act:lockdown", cooldownMinutes: 120);
                CassieBroadcastAckSystem.OnAnnouncement(world, announcement);
            }
        }
        else if (director.IsLockdownActive && !director.IsManualLockdown)
        {
            director.IsLockdownActive = false;
            CassieLockdownFatigueSystem.OnLockdownEnded(world);
            ClearShelterDirectives(world);
            director.Enqueue(
                new CassieAnnouncement
                {
                    Code = "ACT-03",
                    Headline = "通知。",
                    Message = "全站紧急封锁已解除。经由站内广播，恢复正常勤务编组。",
                    Priority = CassiePriority.Attention,
                    GameMinute = world.GameMinute,
                    HoldSeconds = 5f,
                    AutonomousAction = "解除全站封锁"
                },
                "act:unlock",
                cooldownMinutes: 30);
        }
    }

    /// <summary>
    /// Returns without touching any directive while the facility protocol or an evacuation is
    /// active. With no loose entities, every intercept directive is cleared.
    /// </summary>
    private static void DispatchSecurityIntercept(
        GameWorld world,
        CassieDirector director,
        List<ScpMapEntity> looseScps)
    {
        if (world.FacilityProtocol.Active || world.WarheadProtocol.EvacuationActive)
            return;

        if (looseScps.Count == 0)
        {
            ClearInterceptDirectives(world);
            return;
        }

        // Only entities whose zone allows automatic execution become targets. AdvisoryOnly
        // entities get a suggestion on every call instead.
        var interceptTargets = looseScps
            .Where(e => CassieZonePolicySystem.AllowsAutoExecution(
                world, CassieZoneScope.FromEntity(world, e)))
            .ToList();

        foreach (var entity in looseScps.Where(e => CassieZonePolicySystem.GetMode(
                     world, CassieZoneScope.FromEntity(world, e))
                 == CassieZoneResponseMode.AdvisoryOnly))
        {
            var scope = CassieZoneScope.FromEntity(world, entity);
            var name = world.ScpRegistry.Get(entity.ScpDefinitionId)?.Name ?? entity.ScpDefinitionId;
            CassieZonePolicySystem.EnqueueAdvisory(
                world,
                scope,
                "安保拦截",
                $"建议向 {scope.GetDisplayName()} 派遣安保拦截 {name}。",
                code: "SUG-ZONE-03");
        }

        if (interceptTargets.Count == 0)
            return;

        // Guards with a manual order are excluded, so they are neither assigned nor released
        // below.
        var guards = world.Personnel
            .Where(p => p.Type == PersonnelType.Security && !p.HasManualOrder)
            .ToList();
        if (guards.Count == 0)
            return;

        var baseCap = BreachChaosSystem.GetDispatchCap(world, guards.Count);
        // The chaos-based cap is scaled by the broadcast acknowledgement multiplier and floored.
        // For example, a base of 5 with a 0.7 multiplier gives 3.
        var dispatchCap = (int)Math.Floor(
            baseCap * CassieBroadcastAckSystem.GetDispatchCapMultiplier(world));

        // Targets with no registry definition are dropped. The rest are ranked by loose threat,
        // highest first, and only the top two are kept.
        var ranked = interceptTargets
            .Select(e => new
            {
                Entity = e,
                Def = world.ScpRegistry.Get(e.ScpDefinitionId)
            })
            .Where(x => x.Def is not null)
            .OrderByDescending(x => SiteThreatSystem.GetLooseThreat(x.Def!, x.Entity))
            .Take(2)
            .ToList();

        // The coordinated-intercept announcement needs two ranked targets and more than 60 game
        // minutes since the last one. Its timestamp is stored on the world.
        if (ranked.Count >= 2 && world.GameMinute - world.LastMultiBreachCoordMinute > 60)
        {
            world.LastMultiBreachCoordMinute = world.GameMinute;
            director.Enqueue(new CassieAnnouncement
            {
                Code = "CNT-MUL-01",
                Headline = "紧急通报。",
                Message = $"Multiple containment breaches active. Coordinated intercept on {ranked.Count} targets.",
                Priority = CassiePriority.Emergency,
                GameMinute = world.GameMinute,
                HoldSeconds = 7f
            }, "cnt:mul:01", cooldownMinutes: 60);
        }

        if (ranked.Count == 0)
            return;

        // Guards are split by index into one slice per target, and the last target takes the rest
        // of the cap. With a cap of 5 and two targets, perTarget is 2: the first target gets
        // guards 0–1 and the second gets 2–4. With a cap of 1, the second slice starts at 1 and
        // ends at 1, so only the first target is covered. A cap of 0 assigns nobody.
        var perTarget = Math.Max(1, dispatchCap / ranked.Count);
        var assigned = 0;
        var assignedGuardIds = new HashSet<Guid>();

        for (var t = 0; t < ranked.Count; t++)
        {
            var entity = ranked[t].Entity;
            var start = t * perTarget;
            var end = t == ranked.Count - 1
                ? dispatchCap
                : Math.Min(dispatchCap, start + perTarget);

            // i < guards.Count stops the slices from going past the available guards.
            for (var i = start; i < end && i < guards.Count; i++)
            {
                var guard = guards[i];
                // The acknowledgement fires only when the directive or its target changes. The
                // move order is sent on a change or when the guard's route has stalled. Otherwise
                // a guard already heading to the same target keeps its path.
                var directiveChanged = guard.CassieDirective != CassieDirective.InterceptScp
                    || guard.InterceptTargetInstanceId != entity.InstanceId;
                guard.CassieDirective = CassieDirective.InterceptScp;
                guard.InterceptTargetInstanceId = entity.InstanceId;
                guard.State = PersonnelState.Patrolling;
                assignedGuardIds.Add(guard.Id);
                if (directiveChanged)
                    CassieBroadcastAckSystem.OnDirectiveAssigned(world, guard, CassieDirective.InterceptScp);
                if (directiveChanged || EntityPositionSystem.IsStaffRouteStalledPublic(guard))
                {
                    EntityPositionSystem.OrderStaffCassieMove(
                        world,
                        guard,
                        entity.PosX,
                        entity.PosY,
                        entity.Floor,
                        i);
                }
                assigned++;
            }
        }

        // Guards still marked InterceptScp but not given a slice in this pass are sent back to
        // patrol. This step is skipped when the method returned earlier for lack of targets,
        // guards or ranked entities.
        foreach (var guard in guards.Where(g =>
                     g.CassieDirective == CassieDirective.InterceptScp
                     && !assignedGuardIds.Contains(g.Id)))
        {
            guard.CassieDirective = CassieDirective.None;
            guard.InterceptTargetInstanceId = null;
            EntityPositionSystem.ReleaseSecurityToPatrol(guard);
        }

        // The dispatch report is limited by its own 60-minute "act:dispatch" cooldown, separate
        // from the key passed to Enqueue.
        if (assigned > 0 && !director.IsOnResponseCooldown("act:dispatch", world.GameMinute, 60))
        {
            director.MarkResponseCooldown("act:dispatch", world.GameMinute);
            var names = string.Join("、", ranked.Select(x =>
                world.ScpRegistry.Get(x.Entity.ScpDefinitionId)?.Name ?? x.Entity.ScpDefinitionId));
            director.Enqueue(new CassieAnnouncement
            {
                Code = "ACT-01",
                Headline = "紧急通报。",
                Message = ranked.Count >= 2
                    ? $"已自主调度 {assigned} 名安保人员协同拦截 {names}。"
                    : $"已自主调度 {assigned} 名安保人员拦截 {names}。",
                Priority = CassiePriority.Emergency,
                GameMinute = world.GameMinute,
                HoldSeconds = 7f,
                AutonomousAction = $"调度 {assigned} 名安保拦截"
            }, "act:dispatch:announce", cooldownMinutes: 60);
        }
    }

    /// <summary>
    /// Does nothing outside a lockdown or while the chemical seal is active. Security, staff with
    /// manual orders, staff on observation duty, and staff on intercept, repair, medical or
    /// evacuation duty are left alone. Scientists are left alone only while some observation need
    /// is active.
    /// </summary>
    public static void ShelterNonCombatPersonnel(GameWorld world, CassieDirector director, bool lockdown)
    {
        if (!lockdown)
            return;
        if (world.ChemicalSeal.Active) return;

        var sheltered = 0;
        foreach (var staff in world.Personnel)
        {
            if (staff.HasManualOrder)
                continue;
            if (staff.Type == PersonnelType.Security)
                continue;
            if (staff.Type == PersonnelType.Scientist
                && ObservationStaffSystem.HasActiveObservationNeed(world))
                continue;
            if (staff.ObservationDutyRoomId is not null)
                continue;

            if (staff.CassieDirective is CassieDirective.InterceptScp
                or CassieDirective.RepairPower
                or CassieDirective.MedicalSupport
                or CassieDirective.EvacuateToSurface)
            {
                continue;
            }

            // Staff already sheltering are skipped and not counted, so the announcement reports
            // only staff newly sheltered in this call, at most once per 240 minutes.
            if (staff.CassieDirective == CassieDirective.ShelterInPlace)
                continue;

            staff.CassieDirective = CassieDirective.ShelterInPlace;
            staff.State = PersonnelState.Resting;
            CassieBroadcastAckSystem.OnDirectiveAssigned(world, staff, CassieDirective.ShelterInPlace);
            sheltered++;
        }

        if (sheltered > 0 && !director.IsOnResponseCooldown("act:shelter", world.GameMinute, 240))
        {
            director.MarkResponseCooldown("act:shelter", world.GameMinute);
            director.Enqueue(new CassieAnnouncement
            {
                Code = "ACT-04",
                Headline = "注意。",
                Message = $"已引导 {sheltered} 名非战斗人员进入避险状态，经由广播发布就地待命指令。",
                Priority = CassiePriority.Warning,
                GameMinute = world.GameMinute,
                HoldSeconds = 5f,
                AutonomousAction = $"引导 {sheltered} 人避险"
            }, "act:shelter:announce", cooldownMinutes: 240);
        }
    }

    /// <summary>
    /// Clears intercepts for all personnel, including those with manual orders, unlike the release
    /// step inside DispatchSecurityIntercept.
    /// </summary>
    public static void ClearInterceptDirectives(GameWorld world)
    {
        foreach (var staff in world.Personnel)
        {
            if (staff.CassieDirective == CassieDirective.InterceptScp)
            {
                staff.CassieDirective = CassieDirective.None;
                staff.InterceptTargetInstanceId = null;
                EntityPositionSystem.ReleaseSecurityToPatrol(staff);
            }
        }
    }

    /// <summary>
    /// Only the directive and intercept target are reset. The Resting state set while sheltering is
    /// left unchanged.
    /// </summary>
    public static void ClearShelterDirectives(GameWorld world)
    {
        foreach (var staff in world.Personnel)
        {
            if (staff.CassieDirective is CassieDirective.ShelterInPlace or CassieDirective.EvacuateToSurface)
            {
                staff.CassieDirective = CassieDirective.None;
                staff.InterceptTargetInstanceId = null;
            }
        }
    }

    /// <summary>
    /// Announces at most once per 120 game minutes, and the cooldown is marked before the message
    /// is built.
    /// </summary>
    private static void AnnounceObjectFailures(GameWorld world, CassieDirector director, List<PlacedStructure> failures)
    {
        if (failures.Count == 0)
            return;

        if (director.IsOnResponseCooldown("obj:fail", world.GameMinute, 120))
            return;

        director.MarkResponseCooldown("obj:fail", world.GameMinute);
        // Names come from the registry, falling back to the raw assigned id. Empty results are
        // dropped and at most three are listed.
        var names = failures
            .Select(r => world.ScpRegistry.Get(r.AssignedScpId ?? "")?.Name ?? r.AssignedScpId)
            .Where(n => !string.IsNullOrEmpty(n))
            .Take(3)
            .ToList();
        var summary = string.Join("、", names!);
        // " 等" is added when more failures exist than names listed. For example, 5 failures with 3
        // names gives "A、B、C 等".
        var tail = failures.Count > names.Count ? " 等" : "";

        director.Enqueue(new CassieAnnouncement
        {
            Code = "OBJ-FAIL-01",
            Headline = "警告。",
            Message = $"检测到收容失效物品/装置：{summary}{tail}。请就地封存/复位，无需实体追捕。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 6f,
            AutonomousAction = "物品失效局部告警"
        }, "obj:fail:announce", cooldownMinutes: 120);
    }
}
