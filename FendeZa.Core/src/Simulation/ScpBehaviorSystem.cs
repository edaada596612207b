/*
 * Advances anomaly-driven hazards for one simulation step of deltaMinutes minutes. Each check
 * scans the site's rooms, reads the assigned SCP's behavior flags from the registry, and, when
 * that flag's conditions are unmet, rolls the shared Random against a per-minute rate to trigger a
 * breach or harm staff. Breach rolls go through BreachChance, which scales the base rate by the
 * step length and a chain of site-wide and room-specific multipliers, and then hand off to
 * ScpBreachRouter. Other checks directly change staff fatigue, mental state and medical status,
 * research points, the audit rating or the lockdown flag. Every check draws from the same rng, so
 * in a seeded run the order of calls in Update fixes which random numbers each check sees.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class ScpBehaviorSystem
{
    /// <summary>
    /// Runs the checks in a fixed order, so reordering them changes which rng draws each one
    /// consumes and a seeded run will diverge. Custom per-SCP handlers run last, after all built-in
    /// checks for the step.
    /// </summary>
    public static void Update(GameWorld world, Random rng, int deltaMinutes)
    {
        ApplyMoraleBoost(world);
        CheckBaselineEscapePressure(world, rng, deltaMinutes);
        CheckObservationBreaches(world, rng, deltaMinutes);
        CheckFaceSensitiveBreaches(world, rng, deltaMinutes);
        CheckInfectionSpread(world, rng, deltaMinutes);
        CheckNetworkIsolatedBreaches(world, rng, deltaMinutes);
        CheckCorrosiveHazardBreaches(world, rng, deltaMinutes);
        CheckIdentityTheftBreaches(world, rng, deltaMinutes);
        CheckMemeticHazards(world, rng, deltaMinutes);
        CheckAggressiveEntityBreaches(world, rng, deltaMinutes);
        CheckPlagueDoctorEffects(world, rng, deltaMinutes);
        CheckFireHazardBreaches(world, rng, deltaMinutes);
        RunCustomBehaviors(world, rng, deltaMinutes);
    }

    private static void ApplyMoraleBoost(GameWorld world)
    {
        // True when at least one powered room with Secure status holds an SCP flagged MoraleBoost.
        // Unpowered or non-Secure rooms do not count.
        bool hasMoraleBoost = world.GetAllRooms().Any(r =>
            !string.IsNullOrEmpty(r.AssignedScpId) &&
            r.Powered &&
            r.ContainmentStatus == ContainmentStatus.Secure &&
            GetScpBehavior(world, r.AssignedScpId).HasFlag(Containment.ScpBehaviorFlags.MoraleBoost));
        if (!hasMoraleBoost) return;

        foreach (StaffMember staff in world.Personnel)
        {
            // Adds a flat 0.06 per call, not scaled by deltaMinutes, capped at 100. One qualifying
            // room or several give the same increase.
            staff.Fatigue = Math.Min(100, staff.Fatigue + 0.06f);
        }
    }

    private static void CheckObservationBreaches(GameWorld world, Random rng, int deltaMinutes)
    {
        foreach (var placed in world.GetAllRooms())
        {
            // Skips empty rooms, unpowered rooms and rooms already in breach, so this check only
            // fires against powered, unbreached containment.
            if (string.IsNullOrEmpty(placed.AssignedScpId) || !placed.Powered ||
                placed.ContainmentStatus == ContainmentStatus.Breach)
            {
                continue;
            }

            var flags = GetScpBehavior(world, placed.AssignedScpId);
            if (!flags.HasFlag(Containment.ScpBehaviorFlags.RequiresObservation)) continue;
            // An installed measure that satisfies RequiresObservation removes the risk entirely,
            // before any observers are counted.
            if (IsMeasureSatisfying(world, placed, placed.AssignedScpId, Containment.ScpBehaviorFlags.RequiresObservation)) continue;

            int observers = ObservationStaffSystem.CountObserversForContainment(world, placed);
            // A single observer is enough to prevent the roll.
            if (observers >= 1) continue;

            // The base rate is 0.003 per minute, so deltaMinutes 10 with all multipliers at 1
            // gives 0.03, a 3% chance this step. The rotation and audit multipliers apply on top
            // of BreachChance's own chain.
            double chance = BreachChance(world, placed, placed.AssignedScpId, 0.003, deltaMinutes)
                * ObservationRotationSystem.GetObservationBreachMultiplier(world, placed, placed.AssignedScpId)
                * RandomCrises.RandomSecurityAuditSystem.GetObservationRiskMultiplier(world, placed.AssignedScpId);
            if (rng.NextDouble() < chance)
            {
                // Falls back to the raw id when the registry has no entry for it.
                string name = world.ScpRegistry.Get(placed.AssignedScpId)?.Name ?? placed.AssignedScpId;
                TriggerBehaviorBreach(world, placed, placed.AssignedScpId, $"{name} 因视线中断突破收容！");
            }
        }
    }

    private static void CheckFaceSensitiveBreaches(GameWorld world, Random rng, int deltaMinutes)
    {
        // Iterates observation rooms rather than containment rooms, because the risk comes from a
        // powered observation room linked to a FaceSensitive SCP's containment. A containment
        // linked from several powered observation rooms gets one roll per linked room.
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (room.DefinitionId != ObservationStaffSystem.ObservationRoomDefinitionId || !room.Powered) continue;
            var containment = ObservationStaffSystem.FindLinkedContainment(world, room, floor);
            if (containment is null || string.IsNullOrEmpty(containment.AssignedScpId)) continue;

            string scpId = containment.AssignedScpId;
            var flags = GetScpBehavior(world, scpId);
            if (!flags.HasFlag(Containment.ScpBehaviorFlags.FaceSensitive)) continue;
            if (IsMeasureSatisfying(world, containment, scpId, Containment.ScpBehaviorFlags.FaceSensitive)) continue;

            // Base rate of 0.002 per minute. No staff count prevents this roll; only a satisfying
            // measure does.
            double chance = BreachChance(world, containment, scpId, 0.002, deltaMinutes);
            if (rng.NextDouble() < chance)
            {
                string name = world.ScpRegistry.Get(scpId)?.Name ?? scpId;
                TriggerBehaviorBreach(world, containment, scpId, $"{name} 因观察室信息泄露触发突破！");
            }
        }

        // The rng draw comes first, so it is consumed every step even when no FaceSensitive SCP
        // exists. With deltaMinutes 10 the chance is 1%. The SCP's room only needs to be powered
        // here; its containment status is not checked.
        if (rng.NextDouble() < 0.001 * deltaMinutes && world.GetAllRooms().Any(r =>
            !string.IsNullOrEmpty(r.AssignedScpId) &&
            GetScpBehavior(world, r.AssignedScpId).HasFlag(Containment.ScpBehaviorFlags.FaceSensitive) &&
            r.Powered))
        {
            world.AddEvent("信息泄露", "员工误看敏感异常照片，C.A.S.S.I.E 已启动封锁。",
                GameEventSeverity.Critical, GameEventCategory.Unknown);
            // Sets the C.A.S.S.I.E lockdown flag directly; nothing in this method clears it.
            world.Cassie.IsLockdownActive = true;
            // The witness is the first non-evacuated, non-D-Class person in Personnel order, not a
            // random one. If there is none, the event and lockdown still happen.
            var witness = world.Personnel.FirstOrDefault(p => !p.Evacuated && p.Type != PersonnelType.DClass);
            if (witness is not null) Scp096WitnessChainSystem.RegisterMediaWitness(world, witness);
        }
    }

    private static void CheckInfectionSpread(
        GameWorld world,
        Random rng,
        int deltaMinutes)
    {
        // Per-minute base chance of one cross-contamination event, scaled by the combined hazard
        // multiplier.
        const double baseSpreadChance = 0.0005;

        // Biological SCPs next to corridors lacking a bio-seal raise cross-contamination pressure on staff.
        foreach (var (room, _) in world.GetAllRoomsWithFloor())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId) ||
                room.ContainmentStatus == ContainmentStatus.Breach)
            {
                continue;
            }
            var scpForHazard = world.ScpRegistry.Get(room.AssignedScpId);
            if (scpForHazard is null || !scpForHazard.RequiresBioSealedAdjacency) continue;

            // Product of the corridor, paired-containment and infection multipliers, e.g. 1.5 × 1
            // × 1 = 1.5.
            float multiplier = BioSealedCorridorSystem.GetCrossContaminationMultiplier(
                world, room, scpForHazard.Id)
                * ContainmentCrossContaminationSystem.GetPairMultiplier(
                    world, room, scpForHazard.Id)
                * FleshCult.FleshHelper.GetInfectionMultiplier(world, scpForHazard.Id);
            // A combined multiplier of 1 or less means no extra pressure, so no roll is made.
            if (multiplier <= 1f) continue;
            // With multiplier 1.5 and deltaMinutes 10, the chance is 0.0005 × 1.5 × 10 = 0.0075.
            if (rng.NextDouble() >= baseSpreadChance * multiplier * deltaMinutes) continue;

            foreach (StaffMember staff in world.Personnel.Where(p =>
                p.Type != PersonnelType.Medic && !p.Evacuated))
            {
                // The loss scales with the multiplier, so 1.5 removes 30 points, floored at 0.
                // Anyone left below 40 is moved to Medical; medics and evacuated staff are spared.
                staff.MentalState = Math.Max(0f, staff.MentalState - 20f * multiplier);
                if (staff.MentalState < 40f)
                {
                    staff.State = PersonnelState.Medical;
                }
            }

            world.AddEvent("交叉污染",
                $"{scpForHazard.Name} 邻近走廊缺少生物密封层，站内人员精神压力上升。",
                GameEventSeverity.Warning, GameEventCategory.Unknown);
            // Stops after the first room that fires, so at most one cross-contamination event is
            // applied per step.
            break;
        }

        // Unlike the loop above, this needs a room actually in Breach whose SCP carries
        // InfectionRisk or CrystallizationRisk. One such room is enough.
        bool hasActiveHazard = world.GetAllRooms().Any(r =>
            !string.IsNullOrEmpty(r.AssignedScpId) &&
            (GetScpBehavior(world, r.AssignedScpId).HasFlag(Containment.ScpBehaviorFlags.InfectionRisk) ||
             GetScpBehavior(world, r.AssignedScpId).HasFlag(Containment.ScpBehaviorFlags.CrystallizationRisk)) &&
            r.ContainmentStatus == ContainmentStatus.Breach);
        if (!hasActiveHazard) return;

        foreach (StaffMember staff in world.Personnel.Where(p => p.Type != PersonnelType.Medic))
        {
            // Each non-medic rolls independently, evacuated staff included. With deltaMinutes 10,
            // each has a 1% chance of losing 20 mental and being sent to Medical whatever value
            // remains.
            if (rng.NextDouble() >= 0.001 * deltaMinutes) continue;
            staff.MentalState = Math.Max(0f, staff.MentalState - 20f);
            staff.State = PersonnelState.Medical;
        }
    }

    private static void CheckNetworkIsolatedBreaches(GameWorld world, Random rng, int deltaMinutes)
    {
        foreach (var placed in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(placed.AssignedScpId) || !placed.Powered ||
                placed.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var flags = GetScpBehavior(world, placed.AssignedScpId);
            if (!flags.HasFlag(Containment.ScpBehaviorFlags.NetworkIsolated)) continue;
            if (IsMeasureSatisfying(world, placed, placed.AssignedScpId, Containment.ScpBehaviorFlags.NetworkIsolated)) continue;

            // One engineer within 200 units on the room's floor prevents both the EMP roll and the
            // breach roll below.
            int engineers = CountStaffNear(world, placed, PersonnelType.Engineer);
            if (engineers >= 1) continue;

            // For scp-079 only, the EMP roll is independent of the breach roll, and both can fire
            // in the same step. At 0.08 per minute the chance is certain at 13 minutes or more,
            // since 0.08 × 13 exceeds 1.
            if (placed.AssignedScpId == "scp-079" && rng.NextDouble() < 0.08 * deltaMinutes)
            {
                EmpAftermathSystem.TriggerFromScp079(world, placed, EmpAftermathSystem.FindFloor(world, placed));
            }

            if (rng.NextDouble() < BreachChance(world, placed, placed.AssignedScpId, 0.0025, deltaMinutes))
            {
                string name = world.ScpRegistry.Get(placed.AssignedScpId)?.Name ?? placed.AssignedScpId;
                TriggerBehaviorBreach(world, placed, placed.AssignedScpId, $"{name} 因网络隔离失效突破收容！");
            }
        }
    }

    private static void CheckCorrosiveHazardBreaches(GameWorld world, Random rng, int deltaMinutes)
    {
        foreach (var placed in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(placed.AssignedScpId) || !placed.Powered ||
                placed.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var flags = GetScpBehavior(world, placed.AssignedScpId);
            if (!flags.HasFlag(Containment.ScpBehaviorFlags.CorrosiveHazard)) continue;

            // The registry entry supplies RequiredContainmentLevel; an SCP missing from the
            // registry is skipped.
            var scp = world.ScpRegistry.Get(placed.AssignedScpId);
            if (scp is null) continue;

            var def = world.RoomRegistry.GetRoom(placed.DefinitionId);
            // Breach risk applies only when the room's containment level is at or below the SCP's
            // required level. A room rated above it, or with no known definition, is skipped.
            if (def is null || def.ContainmentLevel > scp.RequiredContainmentLevel) continue;

            double chance = BreachChance(world, placed, placed.AssignedScpId, 0.002, deltaMinutes);
            if (rng.NextDouble() < chance)
            {
                TriggerBehaviorBreach(world, placed, placed.AssignedScpId, $"{scp.Name} 腐蚀收容结构并突破收容！");
            }
        }
    }

    private static void CheckIdentityTheftBreaches(GameWorld world, Random rng, int deltaMinutes)
    {
        foreach (var placed in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(placed.AssignedScpId) || !placed.Powered ||
                placed.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var flags = GetScpBehavior(world, placed.AssignedScpId);
            if (!flags.HasFlag(Containment.ScpBehaviorFlags.IdentityTheftRisk)) continue;

            // Counts every non-Security person within 200 units on the same floor, D-Class
            // included, so any such person near the room enables the roll.
            int civilians = CountCiviliansNear(world, placed);
            if (civilians == 0) continue;

            if (rng.NextDouble() < BreachChance(world, placed, placed.AssignedScpId, 0.002, deltaMinutes))
            {
                string name = world.ScpRegistry.Get(placed.AssignedScpId)?.Name ?? placed.AssignedScpId;
                TriggerBehaviorBreach(world, placed, placed.AssignedScpId, $"{name} 因身份伪装渗透突破收容！");
            }
        }
    }

    private static void CheckMemeticHazards(GameWorld world, Random rng, int deltaMinutes)
    {
        bool hasMemeticHazard = world.GetAllRooms().Any(r =>
            !string.IsNullOrEmpty(r.AssignedScpId) &&
            r.Powered &&
            r.ContainmentStatus != ContainmentStatus.Breach &&
            GetScpBehavior(world, r.AssignedScpId).HasFlag(Containment.ScpBehaviorFlags.MemeticHazard) &&
            world.ScpRegistry.Get(r.AssignedScpId)?.RequiresMemeticRoom != true);

        if (!hasMemeticHazard) return;
        // The roll needs at least one scientist on staff; an empty Personnel list also returns
        // here.
        if (world.Personnel.All(p => p.Type != PersonnelType.Scientist)) return;

        // One site-wide roll per step, not one per room; deltaMinutes 10 gives 0.8%.
        if (rng.NextDouble() >= 0.0008 * deltaMinutes) return;

        // Psychological resilience mitigates the cognitive penalty.
        int resilientCount = world.Personnel.Count(p =>
            p.Type == PersonnelType.Scientist && p.MemeticResistanceTier != 0);
        float mitigation = resilientCount > 0 ? 0.7f : 1.0f;
        // The cast truncates, so the unmitigated loss is 8 and the mitigated loss is (int)5.6 = 5.
        // Research points never go below 0.
        int researchLoss = (int)(8f * mitigation);

        world.ResearchPoints = Math.Max(0, world.ResearchPoints - researchLoss);

        // Only the unmitigated case lowers the audit rating and posts an event. With any resilient
        // scientist, the research loss happens without an event.
        if (mitigation >= 1f)
        {
            AuditSystem.AdjustRating(world, -2, "模因危害影响研究人员认知");
            world.AddEvent("模因危害", "研究人员报告认知干扰，研究进度受损。",
                GameEventSeverity.Warning, GameEventCategory.Unknown);
        }
    }

    private static void CheckAggressiveEntityBreaches(GameWorld world, Random rng, int deltaMinutes)
    {
        foreach (var placed in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(placed.AssignedScpId) || !placed.Powered ||
                placed.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var flags = GetScpBehavior(world, placed.AssignedScpId);
            if (!flags.HasFlag(Containment.ScpBehaviorFlags.AggressiveEntity)) continue;

            var scp = world.ScpRegistry.Get(placed.AssignedScpId);
            if (scp is null) continue;

            int security = CountStaffNear(world, placed, PersonnelType.Security);
            // Integer division sets the security quota: ThreatLevel 5 needs 2 guards, 7 needs 3,
            // and 0 or 1 still needs 1.
            if (security >= Math.Max(1, scp.ThreatLevel / 2)) continue;

            double baseRate = 0.0025;
            if (placed.AssignedScpId == "scp-076")
            {
                // Only scp-076 has its base rate scaled by its sarcophagus state before
                // BreachChance applies.
                baseRate *= Scp076SarcophagusSystem.GetBreachChanceMultiplier(world, placed);
            }

            if (rng.NextDouble() < BreachChance(world, placed, placed.AssignedScpId, baseRate, deltaMinutes))
            {
                TriggerBehaviorBreach(world, placed, placed.AssignedScpId, $"{scp.Name} 因安保力量不足突破收容！");
            }
        }
    }

    private static void CheckPlagueDoctorEffects(GameWorld world, Random rng, int deltaMinutes)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId)) continue;
            if (!GetScpBehavior(world, room.AssignedScpId).HasFlag(Containment.ScpBehaviorFlags.PlagueDoctor)) continue;
            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp is null) continue;

            // A breached entry affects D-Class within 220 units whether or not the room is
            // powered, each rolling 0.003 per minute. The loop then moves on without applying the
            // secure-room effect.
            if (room.ContainmentStatus == ContainmentStatus.Breach)
            {
                // Breached Doctor affects D-Class personnel near him.
                foreach (var dClass in world.Personnel.Where(p => p.Type == PersonnelType.DClass))
                {
                    // DistanceToRoom measures planar distance from the person's position to the
                    // room centre on the room's floor map.
                    if (DistanceToRoom(world, dClass, room) > 220f) continue;
                    if (rng.NextDouble() >= 0.003 * deltaMinutes) continue;
                    dClass.State = PersonnelState.Medical;
                    dClass.MentalState = Math.Max(0f, dClass.MentalState - 25f);
                }
                continue;
            }

            // The contact effect needs a powered room whose status is exactly Secure, so other
            // non-breach statuses are excluded.
            if (!room.Powered || room.ContainmentStatus != ContainmentStatus.Secure) continue;
            if (rng.NextDouble() >= 0.001 * deltaMinutes) continue;

            // Picks one random D-Class within 180 units by shuffling with rng. With none in range,
            // nothing happens after the roll.
            var target = world.Personnel
                .Where(p => p.Type == PersonnelType.DClass && DistanceToRoom(world, p, room) < 180f)
                .OrderBy(_ => rng.Next())
                .FirstOrDefault();
            if (target is null) continue;

            target.State = PersonnelState.Medical;
            world.AddEvent("异常接触",
                $"{target.Name} 在 {scp.Name} 收容区出现异常生理反应。",
                GameEventSeverity.Warning, GameEventCategory.Unknown);
        }
    }

    private static void CheckFireHazardBreaches(GameWorld world, Random rng, int deltaMinutes)
    {
        // Computed once per step for all rooms: any shortfall of generated power against consumed
        // power raises the base rate.
        bool powerLimited = world.PowerGenerated < world.PowerConsumed;
        foreach (var placed in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(placed.AssignedScpId) || !placed.Powered ||
                placed.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var flags = GetScpBehavior(world, placed.AssignedScpId);
            if (!flags.HasFlag(Containment.ScpBehaviorFlags.FireHazard)) continue;

            // The rate is 0.0035 or 0.0015 per minute, so deltaMinutes 10 gives 0.035 or 0.015
            // before multipliers.
            double rate = powerLimited ? 0.0035 : 0.0015; // Higher risk when power limited

            if (rng.NextDouble() < BreachChance(world, placed, placed.AssignedScpId, rate, deltaMinutes))
            {
                string name = world.ScpRegistry.Get(placed.AssignedScpId)?.Name ?? placed.AssignedScpId;
                TriggerBehaviorBreach(world, placed, placed.AssignedScpId, $"{name} 因温控失效突破收容！");
            }
        }
    }

    // SCPs without specialized containment rules exert a sustained escape pressure scaled by threat level.
    private static void CheckBaselineEscapePressure(GameWorld world, Random rng, int deltaMinutes)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId) || !room.Powered ||
                room.ContainmentStatus == ContainmentStatus.Breach)
                continue;

            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp is null) continue;
            // SCPs whose flags count as specialized rules, or whose breach semantics do not use
            // baseline escape, get no roll here.
            if (ScpBreachRiskSummary.HasSpecializedContainmentRules(scp.BehaviorFlags)) continue;
            if (!ScpBreachSemantics.UsesBaselineEscape(scp)) continue;

            // Scales linearly with threat: ThreatLevel 5 and deltaMinutes 10 give 0.00008 × 5 × 10
            // = 0.004 before multipliers, and ThreatLevel 0 gives no risk.
            double rate = 0.00008 * scp.ThreatLevel;
            if (rng.NextDouble() >= BreachChance(world, room, scp.Id, rate, deltaMinutes)) continue;

            TriggerBehaviorBreach(world, room, scp.Id, $"{scp.Name} 持续尝试突破收容，最终挣脱约束！");
        }
    }

    private static bool IsMeasureSatisfying(
        GameWorld world,
        Build.PlacedStructure room,
        string scpId,
        Containment.ScpBehaviorFlags flag)
    {
        // Asks the measure helper which behavior flags the room's installed measures satisfy for
        // this SCP, then tests the requested one.
        var satisfied = Containment.ContainmentMeasureHelper.GetSatisfiedFlags(world, room, scpId);
        return satisfied.HasFlag(flag);
    }

    private static void RunCustomBehaviors(GameWorld world, Random rng, int deltaMinutes)
    {
        foreach (var room in world.GetAllRooms())
        {
            // Runs for every room with an assigned SCP regardless of power or breach status. Ids
            // without a registered handler are skipped by the null-conditional call.
            if (string.IsNullOrEmpty(room.AssignedScpId)) continue;
            var handler = world.ScpBehaviors.Get(room.AssignedScpId);
            handler?.OnTick(world, room, rng, deltaMinutes);
        }
    }

    private static int CountStaffNear(GameWorld world, Build.PlacedStructure room, PersonnelType type)
    {
        // Counts personnel of the given type on the room's floor within 200 map units of the room
        // centre.
        var floor = world.GetStructureFloor(room.InstanceId);
        var center = World.MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        return world.Personnel.Count(p =>
            p.Type == type && p.Floor == floor &&
            Distance(p.PosX, p.PosY, center.X, center.Y) < 200f);
    }

    private static int CountCiviliansNear(GameWorld world, Build.PlacedStructure room)
    {
        // Here a civilian is any non-Security person, including D-Class and scientists, within 200
        // units on the same floor.
        var floor = world.GetStructureFloor(room.InstanceId);
        var center = World.MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        return world.Personnel.Count(p =>
            p.Type != PersonnelType.Security && p.Floor == floor &&
            Distance(p.PosX, p.PosY, center.X, center.Y) < 200f);
    }

    private static float DistanceToRoom(GameWorld world, StaffMember person, Build.PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var center = World.MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        return Distance(person.PosX, person.PosY, center.X, center.Y);
    }

    private static void TriggerBehaviorBreach(GameWorld world, Build.PlacedStructure room, string scpId, string message)
    {
        // Every breach raised by these checks passes through here to ScpBreachRouter along with
        // its message.
        ScpBreachRouter.TriggerBreach(world, room, scpId, message);
    }

    private static Containment.ScpBehaviorFlags GetScpBehavior(GameWorld world, string? scpId)
    {
        // Null or empty ids and ids missing from the registry both yield None, so every HasFlag
        // test on them is false.
        if (string.IsNullOrEmpty(scpId)) return Containment.ScpBehaviorFlags.None;
        return world.ScpRegistry.Get(scpId)?.BehaviorFlags ?? Containment.ScpBehaviorFlags.None;
    }

    private static double BreachChance(GameWorld world, Build.PlacedStructure room, string scpId, double rate, int deltaMinutes)
    {
        // Any person on observation duty for this room with low mental state adds 20%; several
        // such people still give 1.2.
        bool lowMoraleCaretaker = world.Personnel.Any(p =>
            p.ObservationDutyRoomId == room.InstanceId && PersonnelVitalsSystem.IsLowMental(p));
        double caretakerMult = lowMoraleCaretaker ? 1.2 : 1.0;

        // The result is linear in rate and deltaMinutes times every multiplier, with no clamp. A
        // product of 1 or more makes the breach certain, because NextDouble is always below 1.
        return rate * deltaMinutes * AuditSystem.GetContainmentRiskMultiplier(world)
            * ZoneDensitySystem.GetDensityMultiplier(world, room, scpId)
            * Containment.ContainmentMeasureHelper.GetProtocolRiskMultiplier(world, room, scpId)
            * SectorCertificationSystem.GetBreachRiskMultiplier(world, room, world.Site.GetStructureFloor(room))
            * AcousticDampeningSystem.GetSonicPerceptionMultiplier(world, room, scpId)
            * ConstructionNoiseSystem.GetNoiseBreachMultiplier(world, room, scpId)
            * ShiftScheduleSystem.GetObservationMistakeMultiplier(world)
            * DClassTestScheduleSystem.GetBreachRiskMultiplier(world, scpId)
            * Scp178GogglesSystem.GetBreachRiskMultiplier(world, scpId)
            * Scp066SafeDistanceSystem.GetBreachRiskMultiplier(world, room)
            * Scp035HostRotationSystem.GetBreachRiskMultiplier(world, room)
            * Scp3199EggScanSystem.GetBreachRiskMultiplier(world, room)
            * Scp682ExecutionLogSystem.GetGlobalBreachMultiplier(world)
            * ScpRecontainFailureSystem.GetBreachChanceMultiplier(world, scpId)
            * TempContainmentDegradationSystem.GetBreachRiskMultiplier(room, world.GameMinute)
            * caretakerMult;
    }

    private static float Distance(float ax, float ay, float bx, float by)
    {
        // Plain Euclidean distance in map coordinates.
        float dx = ax - bx;
        float dy = ay - by;
        return MathF.Sqrt((dx * dx) + (dy * dy));
    }
}
