/*
 * Runs the per-tick vitals for staff: mental drift from hunger and fatigue, treatment near medics
 * or in powered medical rooms, health loss from injuries, and extra bleeding once a critical
 * injury goes untreated too long. A person's health change is applied before their death check.
 * HandleDeath runs for everyone who reached zero health only after the loop, because it removes
 * people from world.Personnel. CriticalInjuryOnsetMinute is the state shared between these steps;
 * 0 means no onset is being timed, and TrackCriticalOnset keeps it in sync whenever the injury
 * level may have changed. ApplyDamage and ApplyStaffDeath are the entry points other systems use.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Hunger, fatigue, mental state, injury, and medical treatment for personnel.
/// </summary>
public static class PersonnelVitalsSystem
{
    /// <summary>
    /// Hunger or Fatigue below 35 drains mental state, and both must be at least 75 for it to
    /// recover.
    /// </summary>
    private const float NeedStressThreshold = 35f;
    private const float MentalRecoveryThreshold = 75f;
    private const float LowMentalThreshold = 30f;
    /// <summary>
    /// Minutes after onset before ApplyUntreatedCriticalPressure starts its extra health loss.
    /// </summary>
    private const int UntreatedCriticalLethalMinutes = 10;

    /// <summary>Speed penalty for wounded staff; critically injured barely move.</summary>
    public static float GetMovementSpeedMultiplier(StaffMember person)
    {
        // Minor injuries carry no speed penalty; for example, Critical plus low mental gives 0.45
        // × 0.85 ≈ 0.38.
        float injuryMul = person.Injury switch
        {
            InjuryLevel.Serious => 0.7f,
            InjuryLevel.Critical => 0.45f,
            _ => 1f
        };

        float mentalMul = person.MentalState < LowMentalThreshold ? 0.85f : 1f;
        return injuryMul * mentalMul;
    }

    public static bool IsLowMental(StaffMember person) => person.MentalState < LowMentalThreshold;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // Collected once per tick and passed to ApplyMedicTreatment as the clinics. Rooms whose
        // definition lookup yields null fail the == true check.
        List<PlacedStructure> powered = world.GetAllRooms()
            .Where(r => r.Powered && world.RoomRegistry.GetRoom(r.DefinitionId)?.Tags.HasFlag(RoomTags.Medical) == true)
            .ToList();

        // Deaths are collected here because HandleDeath removes from world.Personnel, which the
        // loop below is enumerating.
        List<StaffMember> dead = new();

        foreach (StaffMember person in world.Personnel)
        {
            ApplyNeedStress(person, deltaMinutes);

            bool customTreatment = false;
            // Treatment is only attempted for people already in the Medical state who still carry
            // an injury.
            if (person.State == PersonnelState.Medical && person.Injury != InjuryLevel.None)
            {
                customTreatment = ApplyMedicTreatment(world, person, powered, deltaMinutes);
            }

            // Clearing the onset while treated means that, if treatment stops next tick,
            // TrackCriticalOnset stamps a new onset and the 10-minute window starts over.
            if (customTreatment && person.Injury == InjuryLevel.Critical)
            {
                person.CriticalInjuryOnsetMinute = 0;
            }
            else
            {
                TrackCriticalOnset(world, person);
            }

            // Decay applies even on treated ticks, so treatment must outpace it; for example,
            // critical decay of 0.16 per minute against the base gain of 0.28 per minute.
            ApplyInjuryDecay(person, deltaMinutes);
            if (!customTreatment)
                ApplyUntreatedCriticalPressure(world, person, deltaMinutes);

            // The check comes after every step this tick, so health lost to decay or bleeding
            // counts at once.
            if (person.Health <= 0f)
            {
                dead.Add(person);
            }
        }

        foreach (StaffMember person in dead)
        {
            HandleDeath(world, person);
        }
    }

    public static void ApplyDamage(GameWorld world, StaffMember person, float healthLoss, InjuryLevel injury, string cause)
    {
        // Health is clamped at 0, and injury below only ever escalates; a lighter hit never
        // downgrades an existing injury.
        person.Health = Math.Max(0f, person.Health - healthLoss);

        if (injury > person.Injury)
        {
            person.Injury = injury;
        }

        // Starts the critical timer if this hit made the person critical, while keeping an onset
        // that is already running.
        TrackCriticalOnset(world, person);
        // Mental loss is 35% of the health loss: a 20-point hit costs 7 mental.
        person.MentalState = Math.Max(0f, person.MentalState - healthLoss * 0.35f);

        // The case check uses the incoming injury, but the Medical switch below uses the resulting
        // one, so a Minor hit on someone already Serious moves them to Medical without opening a
        // case.
        if (person.Health > 0f && injury >= InjuryLevel.Serious)
        {
            WorkInjuryDeterminationSystem.OpenCase(world, person, isDeath: false);
        }

        if (person.Health > 0f && person.Injury >= InjuryLevel.Serious)
        {
            person.State = PersonnelState.Medical;
        }
    }

    public static void ApplyStaffDeath(GameWorld world, StaffMember person, string? cause = null)
    {
        // Someone already at zero health who is no longer listed has already been handled, so
        // nothing repeats.
        if (person.Health <= 0f)
        {
            if (!world.Personnel.Contains(person))
                return;
        }
        else
        {
            person.Health = 0f;
        }

        HandleDeath(world, person);
    }

    private static void TrackCriticalOnset(GameWorld world, StaffMember person)
    {
        if (person.Injury == InjuryLevel.Critical)
        {
            // The first onset is kept, so repeated calls while critical do not push the window
            // back.
            if (person.CriticalInjuryOnsetMinute <= 0)
                person.CriticalInjuryOnsetMinute = world.GameMinute;
            return;
        }

        person.CriticalInjuryOnsetMinute = 0;
    }

    private static void ApplyNeedStress(StaffMember person, int deltaMinutes)
    {
        // Worked example: hungry and tired for 10 minutes costs (0.04 + 0.035) × 10 = 0.75 mental.
        float stress = 0f;

        if (person.Hunger < NeedStressThreshold)
        {
            stress += 0.04f;
        }

        if (person.Fatigue < NeedStressThreshold)
        {
            stress += 0.035f;
        }

        if (stress > 0f)
        {
            // Between the 35 and 75 thresholds, or while not Idle or Resting, mental state stays
            // unchanged.
            person.MentalState = Math.Max(0f, person.MentalState - stress * deltaMinutes);
        }
        else if (person.State is PersonnelState.Idle or PersonnelState.Resting
                 && person.Hunger >= MentalRecoveryThreshold
                 && person.Fatigue >= MentalRecoveryThreshold)
        {
            person.MentalState = Math.Min(100f, person.MentalState + 0.06f * deltaMinutes);
        }
    }

    private static void ApplyInjuryDecay(StaffMember person, int deltaMinutes)
    {
        if (person.Injury == InjuryLevel.None)
        {
            return;
        }

        // Per-minute health loss; 10 minutes at Critical costs 1.6 health.
        float decay = person.Injury switch
        {
            InjuryLevel.Minor => 0.015f,
            InjuryLevel.Serious => 0.07f,
            InjuryLevel.Critical => 0.16f,
            _ => 0f
        };

        person.Health = Math.Max(0f, person.Health - decay * deltaMinutes);
    }

    private static void ApplyUntreatedCriticalPressure(GameWorld world, StaffMember person, int deltaMinutes)
    {
        if (person.Injury != InjuryLevel.Critical)
            return;
        if (person.CriticalInjuryOnsetMinute <= 0)
            return;
        // With onset at minute 100, the extra loss starts at minute 110.
        if (world.GameMinute - person.CriticalInjuryOnsetMinute < UntreatedCriticalLethalMinutes)
            return;

        // Extra bleed-out once the survivability window has closed without treatment.
        person.Health = Math.Max(0f, person.Health - 0.35f * deltaMinutes);
    }

    private static bool ApplyMedicTreatment(
        GameWorld world,
        StaffMember person,
        List<PlacedStructure> clinics,
        int deltaMinutes)
    {
        // Returning false also makes Update run the untreated-critical check for this person.
        if (!MedicalPrioritySystem.ShouldReceiveTreatment(world, person))
            return false;

        // Distance already returns MaxValue across floors, so the floor test only short-circuits
        // the work.
        bool medicNearby = world.Personnel.Any(p =>
            p.Type == PersonnelType.Medic
            && p.Floor == person.Floor
            && Distance(p, person) < 180f);

        // Being assigned to a powered medical room counts regardless of distance; otherwise the
        // person must be within 120 of its center.
        bool inClinic = clinics.Any(c =>
            person.AssignedRoomId == c.InstanceId
            || DistanceToRoom(world, person, c) < 120f);

        if (!medicNearby && !inClinic)
            return false;

        // The pill path applies only to Serious or worse. It skips supply use and the health gain
        // below and still counts as treatment.
        if (person.Injury >= InjuryLevel.Serious && Scp500AllocationSystem.TryUsePill(world, person, false))
        {
            TrackCriticalOnset(world, person);
            if (person.Injury == InjuryLevel.None && person.Health >= 90f)
                person.State = PersonnelState.Idle;
            return true;
        }

        // A critical patient costs twice the per-tick medical supplies.
        int supplyCost = person.Injury == InjuryLevel.Critical
            ? LogisticsSystem.MedicalConsumptionPerTick * 2
            : LogisticsSystem.MedicalConsumptionPerTick;

        // Treatment still proceeds with empty stock; the shortfall only acts through the
        // efficiency read next.
        if (world.Logistics.MedicalSupplies > 0)
            LogisticsSystem.TryConsumeMedicalSupplies(world, supplyCost);

        float logEff = LogisticsSystem.GetMedicalTreatmentEfficiency(world);
        float scpEff = Scp500AllocationSystem.GetRecoveryMultiplier(world);
        float treatEff = logEff * scpEff
                         * MedicalPrioritySystem.GetTreatmentEfficiencyMultiplier(world, person)
                         * RationLevelSystem.GetSecurityTreatmentBonus(world.Logistics.RationLevel);
        // With every multiplier at 1, 10 minutes restores 2.8 health, capped at 100.
        person.Health = Math.Min(100f, person.Health + 0.28f * deltaMinutes * treatEff);

        // Recovery stages: critical → serious → minor → none, each behind a health gate.
        if (person.Health >= 92f && person.Injury == InjuryLevel.Minor)
        {
            person.Injury = InjuryLevel.None;
        }
        else if (person.Health >= 85f && person.Injury == InjuryLevel.Serious)
        {
            person.Injury = InjuryLevel.Minor;
        }
        else if (person.Health >= 70f && person.Injury == InjuryLevel.Critical)
        {
            person.Injury = InjuryLevel.Serious;
        }

        // Clears the onset if the injury just dropped out of Critical.
        TrackCriticalOnset(world, person);

        if (person.Injury == InjuryLevel.None && person.Health >= 90f)
        {
            person.State = PersonnelState.Idle;
        }

        return true;
    }

    private static void HandleDeath(GameWorld world, StaffMember person)
    {
        // D-class deaths open no labor case, cost 1 audit point instead of 4 and do not affect
        // site morale.
        bool laborCase = person.Type != PersonnelType.DClass;
        if (laborCase)
            WorkInjuryDeterminationSystem.OpenCase(world, person, isDeath: true);

        // Removal happens before the notices, so later systems see the updated roster.
        world.Personnel.Remove(person);

        int auditPenalty = person.Type == PersonnelType.DClass ? 1 : 4;
        AuditSystem.AdjustRating(world, -auditPenalty, $"{person.Name} 阵亡");
        world.AddEvent(
            "人员伤亡",
            $"{person.Name}（{TypeLabel(person.Type)}）在站点行动中阵亡。",
            GameEventSeverity.Critical,
            GameEventCategory.Unknown);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.casualty.{person.Id}.{world.GameMinute}",
            Sender = "站点安保部",
            Subject = "人员伤亡通报 — " + person.Name,
            Body = $"安全部门确认：{person.Name} 已确认阵亡。请评估当前收容态势并加强安保编制。",
            GameMinute = world.GameMinute
        });

        InsuranceClaimsSystem.OnStaffDeath(world, person);

        if (person.Type != PersonnelType.DClass)
            SiteMoraleSystem.OnStaffDeath(world);
    }

    private static float Distance(StaffMember a, StaffMember b)
    {
        if (a.Floor != b.Floor)
        {
            // Staff on different floors are never counted as within range.
            return float.MaxValue;
        }

        float dx = a.PosX - b.PosX;
        float dy = a.PosY - b.PosY;
        return MathF.Sqrt(dx * dx + dy * dy);
    }

    private static float DistanceToRoom(GameWorld world, StaffMember person, PlacedStructure room)
    {
        SiteFloor roomFloor = world.GetStructureFloor(room.InstanceId);
        // A room on another floor is treated as out of range.
        if (person.Floor != roomFloor)
            return float.MaxValue;
        Vector2F center = MapEntityHelper.RoomCenter(world.Site.GetMap(roomFloor), room);
        float dx = person.PosX - center.X;
        float dy = person.PosY - center.Y;
        return MathF.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Unlisted types fall back to the enum name.
    /// </summary>
    private static string TypeLabel(PersonnelType type) => type switch
    {
        PersonnelType.Scientist => "科研人员",
        PersonnelType.Security => "安保人员",
        PersonnelType.Engineer => "工程师",
        PersonnelType.DClass => "D级人员",
        PersonnelType.Medic => "医疗官",
        _ => type.ToString()
    };
}
