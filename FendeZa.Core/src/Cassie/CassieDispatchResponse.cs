/*
 * Runs C.A.S.S.I.E's automatic staff responses each time Execute is called. Engineers are sent to
 * a power repair target while load shedding is active or containment is unpowered. During
 * lockdown, medics go to a powered medical room and raise the meters of nearby staff once they
 * arrive. Engineers that reach an unpowered containment room holding an SCP stabilize it. Each
 * step tags staff with a CassieDirective, and ClearDirective resets that tag when a response's
 * trigger ends. A manual path checks the same preconditions before reusing the engineer dispatch.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Core.World;

namespace FendeZa.Core.Cassie;

public static class CassieDispatchResponse
{
    /// <summary>
    /// Added at triple this rate per ApplyMedicalSupport call: 0.08 × 3 = 0.24 per staff member for
    /// each arrived medic in range.
    /// </summary>
    private const float MedicalRecoveryPerMinute = 0.08f;
    /// <summary>
    /// Radius in map position units; it is compared squared (14400) to avoid a square root.
    /// </summary>
    private const float MedicalRange = 120f;

    /// <summary>
    /// Gives the first failed precondition as a player-facing reason. The checks match the early
    /// returns of DispatchEngineers, so a true result means a dispatch right now would move at
    /// least one engineer.
    /// </summary>
    public static bool CanManualDispatchEngineers(GameWorld world, out string reason)
    {
        reason = null;
        // RequireCassieOnline fills reason itself when it fails.
        if (!CassieManualCommandSystem.RequireCassieOnline(world, out reason))
        {
            return false;
        }

        int unpoweredContainment = CassieDirector.CountUnpoweredContainment(world);
        // Either a power deficit or at least one unpowered containment room passes this check.
        if (!(world.PowerConsumed > world.PowerGenerated || unpoweredContainment > 0))
        {
            reason = "无电力危机或失电收容。";
            return false;
        }

        // The dispatch path only sends engineers while load shedding is active or containment is
        // unpowered.
        if (!world.Cassie.ResponseState.LoadSheddingActive && unpoweredContainment == 0)
        {
            reason = "未启动减载且无失电收容。";
            return false;
        }

        // Counts only engineers without manual orders, matching the automatic dispatch.
        if (!world.Personnel.Any(p => p.Type == PersonnelType.Engineer && !p.HasManualOrder))
        {
            reason = "无在编工程师。";
            return false;
        }

        // Runs the full target search just to test for null; the target is found again when the
        // dispatch runs.
        if (FindPowerRepairTarget(world) == null)
        {
            reason = "无可抢修电力目标。";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Success records a Warning event and returns a confirmation; failure leaves the reason from
    /// CanManualDispatchEngineers in message.
    /// </summary>
    public static bool TryManualDispatchEngineers(GameWorld world, out string message)
    {
        message = null;
        if (!CanManualDispatchEngineers(world, out message))
        {
            return false;
        }

        // Passes world.Cassie as the director, so the cooldowns and announcement go through the
        // same director as the automatic path.
        DispatchEngineers(world, world.Cassie);
        world.AddEvent("C.A.S.S.I.E", "主管手动调度工程师抢修。", GameEventSeverity.Warning, GameEventCategory.Unknown);
        message = "工程师抢修调度已下达。";
        return true;
    }

    /// <summary>
    /// Medic dispatch runs before ApplyMedicalSupport, so medics tagged in this call already count
    /// as on duty. Their support still waits until they are within 20 units of their target.
    /// </summary>
    public static void Execute(GameWorld world, CassieDirector director)
    {
        DispatchEngineers(world, director);
        DispatchMedics(world, director);
        ApplyMedicalSupport(world, director);
        CheckEngineerArrivals(world, director);
    }

    private static void DispatchEngineers(GameWorld world, CassieDirector director)
    {
        // Once neither trigger holds, every RepairPower tag is dropped. Only the directive is
        // reset; State and move orders set at dispatch stay as they were.
        if (!director.ResponseState.LoadSheddingActive
            && CassieDirector.CountUnpoweredContainment(world) == 0)
        {
            ClearDirective(world, CassieDirective.RepairPower);
            return;
        }

        // Staff under a manual order are never taken over. All other engineers are sent, not just
        // enough for the job.
        List<StaffMember> engineers = world.Personnel
            .Where(p => p.Type == PersonnelType.Engineer && !p.HasManualOrder)
            .ToList();
        if (engineers.Count == 0)
        {
            return;
        }

        PlacedStructure repairTarget = FindPowerRepairTarget(world);
        if (repairTarget == null)
        {
            return;
        }

        int dispatched = 0;
        // The loop index goes to the move order, so each engineer in the batch gets a distinct
        // index at the same room.
        for (int i = 0; i < engineers.Count; i++)
        {
            StaffMember staff = engineers[i];
            staff.CassieDirective = CassieDirective.RepairPower;
            staff.State = PersonnelState.Working;
            EntityPositionSystem.OrderStaffCassieMoveToRoom(world, staff, repairTarget, i);
            dispatched++;
        }

        // Engineers are re-sent on every call while the trigger holds, but the announcement is
        // limited by a 60-long cooldown measured against GameMinute. Enqueue also gets its own key
        // and window.
        if (dispatched > 0 && !director.IsOnResponseCooldown("act:dsp:eng", world.GameMinute, 60))
        {
            director.MarkResponseCooldown("act:dsp:eng", world.GameMinute);
            // Corridors and rooms use separate registry lookups. A missing definition yields null
            // and the message falls back to a generic facility name.
            string roomName = repairTarget.IsCorridor
                ? world.RoomRegistry.GetCorridor(repairTarget.DefinitionId)?.Name
                : world.RoomRegistry.GetRoom(repairTarget.DefinitionId)?.Name;
            director.Enqueue(new CassieAnnouncement
            {
                Code = "ACT-DSP-01",
                Headline = "注意。",
                Message = $"已调度 {dispatched} 名工程师前往 {roomName ?? "电力设施"} 抢修。",
                Priority = CassiePriority.Warning,
                GameMinute = world.GameMinute,
                HoldSeconds = 6f,
                AutonomousAction = $"调度 {dispatched} 名工程师"
            }, "act:dsp:eng:announce", 60);
        }
    }

    /// <summary>
    /// Returns the first match in priority order. A shorted powerline corridor comes first. Next is
    /// an unpowered containment room with an assigned SCP. Then comes the first power relay room,
    /// and last the first power source room. Null means none exist.
    /// </summary>
    private static PlacedStructure FindPowerRepairTarget(GameWorld world)
    {
        foreach (var (structure, _) in world.Site.AllStructures())
        {
            if (structure.DefinitionId == "corridor.powerline"
                && PowerlineAgingSystem.IsShorted(world, structure.InstanceId))
            {
                return structure;
            }
        }

        foreach (var room in world.GetAllRooms())
        {
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def is { } && def.Tags.HasFlag(RoomTags.Containment)
                && !string.IsNullOrEmpty(room.AssignedScpId)
                && !room.Powered)
            {
                return room;
            }
        }

        // Relay and source are found in one pass, taking the first of each. The relay wins even if
        // a source appeared earlier in the list.
        PlacedStructure relay = null;
        PlacedStructure powerSource = null;
        foreach (var room in world.GetAllRooms())
        {
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def == null)
            {
                continue;
            }

            if (def.Tags.HasFlag(RoomTags.PowerRelay) && relay == null)
            {
                relay = room;
            }

            if (def.Tags.HasFlag(RoomTags.PowerSource) && powerSource == null)
            {
                powerSource = room;
            }
        }

        return relay ?? powerSource;
    }

    /// <summary>
    /// Checks every staff member still tagged RepairPower, including those tagged in earlier calls.
    /// It acts only when the engineer is within 20 units of its movement target and that target is
    /// a containment room.
    /// </summary>
    private static void CheckEngineerArrivals(GameWorld world, CassieDirector director)
    {
        foreach (StaffMember staff in world.Personnel)
        {
            if (staff.CassieDirective != CassieDirective.RepairPower || !staff.AssignedRoomId.HasValue)
            {
                continue;
            }

            Guid targetId = staff.AssignedRoomId.Value;
            if (!MapEntityHelper.HasArrived(staff.PosX, staff.PosY, staff.TargetX, staff.TargetY, 20f))
            {
                continue;
            }

            PlacedStructure structure = world.FindStructure(targetId);
            if (structure == null)
            {
                continue;
            }

            var def = world.RoomRegistry.GetRoom(structure.DefinitionId);
            if (def is not { } || !def.Tags.HasFlag(RoomTags.Containment))
            {
                continue;
            }

            if (!structure.Powered && !string.IsNullOrEmpty(structure.AssignedScpId))
            {
                // Repeats on every call while the engineer stays and the room remains unpowered
                // and occupied.
                director.ResponseState.StabilizeRoom(targetId, world.GameMinute, 15);
            }
        }
    }

    private static void DispatchMedics(GameWorld world, CassieDirector director)
    {
        // Lockdown is the only trigger; when it ends, all MedicalSupport tags are dropped.
        if (!director.IsLockdownActive)
        {
            ClearDirective(world, CassieDirective.MedicalSupport);
            return;
        }

        int count = world.Personnel.Count;
        // Guards Average, which throws on an empty sequence.
        if (count == 0)
        {
            return;
        }

        float avgHunger = (float)world.Personnel.Average(p => p.Hunger);
        int wounded = world.Personnel.Count(p => p.Injury != InjuryLevel.None);
        // Both conditions must hold to stand down. For example, an average of 40 with no wounded
        // clears the directive, while an average of 30 dispatches medics even with no wounded.
        if (avgHunger >= 35f && wounded == 0)
        {
            ClearDirective(world, CassieDirective.MedicalSupport);
            return;
        }

        List<StaffMember> medics = world.Personnel
            .Where(p => p.Type == PersonnelType.Medic && !p.HasManualOrder)
            .ToList();
        if (medics.Count == 0)
        {
            return;
        }

        List<PlacedStructure> medicalRooms = world.GetAllRooms()
            .Where(r => r.Powered
                && world.RoomRegistry.GetRoom(r.DefinitionId) is { } medDef
                && medDef.Tags.HasFlag(RoomTags.Medical))
            .ToList();
        if (medicalRooms.Count == 0)
        {
            return;
        }

        // Only the first powered medical room from GetAllRooms is used, and every medic goes
        // there.
        PlacedStructure medicalTarget = medicalRooms[0];
        int dispatched = 0;
        for (int i = 0; i < medics.Count; i++)
        {
            StaffMember staff = medics[i];
            staff.CassieDirective = CassieDirective.MedicalSupport;
            staff.State = PersonnelState.Medical;
            EntityPositionSystem.OrderStaffCassieMoveToRoom(world, staff, medicalTarget, i);
            dispatched++;
        }

        // Same pattern as the engineer announcement, with a longer 240 window.
        if (dispatched > 0 && !director.IsOnResponseCooldown("act:dsp:med", world.GameMinute, 240))
        {
            director.MarkResponseCooldown("act:dsp:med", world.GameMinute);
            director.Enqueue(new CassieAnnouncement
            {
                Code = "ACT-DSP-02",
                Headline = "注意。",
                Message = $"已调度 {dispatched} 名医护人员支援，经由广播引导伤员前往医务室。",
                Priority = CassiePriority.Attention,
                GameMinute = world.GameMinute,
                HoldSeconds = 5f,
                AutonomousAction = $"调度 {dispatched} 名医护"
            }, "act:dsp:med:announce", 240);
        }
    }

    /// <summary>
    /// Each arrived medic applies its bonus separately. A staff member within 120 units of two
    /// medics gains twice per call, and Security or manually ordered staff gain nothing.
    /// </summary>
    private static void ApplyMedicalSupport(GameWorld world, CassieDirector director)
    {
        if (!director.IsLockdownActive)
        {
            return;
        }

        List<StaffMember> onDuty = world.Personnel
            .Where(p => p.CassieDirective == CassieDirective.MedicalSupport)
            .ToList();
        if (onDuty.Count == 0)
        {
            return;
        }

        foreach (StaffMember medic in onDuty)
        {
            if (!MapEntityHelper.HasArrived(medic.PosX, medic.PosY, medic.TargetX, medic.TargetY, 20f))
            {
                continue;
            }

            foreach (StaffMember staff in world.Personnel)
            {
                if (staff.Type == PersonnelType.Security || staff.HasManualOrder)
                {
                    continue;
                }

                float dx = staff.PosX - medic.PosX;
                float dy = staff.PosY - medic.PosY;
                if (dx * dx + dy * dy > MedicalRange * MedicalRange)
                {
                    continue;
                }

                // Both values are capped at 100; for example, 99.9 + 0.24 becomes 100.
                staff.Hunger = Math.Min(100f, staff.Hunger + MedicalRecoveryPerMinute * 3f);
                staff.MentalState = Math.Min(100f, staff.MentalState + 0.12f);
            }
        }
    }

    /// <summary>
    /// Shared stand-down for both response types; it only touches staff whose directive equals the
    /// given one.
    /// </summary>
    private static void ClearDirective(GameWorld world, CassieDirective directive)
    {
        foreach (StaffMember staff in world.Personnel)
        {
            if (staff.CassieDirective == directive)
            {
                staff.CassieDirective = CassieDirective.None;
            }
        }
    }
}
