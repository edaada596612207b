/*
 * Runs on-site MTF missions as timed state machines. The begin methods check limits, teleport the
 * squad to an entry point, queue an ActiveMtfDeployment in world.ActiveMtfDeployments and
 * broadcast a CASSIE alert; Update then advances every queued deployment each tick. Recall
 * missions pass through Staging, Transit and Engagement and end in one seeded roll that leads to
 * recontainment, field suppression or a failed engagement, while rescue missions follow the same
 * phases toward an SCP-3008 source room. Both paths end by removing the deployment, clearing
 * operative directives and starting squad recovery. At most two deployments run at once, one per
 * squad, and none while world.ActiveRecontainment is set.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Goc;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Core.World;

namespace FendeZa.Core.Mtf;

/// <summary>
/// Real-time phased recall: staging (~18s) → transit → engagement → resolve/complete.
/// </summary>
public static class MtfOnSiteDeploymentSystem
{
    /// <summary>
    /// Picks a target automatically: the roaming SCP with the highest threat level that no active
    /// deployment already targets. It then hands off to TryBeginRecallForTarget with no
    /// coordination bonus. It returns false when a guard fails or no untargeted roaming SCP is
    /// found.
    /// </summary>
    public static bool TryBeginRecall(GameWorld world, MtfSquad squad)
    {
        if (world.ActiveRecontainment != null)
            return false;
        if (IsSquadAlreadyDeployed(world, squad.Id))
            return false;
        if (world.ActiveMtfDeployments.Count >= 2)
            return false;

        // Excluding SCP ids that other deployments already target keeps the two concurrent slots
        // from chasing the same definition.
        var assigned = GetAssignedScpIds(world);
        var (entity, scp) = PickHighestThreatLoose(world, assigned);
        if (entity == null || scp == null)
            return false;

        return TryBeginRecallForTarget(world, squad, entity, scp, false, 0f);
    }

    /// <summary>
    /// Starts a recall against a given entity, letting callers choose the target and pass
    /// coordination data. The guards are repeated because this method can be called directly
    /// without going through TryBeginRecall.
    /// </summary>
    public static bool TryBeginRecallForTarget(
        GameWorld world,
        MtfSquad squad,
        ScpMapEntity entity,
        ScpDefinition scp,
        bool coordinated = false,
        float coordinatedBonus = 0f)
    {
        if (world.ActiveRecontainment != null) return false;
        if (IsSquadAlreadyDeployed(world, squad.Id)) return false;
        if (world.ActiveMtfDeployments.Count >= 2) return false;

        // The room may be null and the recall still starts; UpdateRecall then treats the mission
        // as having no containment, which blocks full recontainment and withholds the 0.15 chance
        // bonus.
        var room = RecontainmentSystem.FindRecontainmentRoom(world, scp);
        squad.Status = MtfSquadStatus.OnSiteDeploy;
        MtfCommanderSystem.EnsureCommander(world, squad);
        // Ammunition is drawn once here at launch and again when the engagement resolves; only the
        // second draw's missing gear affects the success chance.
        MtfEquipmentSystem.TryConsumeAmmunition(world, squad.EquippedLoadout ?? MtfEquipmentLoadout.Breach, out _);
        MtfSupplySystem.OnRecallStarted(world, squad);
        // Base staging time is 18 seconds, scaled by the commander multiplier and divided by
        // surface mobility. A multiplier of 1.0 with mobility 0.5 gives 36 seconds, and a
        // multiplier of 0.8 with mobility 1.0 gives 14.4 seconds.
        var stagingDelay = 18f * MtfCommanderSystem.GetStagingMultiplier(world, squad)
            / RandomCrises.SurfaceWeatherCrisisSystem.GetSurfaceMobilityMultiplier(world);
        var useVehicle = MtfVehicleSystem.ShouldUseVehicle(world, squad, scp, entity);

        // CoordinatedBonus stacks the caller's bonus with the commander's and is later added
        // directly into the success chance.
        var op = new ActiveMtfDeployment
        {
            SquadId = squad.Id,
            ScpDefinitionId = scp.Id,
            TargetRoomId = room?.InstanceId,
            IsRecallMission = true,
            MissionKind = MtfMissionKind.Recall,
            CoordinatedBonus = coordinatedBonus + MtfCommanderSystem.GetCoordinatedBonus(world, squad),
            IsCoordinatedMission = coordinated,
            Phase = MtfDeploymentPhase.Staging,
            EntryDelayRemainingSeconds = stagingDelay,
            DeploymentStartedMinute = world.GameMinute,
            UseVehicle = useVehicle
        };

        // Vehicle setup receives the same op instance that is queued on the next line, before it
        // enters the active list.
        if (useVehicle)
            MtfVehicleSystem.TryApplyVehicleDeployment(world, squad, op, scp, entity);

        world.ActiveMtfDeployments.Add(op);

        entity.HuntTargetPersonId = null;
        // Operatives are placed at the entry point at once but are not ordered toward the entity
        // until AdvancePhase leaves Staging.
        DeployOperatives(world, squad, entity, CassieDirective.RecontainScp);
        MtfNightCombatSystem.BroadcastNightWarningIfNeeded(world, entity);
        // The ETA is the staging delay formatted to whole seconds and does not include transit
        // time.
        CassieAlertHelper.Broadcast(world,
            "MTF-ENTRY-01",
            Cassie.CassiePriority.Critical,
            $"MTF deployment inbound. ETA {op.EntryDelayRemainingSeconds:0} seconds to engagement.",
            "mtf:entry:01",
            cooldownMinutes: 360,
            holdSeconds: 5f);
        return true;
    }

    /// <summary>
    /// Starts a rescue only for "scp-3008" while its retail event is active, targeting that event's
    /// source room, and fails if the room no longer exists. Unlike a recall, it skips supply
    /// start-up, vehicles and coordination bonuses.
    /// </summary>
    public static bool TryBeginPersonnelRescue(GameWorld world, MtfSquad squad, string scpId)
    {
        if (IsSquadAlreadyDeployed(world, squad.Id)) return false;
        if (world.ActiveRecontainment != null) return false;
        if (world.ActiveMtfDeployments.Count >= 2) return false;
        if (scpId != "scp-3008" || !world.Scp3008Retail.Active) return false;

        var room = world.GetAllRooms().FirstOrDefault(r => r.InstanceId == world.Scp3008Retail.SourceRoomId);
        if (room == null) return false;

        squad.Status = MtfSquadStatus.OnSiteDeploy;
        MtfCommanderSystem.EnsureCommander(world, squad);
        MtfEquipmentSystem.TryConsumeAmmunition(world, squad.EquippedLoadout ?? MtfEquipmentLoadout.Breach, out _);
        var stagingDelay = 18f * MtfCommanderSystem.GetStagingMultiplier(world, squad)
            / RandomCrises.SurfaceWeatherCrisisSystem.GetSurfaceMobilityMultiplier(world);
        // The trapped-person ids are copied into a new list at launch, so later changes to the
        // event's list do not appear in the deployment.
        var op = new ActiveMtfDeployment
        {
            SquadId = squad.Id,
            ScpDefinitionId = scpId,
            TargetRoomId = room.InstanceId,
            IsRecallMission = false,
            MissionKind = MtfMissionKind.PersonnelRescue,
            RescueDeadlineMinute = world.Scp3008Retail.RescueDeadlineMinute,
            TrappedPersonIds = world.Scp3008Retail.TrappedPersonIds.ToList(),
            Phase = MtfDeploymentPhase.Staging,
            EntryDelayRemainingSeconds = stagingDelay,
            DeploymentStartedMinute = world.GameMinute
        };
        world.ActiveMtfDeployments.Add(op);
        // Rescue operatives also receive the RecontainScp directive, because MoveOperativesToPoint
        // only moves members who hold it.
        DeployOperativesToRoom(world, squad, room);
        CassieAlertHelper.Broadcast(world,
            "MTF-ENTRY-01",
            Cassie.CassiePriority.Critical,
            "MTF rescue deployment inbound.",
            "mtf:entry:01",
            cooldownMinutes: 360,
            holdSeconds: 5f);
        return true;
    }

    /// <summary>
    /// Iterates over a snapshot because each per-mission update can remove its own deployment
    /// through Cancel or Complete, which would otherwise break enumeration of the live list.
    /// Deployments that are neither rescue nor recall are skipped.
    /// </summary>
    public static void Update(GameWorld world, float deltaSeconds)
    {
        foreach (var op in world.ActiveMtfDeployments.ToList())
        {
            if (op.MissionKind == MtfMissionKind.PersonnelRescue)
                UpdatePersonnelRescue(world, op, deltaSeconds);
            else if (op.IsRecallMission)
                UpdateRecall(world, op, deltaSeconds);
        }
    }

    /// <summary>
    /// Aborts a deployment without resolving it; when no op is given, the first active deployment
    /// is cancelled. Unlike Complete, it drains no readiness, records no fatigue and sends no mail.
    /// It only frees the operatives, removes the entry and starts recovery, and it logs the reason
    /// as an event when the reason is non-empty.
    /// </summary>
    public static void Cancel(GameWorld world, ActiveMtfDeployment? op = null, string? reason = null)
    {
        op ??= world.ActiveMtfDeployments.FirstOrDefault();
        if (op == null) return;

        var squad = MtfHelper.GetSquad(world, op.SquadId);
        ClearOperativeDirectives(world, squad);

        world.ActiveMtfDeployments.Remove(op);

        if (squad != null)
        {
            MtfHelper.BeginRecovery(world, squad, MtfBalance.OnSiteRecoveryMinutes);
            // The squad is marked Recovering only if no other deployment still references it; the
            // launch guards normally limit a squad to a single entry.
            if (world.ActiveMtfDeployments.All(d => d.SquadId != squad.Id))
                squad.Status = MtfSquadStatus.Recovering;
        }

        if (!string.IsNullOrEmpty(reason))
            world.AddEvent("MTF 召回", reason);
    }

    /// <summary>
    /// Per-tick recall logic. A missing squad or an unknown definition cancels the mission, and an
    /// entity that is no longer loose counts as success with no report. Otherwise the phase machine
    /// runs, and once the squad is engaged with enough operatives in range it must hold for 8
    /// seconds before a single resolution roll ends the mission.
    /// </summary>
    private static void UpdateRecall(GameWorld world, ActiveMtfDeployment op, float deltaSeconds)
    {
        var squad = MtfHelper.GetSquad(world, op.SquadId);
        if (squad == null)
        {
            Cancel(world, op, "编队已不存在。");
            return;
        }

        // The entity is matched by definition id rather than by instance, so each tick uses the
        // first loose entity of that SCP type.
        var entity = world.ScpEntities.FirstOrDefault(e => e.IsLoose && e.ScpDefinitionId == op.ScpDefinitionId);
        if (entity == null)
        {
            Complete(world, op, squad, success: true, suppressed: false, scp: null);
            return;
        }

        var scp = world.ScpRegistry.Get(op.ScpDefinitionId);
        if (scp == null)
        {
            Cancel(world, op, "未知异常。");
            return;
        }

        if (!AdvancePhase(world, op, squad, entity, deltaSeconds))
            return;

        var nearby = CountOperativesNear(world, squad, entity);
        // Uses integer division: threat 5 needs max(2, 2) = 2 operatives, threat 7 needs 3 and
        // threat 9 needs 4. Dropping below this pauses the hold timer without resetting it.
        var minNeeded = Math.Max(2, scp.ThreatLevel / 2);
        if (nearby < minNeeded)
            return;

        // Sustained consumption and friendly-fire checks run on every tick of the hold, so their
        // cost grows with the hold's length. Only the sustained penalty from the resolving tick is
        // subtracted below.
        MtfSupplySystem.TickSustainedConsumption(world, op, squad, deltaSeconds, out var sustainedPenalty);
        MtfFriendlyFireSystem.TryCheckDuringEngagement(world, op, squad, scp, deltaSeconds);

        op.HoldSeconds += deltaSeconds;
        if (op.HoldSeconds < 8f)
            return;

        // The modifiers below are summed as returned and may be negative. Epsilon-11 gets a flat
        // extra 0.25, while the fatigue and sustained-supply penalties are subtracted.
        var readiness = MtfHelper.GetSquadReadiness(world, squad);
        var specialBonus = MtfHelper.GetSpecialBonus(squad, scp, true)
                         * MtfMemeticCombatSystem.GetEta10SpecialtyMultiplier(world, squad, scp);
        if (squad.SpecialTaskForceId == "mtf.epsilon-11") specialBonus += 0.25f;
        specialBonus += MtfEquipmentSystem.GetLoadoutModifier(world, squad, scp, true);
        specialBonus += MtfMemeticCombatSystem.GetMemeticModifierPenalty(world, squad, scp);
        specialBonus += op.CoordinatedBonus;
        specialBonus += GocJointOperationSystem.GetRecontainBonus(world, scp.Id);
        specialBonus += MtfTacticalDrillSystem.GetCombinedTacticalBonus(world, squad, scp.Id);
        specialBonus += MtfCommanderSystem.GetSuccessBonus(world, squad, scp);
        specialBonus -= MtfFatigueSystem.GetSuccessPenalty(squad);
        specialBonus += MtfNightCombatSystem.GetRecallPenalty(world, entity);
        // This second ammunition draw happens only on the resolving tick; any gear it cannot
        // supply becomes a shortage penalty.
        MtfEquipmentSystem.TryConsumeAmmunition(world, squad.EquippedLoadout ?? MtfEquipmentLoadout.Breach, out var missingGear);
        specialBonus += MtfEquipmentSystem.GetShortagePenalty(missingGear);
        specialBonus -= sustainedPenalty;

        var room = op.TargetRoomId != null
            ? world.FindStructure(op.TargetRoomId.Value)
            : null;
        // A containment room counts only when the deployment recorded a target room id and that
        // structure can still be found.
        var hasContainment = room != null;

        // Example: 3 operatives in range, readiness 60 and a bonus of 0.05 with a room give 0.35 +
        // 0.15 + 0.3 + 0.05 + 0.15 = 1.0, which the clamp cuts to 0.95. The 0.10 floor keeps even
        // a heavily penalised squad able to succeed.
        var chance = 0.35f + nearby * 0.05f + readiness / 200f + specialBonus;
        if (hasContainment) chance += 0.15f;
        float resistance = 0f;
        // For SCP-682 the adaptivity resistance is applied before clamping, and the same
        // resistance is passed to the casualty calculation if the roll fails.
        if (scp.Id == "scp-682")
        {
            resistance = Simulation.Scp682MtfAdaptivitySystem.GetTacticResistance(world, squad);
            chance = Simulation.Scp682MtfAdaptivitySystem.ApplySuccessPenalty(chance, resistance);
        }
        chance = Math.Clamp(chance, 0.10f, 0.95f);

        // The seed combines the game minute with the deployment id, so the same deployment
        // resolving in the same minute draws the same numbers.
        var rng = new Random((int)(world.GameMinute ^ op.DeploymentId.GetHashCode()));
        // A winning draw without a containment room does not recontain; it falls through to the
        // second, independent draw.
        if (rng.NextDouble() < chance && hasContainment)
        {
            // Even a winning roll can be downgraded to suppression by the live-recovery rules, and
            // the report then uses the live-recovery wording.
            if (MtfLiveRecoverySystem.ShouldDowngradeToSuppression(squad, scp, true))
            {
                ApplyFieldSuppression(world, entity, scp);
                if (scp.Id == "scp-682")
                    Simulation.Scp682MtfAdaptivitySystem.RecordRecallAttempt(world, squad, false);
                Complete(world, op, squad, success: false, suppressed: true, scp, liveRecoveryDowngrade: true);
                return;
            }

            // The room is non-null here because hasContainment is part of the branch condition.
            RecontainmentSystem.RecontainFromMtf(world, entity, scp, room!);
            MtfLiveRecoverySystem.OnCompliantLiveRecovery(world, scp, squad);
            if (scp.Id == "scp-682")
                Simulation.Scp682MtfAdaptivitySystem.RecordRecallAttempt(world, squad, true);
            // The drill bonus is consumed only on full recontainment, so it carries over after
            // suppression or failure.
            MtfTacticalDrillSystem.ConsumeDrillBonus(squad, scp.Id);
            Complete(world, op, squad, success: true, suppressed: false, scp);
        }
        else if (rng.NextDouble() < chance + 0.1f)
        {
            // Reached when a fresh draw falls under chance + 0.1, so suppression has a wider
            // window than recontainment.
            ApplyFieldSuppression(world, entity, scp);
            if (scp.Id == "scp-682")
                Simulation.Scp682MtfAdaptivitySystem.RecordRecallAttempt(world, squad, false);
            Complete(world, op, squad, success: false, suppressed: true, scp);
        }
        else
        {
            // On the failure path the friendly-fire, terminal-neutralization and casualty checks
            // run first; the entity is still suppressed and the mission still ends.
            MtfFriendlyFireSystem.TryCheckDuringEngagement(world, op, squad, scp, deltaSeconds, afterFailedRoll: true);
            MtfLiveRecoverySystem.TryTerminalNeutralization(world, squad, scp, rng);
            MtfCasualtySystem.ApplyRecallCasualties(world, squad, scp, resistance);
            ApplyFieldSuppression(world, entity, scp);
            if (scp.Id == "scp-682")
                Simulation.Scp682MtfAdaptivitySystem.RecordRecallAttempt(world, squad, false);
            Complete(world, op, squad, success: false, suppressed: true, scp);
        }
    }

    /// <summary>
    /// Returns true only when the deployment is engaged on this tick, which is what lets
    /// UpdateRecall proceed. Staging counts down the delay, and reaching zero switches to Transit
    /// and issues the first move order but returns false, so engagement cannot begin on the same
    /// tick. Transit reissues move orders each tick and switches to Engagement once enough
    /// operatives are in range, broadcasting on that switch.
    /// </summary>
    private static bool AdvancePhase(GameWorld world, ActiveMtfDeployment op, MtfSquad squad, ScpMapEntity entity, float deltaSeconds)
    {
        switch (op.Phase)
        {
            case MtfDeploymentPhase.Staging:
                op.EntryDelayRemainingSeconds -= deltaSeconds;
                if (op.EntryDelayRemainingSeconds > 0f)
                    return false;
                op.Phase = MtfDeploymentPhase.Transit;
                MoveOperativesToEntity(world, squad, entity);
                return false;

            case MtfDeploymentPhase.Transit:
                MoveOperativesToEntity(world, squad, entity);
                var nearby = CountOperativesNear(world, squad, entity);
                var scp = world.ScpRegistry.Get(op.ScpDefinitionId);
                // An unknown definition is treated as threat 5, which requires 2 operatives.
                var minNeeded = Math.Max(2, (scp?.ThreatLevel ?? 5) / 2);
                if (nearby < minNeeded)
                    return false;
                op.Phase = MtfDeploymentPhase.Engagement;
                if (entity != null)
                    MtfVehicleSystem.OnEngagementStarted(world, op, entity);
                CassieAlertHelper.Broadcast(world,
                    "MTF-ENTRY-02",
                    Cassie.CassiePriority.Critical,
                    "MTF squads engaging hostile entity.",
                    "mtf:entry:02",
                    cooldownMinutes: 360,
                    holdSeconds: 5f);
                return true;

            default:
                MoveOperativesToEntity(world, squad, entity);
                return true;
        }
    }

    /// <summary>
    /// Shared ending for recall missions. It captures the designation and id first, then removes
    /// the deployment, drains readiness (by a different amount on failure), starts recovery and
    /// records fatigue before any reporting. When scp is null it stops after this bookkeeping, so
    /// no mail or event is produced.
    /// </summary>
    private static void Complete(
        GameWorld world,
        ActiveMtfDeployment op,
        MtfSquad squad,
        bool success,
        bool suppressed,
        ScpDefinition? scp,
        bool liveRecoveryDowngrade = false)
    {
        var designation = squad.Designation;
        var scpId = scp?.Id;
        ClearOperativeDirectives(world, squad);
        world.ActiveMtfDeployments.Remove(op);
        MtfHelper.DrainSquadReadiness(world, squad, success ? MtfBalance.PostMissionReadinessDrain : MtfBalance.FailedMissionReadinessDrain);
        MtfHelper.BeginRecovery(world, squad, MtfBalance.OnSiteRecoveryMinutes);
        MtfFatigueSystem.OnMissionCompleted(world, squad, success);

        // The coordinated-operation broadcast fires only when this deployment was coordinated and
        // was the last active one.
        if (op.IsCoordinatedMission && world.ActiveMtfDeployments.Count == 0)
        {
            CassieAlertHelper.Broadcast(world,
                "MTF-MSQD-02",
                Cassie.CassiePriority.Attention,
                "Coordinated MTF recall operation concluded.",
                "mtf:msqd:02",
                cooldownMinutes: 720,
                holdSeconds: 5f);
        }

        if (scp == null)
            return;

        // The mail id combines the minute, the squad and the deployment id, so reports sent in the
        // same minute stay distinct.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mtf.emergency.{world.GameMinute}.{squad.Id}.{op.DeploymentId}",
            Sender = "MTF 指挥部",
            Subject = $"{designation} — 紧急召回报告",
            Body = NarrativeCatalog.FormatMtfEmergencyRecallMail(designation, scp.Name, success, liveRecoveryDowngrade, squad.InsigniaId),
            GameMinute = world.GameMinute
        });

        world.AddEvent(
            "MTF 紧急召回",
            success
                ? $"{designation} 已重新收容 {scp.Name}。"
                : liveRecoveryDowngrade
                    ? $"{designation} 已压制 {scp.Name}，活捉装备不当未能回收容单元。"
                    : suppressed
                        ? $"{designation} 已压制 {scp.Name}，待分配收容单元。"
                        : $"{designation} 召回行动受挫，{scp.Name} 仍失控。",
            GameEventSeverity.Warning);

        // Every non-success outcome of a recall, suppression included, notifies the
        // recontainment-failure system.
        if (!success && op.IsRecallMission && scpId != null)
        {
            Simulation.ScpRecontainFailureSystem.OnMtfRecallFailed(world, scpId, designation);
        }
    }

    private static bool IsSquadAlreadyDeployed(GameWorld world, Guid squadId) =>
        world.ActiveMtfDeployments.Any(d => d.SquadId == squadId);

    /// <summary>
    /// Builds an ordinal set of the SCP definition ids targeted by any active deployment.
    /// </summary>
    private static HashSet<string> GetAssignedScpIds(GameWorld world) =>
        world.ActiveMtfDeployments.Select(d => d.ScpDefinitionId).ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// Teleports each listed operative found in personnel to the entry point, spaced 40 units apart
    /// along X in list order. Each target is set equal to the position, so operatives hold there
    /// until they are ordered to move. Missing ids are skipped without using up a spacing slot.
    /// </summary>
    private static void DeployOperatives(GameWorld world, MtfSquad squad, ScpMapEntity entity, CassieDirective directive)
    {
        var deployPoint = FindDeploymentPoint(world);
        var offsetIndex = 0;
        foreach (var id in squad.OperativeIds)
        {
            var member = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (member == null) continue;
            member.CassieDirective = directive;
            member.HasManualOrder = false;
            member.Floor = deployPoint.Floor;
            member.PosX = deployPoint.X + offsetIndex * 40f;
            member.PosY = deployPoint.Y;
            member.TargetX = member.PosX;
            member.TargetY = member.PosY;
            offsetIndex++;
        }
    }

    /// <summary>
    /// Prefers the surface helipad, then gate B, then the first powered MTF barracks, and falls
    /// back to a fixed point on the middle floor when none exists. Each lookup seeds its own
    /// constant, so repeated calls for the same room and map get the same random sequence.
    /// </summary>
    private static (float X, float Y, SiteFloor Floor) FindDeploymentPoint(GameWorld world)
    {
        var helipad = world.GetAllRoomsWithFloor()
            .FirstOrDefault(p => p.Room.DefinitionId == "room.surface.helipad");
        // The lookup returns a tuple, so a missing room is detected by a null Room rather
        // than a null result.
        if (helipad.Room != null)
        {
            var map = world.Site.GetMap(helipad.Floor);
            var pt = MapEntityHelper.RandomPointInRoom(map, helipad.Room, new Random(42));
            return (pt.X, pt.Y, helipad.Floor);
        }

        var gate = world.GetAllRoomsWithFloor()
            .FirstOrDefault(p => p.Room.DefinitionId == "room.gate.b");
        if (gate.Room != null)
        {
            var map = world.Site.GetMap(gate.Floor);
            var pt = MapEntityHelper.RandomPointInRoom(map, gate.Room, new Random(43));
            return (pt.X, pt.Y, gate.Floor);
        }

        var barracks = MtfHelper.GetPoweredMtfRooms(world, RoomTags.MtfBarracks).FirstOrDefault();
        if (barracks != null)
        {
            var floor = world.GetStructureFloor(barracks.InstanceId);
            var map = world.Site.GetMap(floor);
            var pt = MapEntityHelper.RandomPointInRoom(map, barracks, new Random(44));
            return (pt.X, pt.Y, floor);
        }

        return (400f, 400f, SiteFloor.Middle);
    }

    /// <summary>
    /// Only MTF-type members who still hold the RecontainScp directive are ordered to move. The
    /// offset index advances only for them, so the members ordered to move get consecutive
    /// formation slots.
    /// </summary>
    private static void MoveOperativesToEntity(GameWorld world, MtfSquad squad, ScpMapEntity entity)
    {
        var offsetIndex = 0;
        foreach (var id in squad.OperativeIds)
        {
            var member = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (member == null || member.Type != PersonnelType.Mtf) continue;
            if (member.CassieDirective != CassieDirective.RecontainScp) continue;
            EntityPositionSystem.OrderStaffCassieMove(world, member, entity.PosX, entity.PosY, entity.Floor, offsetIndex++);
        }
    }

    /// <summary>
    /// Counts MTF operatives on the entity's floor within 84 units, comparing squared distances.
    /// For example, offsets of 60 and 58 give 3600 + 3364 = 6964, which is under 7056, so that
    /// operative is counted.
    /// </summary>
    private static int CountOperativesNear(GameWorld world, MtfSquad squad, ScpMapEntity entity)
    {
        return squad.OperativeIds.Count(id =>
        {
            var member = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (member == null || member.Type != PersonnelType.Mtf) return false;
            if (member.Floor != entity.Floor) return false;
            var dx = member.PosX - entity.PosX;
            var dy = member.PosY - entity.PosY;
            return dx * dx + dy * dy <= 84f * 84f;
        });
    }

    /// <summary>
    /// A null squad is accepted because Cancel passes the squad lookup result through without
    /// checking it.
    /// </summary>
    private static void ClearOperativeDirectives(GameWorld world, MtfSquad? squad)
    {
        if (squad == null) return;
        foreach (var id in squad.OperativeIds)
        {
            var member = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (member != null)
            {
                member.CassieDirective = CassieDirective.None;
                EntityPositionSystem.ReleaseSecurityToPatrol(member);
            }
        }
    }

    /// <summary>
    /// Each suppression lowers the site threat bonus by one and recalculates the site threat at
    /// once, then records the entity's trail position.
    /// </summary>
    private static void ApplyFieldSuppression(GameWorld world, ScpMapEntity entity, ScpDefinition scp)
    {
        world.SiteThreatBonus -= 1;
        SiteThreatSystem.Recalculate(world);
        entity.RecordTrailPosition();
    }

    /// <summary>
    /// A linear scan over roaming entities that skips excluded ids and unknown definitions. The
    /// strict comparison keeps the first entity found at a tied threat level, and starting from -1
    /// lets threat level 0 be chosen.
    /// </summary>
    private static (ScpMapEntity? Entity, ScpDefinition? Scp) PickHighestThreatLoose(
        GameWorld world,
        HashSet<string>? excludeScpIds = null)
    {
        ScpMapEntity? best = null;
        ScpDefinition? bestScp = null;
        var bestThreat = -1;
        foreach (var entity in ScpBreachQuery.GetRoamingEntities(world))
        {
            if (excludeScpIds?.Contains(entity.ScpDefinitionId) == true)
                continue;
            var scp = world.ScpRegistry.Get(entity.ScpDefinitionId);
            if (scp == null) continue;
            if (scp.ThreatLevel <= bestThreat) continue;
            bestThreat = scp.ThreatLevel;
            best = entity;
            bestScp = scp;
        }

        return (best, bestScp);
    }

    /// <summary>
    /// Per-tick rescue logic. It cancels when the squad, the retail event or the target room
    /// disappears. After staging, every tick reissues move orders and needs at least 2 operatives
    /// within range; the switch from Transit to Engagement broadcasts once, and an 8-second hold
    /// then leads to one roll.
    /// </summary>
    private static void UpdatePersonnelRescue(GameWorld world, ActiveMtfDeployment op, float deltaSeconds)
    {
        var squad = MtfHelper.GetSquad(world, op.SquadId);
        if (squad == null)
        {
            Cancel(world, op, "编队已不存在。");
            return;
        }

        // If the retail event ends before resolution, the mission is cancelled with no roll and no
        // readiness drain.
        if (!world.Scp3008Retail.Active)
        {
            Cancel(world, op, "搜救目标已不存在。");
            return;
        }

        var room = op.TargetRoomId != null
            ? world.FindStructure(op.TargetRoomId.Value)
            : null;
        if (room == null)
        {
            Cancel(world, op, "目标单元不存在。");
            return;
        }

        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        // The rescue point is recomputed each tick with the constant seed 50, so for an unchanged
        // room and map it comes out the same every tick.
        var rescuePoint = MapEntityHelper.RandomPointInRoom(map, room, new Random(50));

        if (op.Phase == MtfDeploymentPhase.Staging)
        {
            op.EntryDelayRemainingSeconds -= deltaSeconds;
            if (op.EntryDelayRemainingSeconds > 0f)
                return;
            op.Phase = MtfDeploymentPhase.Transit;
            MoveOperativesToPoint(world, squad, rescuePoint.X, rescuePoint.Y, floor);
            return;
        }

        MoveOperativesToPoint(world, squad, rescuePoint.X, rescuePoint.Y, floor);
        var nearby = CountOperativesNearPoint(world, squad, rescuePoint.X, rescuePoint.Y, floor);
        // With fewer than two operatives in range the hold timer pauses without resetting, and the
        // phase stays at Transit.
        if (nearby < 2)
            return;

        if (op.Phase == MtfDeploymentPhase.Transit)
        {
            op.Phase = MtfDeploymentPhase.Engagement;
            CassieAlertHelper.Broadcast(world,
                "MTF-ENTRY-02",
                Cassie.CassiePriority.Critical,
                "MTF rescue squads on scene.",
                "mtf:entry:02",
                cooldownMinutes: 360,
                holdSeconds: 5f);
        }

        op.HoldSeconds += deltaSeconds;
        if (op.HoldSeconds < 8f)
            return;

        var readiness = MtfHelper.GetSquadReadiness(world, squad);
        var scp = world.ScpRegistry.Get("scp-3008");
        // Without an SCP-3008 definition the specialty and loadout modifiers are dropped, leaving
        // only the Epsilon-11 bonus and the fatigue penalty.
        var specialBonus = scp != null
            ? MtfHelper.GetSpecialBonus(squad, scp, false)
            : 0f;
        if (squad.SpecialTaskForceId == "mtf.epsilon-11")
            specialBonus += 0.2f;
        if (scp != null)
            specialBonus += MtfEquipmentSystem.GetLoadoutModifier(world, squad, scp, false);
        specialBonus -= MtfFatigueSystem.GetSuccessPenalty(squad);

        // Example: 4 operatives, readiness 50 and no bonus give 0.45 + 0.24 + 0.2 = 0.89. The
        // result is clamped to the range 0.15–0.92.
        var chance = 0.45f + nearby * 0.06f + readiness / 250f + specialBonus;
        chance = Math.Clamp(chance, 0.15f, 0.92f);
        var rng = new Random((int)(world.GameMinute ^ op.DeploymentId.GetHashCode()));
        var success = rng.NextDouble() < chance;

        // Rescue does its own cleanup instead of calling Complete, so it sends no mail, no
        // coordinated broadcast and no recall-failure notification.
        ClearOperativeDirectives(world, squad);
        world.ActiveMtfDeployments.Remove(op);
        MtfHelper.DrainSquadReadiness(world, squad, success ? MtfBalance.PostMissionReadinessDrain : MtfBalance.FailedMissionReadinessDrain);
        MtfHelper.BeginRecovery(world, squad, MtfBalance.OnSiteRecoveryMinutes);
        MtfFatigueSystem.OnMissionCompleted(world, squad, success);

        // The retail system is told the outcome after the deployment has already been removed and
        // the squad has entered recovery.
        Scp3008InfiniteRetailSystem.CompleteRescue(world, success);
        world.AddEvent(
            "MTF 搜救",
            success
                ? $"{squad.Designation} 已完成 SCP-3008 人员搜救。"
                : $"{squad.Designation} SCP-3008 搜救受挫。",
            success ? GameEventSeverity.Info : GameEventSeverity.Warning);
    }

    /// <summary>
    /// Places operatives at the shared entry point 40 units apart, with the RecontainScp directive
    /// that MoveOperativesToPoint requires.
    /// </summary>
    private static void DeployOperativesToRoom(GameWorld world, MtfSquad squad, PlacedStructure room)
    {
        var deployPoint = FindDeploymentPoint(world);
        var offsetIndex = 0;
        foreach (var id in squad.OperativeIds)
        {
            var member = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (member == null) continue;
            member.CassieDirective = CassieDirective.RecontainScp;
            member.HasManualOrder = false;
            member.Floor = deployPoint.Floor;
            member.PosX = deployPoint.X + offsetIndex * 40f;
            member.PosY = deployPoint.Y;
            member.TargetX = member.PosX;
            member.TargetY = member.PosY;
            offsetIndex++;
        }
    }

    /// <summary>
    /// Works the same way as MoveOperativesToEntity but moves operatives toward a fixed point,
    /// giving formation slots only to eligible members.
    /// </summary>
    private static void MoveOperativesToPoint(GameWorld world, MtfSquad squad, float x, float y, SiteFloor floor)
    {
        var offsetIndex = 0;
        foreach (var id in squad.OperativeIds)
        {
            var member = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (member == null || member.Type != PersonnelType.Mtf) continue;
            if (member.CassieDirective != CassieDirective.RecontainScp) continue;
            EntityPositionSystem.OrderStaffCassieMove(world, member, x, y, floor, offsetIndex++);
        }
    }

    /// <summary>
    /// Uses a wider radius than the recall check: 112 units, compared as a squared distance of
    /// 12544.
    /// </summary>
    private static int CountOperativesNearPoint(GameWorld world, MtfSquad squad, float x, float y, SiteFloor floor)
    {
        return squad.OperativeIds.Count(id =>
        {
            var member = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (member == null || member.Type != PersonnelType.Mtf) return false;
            if (member.Floor != floor) return false;
            var dx = member.PosX - x;
            var dy = member.PosY - y;
            return dx * dx + dy * dy <= 112f * 112f;
        });
    }

    /// <summary>
    /// Any phase other than Staging and Transit, Engagement included, gets the third label.
    /// </summary>
    public static string GetPhaseLabel(MtfDeploymentPhase phase) => phase switch
    {
        MtfDeploymentPhase.Staging => "集结",
        MtfDeploymentPhase.Transit => "机动",
        _ => "接敌"
    };
}
