/*
 * Routes a containment breach to one of five handlers, chosen by the SCP's resolved breach mode.
 * Each handler marks the room as breached, records a failure kind and applies effects specific to
 * that SCP. Each then calls FinalizeBreach, which posts the event, sends mail, deducts the balance
 * penalty and notifies the other simulation systems. Only entity breaches release loose entities
 * and clear the room's assignment; the other modes leave the SCP assigned and record its failure
 * kind on the room. Each tutorial mail is added at most once per world, because every handler
 * first checks for an existing mail with that id prefix.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class ScpBreachRouter
{
    public static void TriggerBreach(GameWorld world, PlacedStructure room, string scpId, string message)
    {
        // Skips the call when this same SCP's room is already breached with a non-None failure
        // kind, meaning an in-place, memetic, network or possession failure is already running.
        // Entity breaches store None, so they pass this check and rely on TriggerEntityBreach's
        // own guard.
        if (room.ContainmentStatus == ContainmentStatus.Breach
            && !string.IsNullOrEmpty(room.AssignedScpId)
            && room.AssignedScpId == scpId
            && room.ObjectFailureKind != ObjectFailureKind.None)
            return;

        var scp = world.ScpRegistry.Get(scpId);
        // An unknown id returns before any room state changes.
        if (scp == null) return;

        var mode = ScpBreachSemantics.ResolveBreachMode(scp);
        // A mode without a case here leaves the room untouched.
        switch (mode)
        {
            case BreachMode.InPlaceFailure:
                TriggerInPlaceFailure(world, room, scpId, scp, message);
                break;
            case BreachMode.MemeticEscalation:
                TriggerMemeticBreach(world, room, scpId, scp, message);
                break;
            case BreachMode.NetworkInfiltration:
                TriggerNetworkBreach(world, room, scpId, scp, message);
                break;
            case BreachMode.HostPossession:
                TriggerHostPossessionBreach(world, room, scpId, scp, message);
                break;
            case BreachMode.EntityRoaming:
                TriggerEntityBreach(world, room, scpId, scp, message);
                break;
        }
    }

    /// <summary>
    /// Returns on any existing breach, so a repeated trigger never spawns a second loose copy.
    /// Setting the failure kind to None marks the breach as a roaming one rather than an object
    /// failure.
    /// </summary>
    private static void TriggerEntityBreach(GameWorld world, PlacedStructure room, string scpId, Containment.ScpDefinition scp, string message)
    {
        if (room.ContainmentStatus == ContainmentStatus.Breach)
            return;

        room.HadBreachHistory = true;
        room.ContainmentStatus = ContainmentStatus.Breach;
        room.ObjectFailureKind = ObjectFailureKind.None;

        // SCP-610 takes its own path: no loose entity is spawned and no movement or drill hooks
        // run; its spread system handles the breach. It still pays the standard 25000 penalty and
        // clears the assignment.
        if (scpId == "scp-610")
        {
            Scp610FleshSpreadSystem.OnBreach(world, room);
            FinalizeBreach(world, room, scpId, scp, message, true, 25000, "收容失效");
            SendEntityBreachTutorialMail(world);
            return;
        }

        if (scpId == "scp-076")
            Scp076SarcophagusSystem.OnBreach(world, room);
        if (scpId == "scp-457")
            Scp457FireSpreadSystem.OnBreach(world, room);

        // The spawn happens before the query below, so the new entity is part of the loose set
        // passed to the movement hooks.
        EntityPositionSystem.SpawnLooseScp(world, scpId, room);

        if (scpId == "scp-049")
            Scp049HordeSystem.OnBreach(world, room);

        // The snapshot also picks up entities of this definition that were already loose. Because
        // ToList fixes the list first, the loop stays valid even if a hook changes
        // world.ScpEntities.
        var looseEntities = world.ScpEntities.Where(e => e.ScpDefinitionId == scpId && e.IsLoose).ToList();
        foreach (var looseEntity in looseEntities)
            ScpMovementSystem.OnLooseAfterBreach(world, looseEntity, scp, message);

        // The readiness drill is told only if at least one loose entity exists; for example, a
        // failed spawn produces no notification.
        if (looseEntities.Count > 0)
            BreachSimulationDrillSystem.OnEntityBreachDuringReadiness(world, scp.Name);

        // clearAssignment is true here, so the room stops holding the SCP once it roams.
        FinalizeBreach(world, room, scpId, scp, message, true, 25000, "收容失效");
        SendEntityBreachTutorialMail(world);
    }

    /// <summary>
    /// Only an existing breach with a non-None kind blocks this path. A room left in an entity
    /// breach (kind None) can still be converted into an object failure.
    /// </summary>
    private static void TriggerInPlaceFailure(GameWorld world, PlacedStructure room, string scpId, Containment.ScpDefinition scp, string message)
    {
        if (room.ContainmentStatus == ContainmentStatus.Breach && room.ObjectFailureKind != ObjectFailureKind.None)
            return;

        room.HadBreachHistory = true;
        room.ContainmentStatus = ContainmentStatus.Breach;
        // ApplyInPlaceFailureEffects may overwrite this kind: the wearer and infection helpers set
        // their own values. GetFailurePresentation reads room.ObjectFailureKind after the effects
        // have run, so the title and penalty follow the final kind.
        room.ObjectFailureKind = ResolveFailureKind(scp, message);

        ApplyInPlaceFailureEffects(world, room, scp);
        // The penalty comes from the kind. For example, scp-500 resolves to Theft, which costs
        // 15000, while scp-409 resolves to CrystallizationZone, which costs 35000.
        var (title, body, penalty) = GetFailurePresentation(scp, room.ObjectFailureKind, message);

        // clearAssignment is false because the object stays in its unit; the presentation body
        // replaces the caller's message.
        FinalizeBreach(world, room, scpId, scp, body, false, penalty, title);
        SendObjectFailureTutorialMail(world);
    }

    /// <summary>
    /// A stationary memetic SCP is reported through the presentation table (28000 penalty) and
    /// triggers the object-failure tutorial. A moving one uses a fixed text, a 30000 penalty and no
    /// tutorial mail.
    /// </summary>
    private static void TriggerMemeticBreach(GameWorld world, PlacedStructure room, string scpId, Containment.ScpDefinition scp, string message)
    {
        if (scp.MovementKind == Containment.ScpMovementKind.Stationary)
        {
            room.HadBreachHistory = true;
            room.ContainmentStatus = ContainmentStatus.Breach;
            room.ObjectFailureKind = ObjectFailureKind.MemeticEscalation;
            MemeticContainmentSystem.TriggerMemeticBreach(world, room, scp);
            MemeticBreachEscalationSystem.BeginEscalation(world, room, scp);
            var (title, body, penalty) = GetFailurePresentation(scp, ObjectFailureKind.MemeticEscalation, message);
            FinalizeBreach(world, room, scpId, scp, body, false, penalty, "模因收容失效");
            SendObjectFailureTutorialMail(world);
            return;
        }

        // On this branch the memetic systems run before the room's status and kind are updated, so
        // they still see the room's earlier state.
        MemeticContainmentSystem.TriggerMemeticBreach(world, room, scp);
        MemeticBreachEscalationSystem.BeginEscalation(world, room, scp);
        room.HadBreachHistory = true;
        room.ContainmentStatus = ContainmentStatus.Breach;
        room.ObjectFailureKind = ObjectFailureKind.MemeticEscalation;
        FinalizeBreach(world, room, scpId, scp, scp.Name + " 模因危害升级，全站认知受损。", false, 30000, "模因收容失效");
    }

    /// <summary>
    /// This handler has no guard of its own. Repeats are blocked by TriggerBreach only while the
    /// room is still assigned to this SCP with the NetworkInfiltration kind.
    /// </summary>
    private static void TriggerNetworkBreach(GameWorld world, PlacedStructure room, string scpId, Containment.ScpDefinition scp, string message)
    {
        room.HadBreachHistory = true;
        room.ContainmentStatus = ContainmentStatus.Breach;
        room.ObjectFailureKind = ObjectFailureKind.NetworkInfiltration;
        // The floor is looked up first so the EMP aftermath is scoped to the breached room's
        // floor.
        var floor = EmpAftermathSystem.FindFloor(world, room);
        EmpAftermathSystem.TriggerFromScp079(world, room, floor);
        var networkBody = scp.Name + " 突破网络隔离，站点系统渗透中。";
        FinalizeBreach(world, room, scpId, scp, networkBody, false, 35000, "系统渗透");
        SendObjectFailureTutorialMail(world);
    }

    private static void TriggerHostPossessionBreach(GameWorld world, PlacedStructure room, string scpId, Containment.ScpDefinition scp, string message)
    {
        room.HadBreachHistory = true;
        room.ContainmentStatus = ContainmentStatus.Breach;
        room.ObjectFailureKind = ObjectFailureKind.HostPossession;
        // The host is the nearest person on the room's floor who has not been evacuated; there may
        // be none.
        var host = PickPersonNearRoom(world, room);
        if (host != null)
        {
            host.PossessedBy035 = true;
            // The 40-point loss is clamped at zero; for example, 30 becomes 0 rather than -10.
            host.MentalState = Math.Max(0, host.MentalState - 40);
            world.AddEvent("宿主转化", host.Name + " 疑似被 " + scp.Name + " 操控，须立即隔离。",
                GameEventSeverity.Critical);
        }

        // The body names the host when one was found; otherwise it reports the event in general
        // terms.
        var body = host != null
            ? scp.Name + " 突破收容，" + host.Name + " 成为宿主。"
            : scp.Name + " 突破收容，面具宿主转化事件已触发。";
        FinalizeBreach(world, room, scpId, scp, body, false, 40000, "收容失效");
        SendObjectFailureTutorialMail(world);
    }

    /// <summary>
    /// Applies extra effects keyed by SCP id. Ids with no case here, such as scp-012 or scp-1609,
    /// get only the failure kind and presentation from the tables below.
    /// </summary>
    private static void ApplyInPlaceFailureEffects(GameWorld world, PlacedStructure room, Containment.ScpDefinition scp)
    {
        switch (scp.Id)
        {
            case "scp-500":
                world.Logistics.Scp500InventoryCompromised = true;
                // The three-pill loss is clamped at zero; for example, 2 remaining pills become 0.
                world.Logistics.Scp500RemainingPills = Math.Max(0, world.Logistics.Scp500RemainingPills - 3);
                break;
            case "scp-294":
                Apply294LeakZone(world, room);
                break;
            case "scp-914":
                world.Logistics.Scp914OutputSuspended = true;
                break;
            case "scp-178":
                ApplyWearerRogue(world, room, scp);
                break;
            case "scp-008":
                ApplyInfectionZone(world, room, scp);
                break;
            case "scp-409":
                Scp409CrystallizationSystem.OnBreach(world, room);
                break;
            case "scp-066":
                ApplyHearingDamage(world, room, scp);
                break;
            case "scp-127":
                Scp127CheckoutSystem.OnObjectRecovery(world);
                break;
            case "scp-217":
                Scp217ClockworkSystem.OnBreach(world, room);
                break;
            case "scp-261":
                world.Scp261.PendingProduct = null;
                break;
            case "scp-207":
                Scp207ColaSystem.OnObjectRecovery(world);
                break;
            case "scp-572":
                ApplyWearerRogue(world, room, scp);
                break;
            case "scp-1162":
                world.Scp1162.UnvaultedIncidentCount++;
                break;
            case "scp-198":
                // Every person on site who has not been evacuated loses 15 mental state, whatever
                // their floor.
                foreach (var person in world.Personnel.Where(p => !p.Evacuated))
                    person.MentalState = Math.Max(0, person.MentalState - 15);
                break;
            case "scp-1875":
                foreach (var person in world.Personnel.Where(p => p.Type == PersonnelType.Security && !p.Evacuated))
                    person.MentalState = Math.Max(0, person.MentalState - 30);
                break;
            case "scp-220":
                Scp220GasLampSystem.OnObjectRecovery(world);
                break;
            case "scp-109":
                world.Scp109.SupplementPaused = true;
                world.Scp109.SupplementEnabled = false;
                break;
            case "scp-102":
                // The trapped id list is copied first. Trapped people are then flagged as
                // evacuated, and ids that no longer match any person are skipped.
                foreach (var personId in world.Scp102.TrappedPersonIds.ToList())
                {
                    var p = world.Personnel.FirstOrDefault(x => x.Id == personId);
                    if (p != null) p.Evacuated = true;
                }
                break;
            case "scp-423":
                world.Scp423.CurrentHost = Scp423HostLocation.External;
                EthicsSystem.OpenMemeticComplianceCase(world, "scp-423");
                break;
            case "scp-135":
                world.Scp135.ZoneDebuffActive = true;
                break;
            case "scp-398":
                world.Scp398.SilverLockActive = false;
                foreach (var person in world.Personnel.Where(p => !p.Evacuated))
                    person.MentalState = Math.Max(0, person.MentalState - 5);
                break;
        }
    }

    /// <summary>
    /// Cuts power to the source room. Each other room on the same floor within Manhattan grid
    /// distance 3 then has an independent 35% chance of losing power too.
    /// </summary>
    private static void Apply294LeakZone(GameWorld world, PlacedStructure room)
    {
        room.Powered = false;
        foreach (var (other, _) in world.GetAllRoomsWithFloor())
        {
            if (other.InstanceId == room.InstanceId) continue;
            if (world.GetStructureFloor(other.InstanceId) != world.GetStructureFloor(room.InstanceId)) continue;
            // A room at grid distance 4 is skipped; one at distance 3 gets the random roll.
            if (RoomProximityHelper.ManhattanGridDistance(room, other) > 3) continue;
            if (Random.Shared.NextDouble() < 0.35) other.Powered = false;
        }
    }

    /// <summary>
    /// Used for both scp-178 and scp-572. The wearer is chosen in order: the active goggles wearer,
    /// then the nearest person on the floor, then the first D-Class who has not been evacuated. If
    /// all three are null, only the failure kind changes.
    /// </summary>
    private static void ApplyWearerRogue(GameWorld world, PlacedStructure room, Containment.ScpDefinition scp)
    {
        room.ObjectFailureKind = ObjectFailureKind.WearerRogue;
        var wearer = Scp178GogglesSystem.GetActiveWearer(world)
                     ?? PickPersonNearRoom(world, room)
                     ?? world.Personnel.FirstOrDefault(p => p.Type == PersonnelType.DClass && !p.Evacuated);
        if (wearer == null) return;
        wearer.ViolentEpisode = true;
        wearer.MentalState = Math.Max(0, wearer.MentalState - 35);
        wearer.State = PersonnelState.Medical;
    }

    /// <summary>
    /// Affects everyone on the whole site who is not a medic and has not been evacuated. Each loses
    /// 15 mental state, and anyone who drops below 50 is sent to Medical. For example, 60 becomes
    /// 45 and goes to Medical, while 70 becomes 55 and does not.
    /// </summary>
    private static void ApplyInfectionZone(GameWorld world, PlacedStructure room, Containment.ScpDefinition scp)
    {
        room.ObjectFailureKind = ObjectFailureKind.InfectionZone;
        foreach (var person in world.Personnel.Where(p => p.Type != PersonnelType.Medic && !p.Evacuated))
        {
            person.MentalState = Math.Max(0, person.MentalState - 15);
            if (person.MentalState < 50)
                person.State = PersonnelState.Medical;
        }
    }

    /// <summary>
    /// Only people on the room's floor within 300 units of the room's center lose 20 mental state.
    /// </summary>
    private static void ApplyHearingDamage(GameWorld world, PlacedStructure room, Containment.ScpDefinition scp)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        var center = World.MapEntityHelper.RoomCenter(map, room);

        foreach (var person in world.Personnel.Where(p => p.Floor == floor && !p.Evacuated))
        {
            var dx = person.PosX - center.X;
            var dy = person.PosY - center.Y;
            // Squared distances are compared to avoid a square root. For example, dx 200 and dy
            // 250 give 102500, which is above 90000, so that person is unaffected.
            if (dx * dx + dy * dy > 300f * 300f) continue;
            person.MentalState = Math.Max(0, person.MentalState - 20);
        }
    }

    /// <summary>
    /// Maps an SCP id to its in-place failure kind. Any id not listed falls back to Malfunction.
    /// </summary>
    private static ObjectFailureKind ResolveFailureKind(Containment.ScpDefinition scp, string message)
    {
        return scp.Id switch
        {
            "scp-500" => ObjectFailureKind.Theft,
            "scp-294" => ObjectFailureKind.Leak,
            "scp-914" => ObjectFailureKind.Accident,
            "scp-066" => ObjectFailureKind.Malfunction,
            "scp-008" => ObjectFailureKind.InfectionZone,
            "scp-409" => ObjectFailureKind.CrystallizationZone,
            "scp-178" => ObjectFailureKind.WearerRogue,
            "scp-012" => ObjectFailureKind.MemeticEscalation,
            "scp-127" => ObjectFailureKind.Theft,
            "scp-140" => ObjectFailureKind.MemeticEscalation,
            "scp-1609" => ObjectFailureKind.Theft,
            "scp-217" => ObjectFailureKind.InfectionZone,
            "scp-261" => ObjectFailureKind.Accident,
            "scp-207" => ObjectFailureKind.Theft,
            "scp-572" => ObjectFailureKind.WearerRogue,
            "scp-1162" => ObjectFailureKind.Malfunction,
            "scp-198" => ObjectFailureKind.Malfunction,
            "scp-1875" => ObjectFailureKind.MemeticEscalation,
            "scp-220" => ObjectFailureKind.Leak,
            "scp-221" => ObjectFailureKind.Malfunction,
            "scp-109" => ObjectFailureKind.Accident,
            "scp-102" => ObjectFailureKind.RescueFailed,
            "scp-423" => ObjectFailureKind.Theft,
            "scp-135" => ObjectFailureKind.ZoneDebuff,
            "scp-398" => ObjectFailureKind.MemeticMisfire,
            "scp-3002" => ObjectFailureKind.WearerRogue,
            "scp-1425" => ObjectFailureKind.MemeticEscalation,
            _ => ObjectFailureKind.Malfunction
        };
    }

    /// <summary>
    /// Gives a fixed title, body and penalty for each failure kind. The caller's message is used
    /// only for kinds without an entry, such as None, which get a generic title and a 25000
    /// penalty.
    /// </summary>
    private static (string Title, string Body, decimal Penalty) GetFailurePresentation(
        Containment.ScpDefinition scp, ObjectFailureKind kind, string fallbackMessage)
    {
        return kind switch
        {
            ObjectFailureKind.Theft => ("物品失窃", scp.Name + " 药罐遭未授权取用，库存异常。", 15000m),
            ObjectFailureKind.Leak => ("产物失控", scp.Name + " 产出危险液体溢出收容区。", 18000m),
            ObjectFailureKind.Accident => ("精炼事故", scp.Name + " 传送室发生异常产出事故。", 22000m),
            ObjectFailureKind.Malfunction => ("装置失效", scp.Name + " 收容失效，设备异常运作。", 20000m),
            ObjectFailureKind.InfectionZone => ("样本泄漏", scp.Name + " 样本泄漏，区域感染风险上升。", 30000m),
            ObjectFailureKind.CrystallizationZone => ("晶体化泄漏", scp.Name + " 晶体化效应泄漏，须立即隔离并净化。", 35000m),
            ObjectFailureKind.WearerRogue => ("佩戴者失控", scp.Name + " 突破收容，佩戴者出现暴力失控行为。", 25000m),
            ObjectFailureKind.MemeticEscalation => ("模因泄露", scp.Name + " 模因危害升级，全站认知受损。", 28000m),
            ObjectFailureKind.NetworkInfiltration => ("系统渗透", scp.Name + " 突破网络隔离，站点系统渗透中。", 35000m),
            ObjectFailureKind.HostPossession => ("宿主转化", scp.Name + " 突破收容，宿主转化事件已触发。", 40000m),
            ObjectFailureKind.ZoneDebuff => ("光频 zone debuff", scp.Name + " 光频失校准，同层 zone debuff 持续。", 12000m),
            ObjectFailureKind.MemeticMisfire => ("微模因茶叙", scp.Name + " 茶叙协议连续错配，微模因事件升级。", 14000m),
            ObjectFailureKind.RescueFailed => ("搜救失败", scp.Name + " 入口结构失稳，人员失踪。", 28000m),
            _ => ("收容失效", fallbackMessage, 25000m)
        };
    }

    /// <summary>
    /// Shared final step for every breach path. It posts a critical event, sends the incident mail
    /// and deducts the penalty. It then optionally clears the assignment and notifies behaviors,
    /// mods, pollution, incident tracking, waste, research, missions, replay and NPC mail.
    /// </summary>
    private static void FinalizeBreach(
        GameWorld world,
        PlacedStructure room,
        string scpId,
        Containment.ScpDefinition scp,
        string message,
        bool clearAssignment,
        decimal balancePenalty,
        string eventTitle)
    {
        world.AddEvent(eventTitle, message, GameEventSeverity.Critical);
        // The mail narrative keeps only the text after the first '因' and trims trailing '！' and
        // '.'. For example, "模因危害升级，全站认知受损。" becomes "危害升级，全站认知受损。", because '。' is not trimmed.
        var incidentNarrative = message.Contains('因')
            ? message[(message.IndexOf('因') + 1)..].TrimEnd('！', '.')
            : message;
        IncidentNarrative.SendBreachMail(world, scp.Name, incidentNarrative);
        // The penalty is subtracted with no floor, so the balance can go negative.
        world.Balance -= balancePenalty;
        // The assignment and temporary-containment expiry are reset only for roaming breaches,
        // where the entity has left the unit.
        if (clearAssignment)
        {
            room.AssignedScpId = null;
            room.TempContainmentExpiresAtMinute = 0;
        }

        // A per-SCP behavior is optional; when none is registered, this call is skipped.
        world.ScpBehaviors.Get(scpId)?.OnBreach(world, room);
        Modding.ModHookRegistry.InvokeBreach(world, scpId, room.InstanceId);

        var floor = world.GetStructureFloor(room.InstanceId);
        // Contamination is marked on the floor that holds the breached room.
        SitePollutionSystem.MarkBreachContamination(world, room, floor);
        BreachIncidentTracker.OnBreachStarted(world, room, scpId, scp, balancePenalty);
        HazardousWasteSystem.OnBreach(world, scpId, room.InstanceId);
        ResearchSponsorshipSystem.OnBioScpBreach(world, scpId);
        MissionSystem.OnBreach(world);
        Save.ReplayRingBuffer.OnBreach(world, scpId, room.InstanceId);
        SiteNpcMailSystem.NotifyBreach(world);
    }

    /// <summary>
    /// Returns the person on the room's floor, not evacuated, with the smallest squared distance to
    /// the room center, or null if nobody qualifies.
    /// </summary>
    private static StaffMember? PickPersonNearRoom(GameWorld world, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        var center = World.MapEntityHelper.RoomCenter(map, room);
        return world.Personnel
            .Where(p => p.Floor == floor && !p.Evacuated)
            .OrderBy(p => (p.PosX - center.X) * (p.PosX - center.X) + (p.PosY - center.Y) * (p.PosY - center.Y))
            .FirstOrDefault();
    }

    private static void SendEntityBreachTutorialMail(GameWorld world)
    {
        // Skips the mail once any mail with this id prefix exists, so the tutorial is added at
        // most once per world.
        if (world.Mails.Any(m => m.Id.StartsWith("mail.breach.tutorial", StringComparison.Ordinal)))
            return;

        world.Mails.Add(new MailMessage
        {
            Id = "mail.breach.tutorial",
            Sender = "站点安保部",
            Subject = "收容失效 — 手动收容规程",
            Body = """
                站内发生收容失效。请立即在「收容」面板选中失控异常，点击「执行收容规程」。

                安保部队将押送目标回收容单元；在单元内维持足够安保力量约 45 秒方可完成。

                正式收容措施需完成科研「收容规程」，或累计 10 次成功手动收容后通过实战经验解锁。
                """.Replace("\r", "").Trim(),
            GameMinute = world.GameMinute
        });
    }

    private static void SendObjectFailureTutorialMail(GameWorld world)
    {
        // Uses the same one-time check as the entity tutorial, with a separate id, so each
        // tutorial can appear once independently of the other.
        if (world.Mails.Any(m => m.Id.StartsWith("mail.object.failure.tutorial", StringComparison.Ordinal)))
            return;

        world.Mails.Add(new MailMessage
        {
            Id = "mail.object.failure.tutorial",
            Sender = "站点安保部",
            Subject = "收容失效 — 物品封存/复位",
            Body = """
                站内发生物品/装置收容失效（失窃、失控或泄漏）。目标不会游荡，仍位于原收容单元。

                请在「收容」面板选中失效单元，点击「封存/复位」；派遣安保驻守约 20 秒完成隔离复位。

                此类失效不会触发 MTF 紧急召回或全站实体追捕协议。
                """.Replace("\r", "").Trim(),
            GameMinute = world.GameMinute
        });
    }
}
