/*
 * Switches on a breach-time medical priority while the security-priority setting is on and any SCP
 * entity is loose, and switches it off once either condition stops holding. The CASSIE notice is
 * queued only when the priority turns on, subject to a 360-minute cooldown. While the priority is
 * active, scientists lose mental state each minute. Treatment code can ask ShouldReceiveTreatment
 * and GetTreatmentEfficiencyMultiplier to favour security and medics.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class MedicalPrioritySystem
{
    private const int CooldownMinutes = 360;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        var shouldPrioritize = world.Logistics.MedicalPrioritySecurity &&
                               (world.ScpEntities.Any(e => e.IsLoose) ||
                                world.ScpEntities.Any(e => e.IsLoose && e.EscalationStage >= 2));

        if (shouldPrioritize && !world.Logistics.MedicalPriorityActive)
        {
            world.Logistics.MedicalPriorityActive = true;
            if (!world.Cassie.IsOnResponseCooldown("log:med", world.GameMinute, CooldownMinutes))
            {
                world.Cassie.MarkResponseCooldown("log:med", world.GameMinute);
                world.Cassie.Enqueue(new CassieAnnouncement
                {
                    Code = "LOG-MED-01",
                    Headline = "通知。",
                    Message = "突破高峰：医疗耗材优先供给安保与 MTF 人员。",
                    Priority = CassiePriority.Attention,
                    GameMinute = world.GameMinute,
                    HoldSeconds = 4f
                }, "log:med", CooldownMinutes);
            }
        }
        else if (!shouldPrioritize)
        {
            world.Logistics.MedicalPriorityActive = false;
        }

        if (!world.Logistics.MedicalPriorityActive)
            return;

        foreach (var staff in world.Personnel.Where(p => p.Type == PersonnelType.Scientist))
        {
            // Drains 0.02 mental state per elapsed minute, never below zero; for example, 60
            // minutes removes 1.2.
            var stressMinutes = 0.02f * deltaMinutes;
            staff.MentalState = Math.Max(0f, staff.MentalState - stressMinutes);
        }
    }

    public static bool ShouldReceiveTreatment(GameWorld world, StaffMember person)
    {
        if (!world.Logistics.MedicalPriorityActive)
            return true;

        if (person.Type is PersonnelType.Security or PersonnelType.Medic)
            return true;

        if (person.Injury >= InjuryLevel.Serious)
            return true;

        // Under the priority, only D-Class below Serious injury are refused treatment; everyone
        // else is treated.
        return person.Type != PersonnelType.DClass || person.Injury >= InjuryLevel.Serious;
    }

    public static float GetTreatmentEfficiencyMultiplier(GameWorld world, StaffMember person)
    {
        if (!world.Logistics.MedicalPriorityActive)
            return 1f;

        if (person.Type is PersonnelType.Security or PersonnelType.Medic)
            return 1.5f;

        if (person.Type == PersonnelType.DClass)
            return 0.5f;

        return 1f;
    }
}
