/*
 * Advances staff needs each tick and chooses every staff member's activity state. Update builds
 * lists of powered food, housing and medical rooms and refreshes observation assignments. It then
 * decays each person's hunger and fatigue and picks a state by priority: manual order, trauma
 * block, off-duty, CASSIE directive, unfinished meal or rest, injury, hunger, fatigue, and finally
 * role default. Movement targets are assigned only after every state is set, so they follow this
 * tick's choices. Per-person hunger thresholds are derived from the staff Id, which spreads meal
 * times across staff.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class PersonnelSystem
{
    /// <summary>
    /// Decay and recovery rates are per game minute, and thresholds are on a 0 to 100 scale. The
    /// gap between the need and satisfied thresholds keeps people eating or resting until well past
    /// the trigger point.
    /// </summary>
    private const float HungerDecayPerMinute = 0.025f;
    private const float FatigueDecayPerMinute = 0.018f;
    private const float HungerNeedThreshold = 40f;
    private const float HungerSatisfiedThreshold = 70f;
    private const float FatigueNeedThreshold = 28f;
    private const float FatigueRestedThreshold = 88f;
    private const float HungerRecoveryPerMinute = 2.2f;
    private const float FatigueRecoveryPerMinute = 0.28f;
    private const float CriticalHungerThreshold = 18f;
    private const int DinersPerCanteen = 4;

    /// <summary>
    /// Example 60-minute tick: hunger drops by 1.5 (skipped while eating), and fatigue drops by
    /// 1.08 times the shift multiplier, plus 0.6 more if the staff type is over quota.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        var canteens = world.GetAllRooms()
            .Where(r => r.Powered)
            .Where(r =>
            {
                var def = world.RoomRegistry.GetRoom(r.DefinitionId);
                return def != null && def.Tags.HasFlag(RoomTags.Food);
            })
            .ToList();

        var dorms = world.GetAllRooms()
            .Where(r => r.Powered)
            .Where(r =>
            {
                var def = world.RoomRegistry.GetRoom(r.DefinitionId);
                return def != null && def.Tags.HasFlag(RoomTags.Housing);
            })
            .ToList();

        var medicalRooms = world.GetAllRooms()
            .Where(r => r.Powered)
            .Where(r =>
            {
                var def = world.RoomRegistry.GetRoom(r.DefinitionId);
                return def != null && def.Tags.HasFlag(RoomTags.Medical);
            })
            .ToList();

        var poweredRooms = world.GetAllRooms().Where(r => r.Powered).ToList();
        // The observation refresh runs before the loop, so the trauma and shelter checks below see
        // current duty rooms.
        ObservationStaffSystem.UpdateAssignments(world);

        var eatingCount = world.Personnel.Count(p => p.State == PersonnelState.Eating);
        // The cap has a floor of 4, so 0 or 1 canteen gives 4 and 3 canteens give 12. With no
        // canteens nobody starts eating anyway.
        var maxSimultaneousDiners = Math.Max(4, canteens.Count * DinersPerCanteen);

        foreach (var person in world.Personnel)
        {

            if (person.State != PersonnelState.Eating)
            {
                person.Hunger = Math.Max(0, person.Hunger - deltaMinutes * HungerDecayPerMinute);
            }
            var fatigueMul = ShiftScheduleSystem.GetFatigueDecayMultiplier(world, person);
            person.Fatigue = Math.Max(
                0,
                person.Fatigue - deltaMinutes * FatigueDecayPerMinute * fatigueMul);

            if (StaffQuotaSystem.IsOverCapacity(world, person.Type))
                person.Fatigue = Math.Max(0, person.Fatigue - deltaMinutes * 0.01f);

            // Needs still decay for manually ordered staff, but their state is left untouched.
            if (person.HasManualOrder)
                continue;

            if (TraumaChainSystem.BlocksDuty(person))
            {
                person.State = PersonnelState.Resting;
                // The duty room is cleared as well, so a blocked person drops their observation
                // post and does not just rest on it.
                person.ObservationDutyRoomId = null;
                continue;
            }

            // Off-duty staff rest unless a directive other than ShelterInPlace is active. Active
            // directives override the shift schedule.
            if (!ShiftScheduleSystem.IsOnDuty(person, world) &&
                (person.CassieDirective == CassieDirective.None ||
                 person.CassieDirective == CassieDirective.ShelterInPlace))
            {
                person.State = PersonnelState.Resting;
                continue;
            }

            // An on-duty person under ShelterInPlace rests if they have no duty room. Otherwise
            // the directive is cleared and normal selection continues.
            if (person.CassieDirective == CassieDirective.ShelterInPlace)
            {
                if (person.ObservationDutyRoomId == null)
                {
                    person.State = PersonnelState.Resting;
                    continue;
                }

                person.CassieDirective = CassieDirective.None;
            }

            if (person.CassieDirective == CassieDirective.InterceptScp)
            {
                person.State = PersonnelState.Patrolling;
                continue;
            }

            if (person.CassieDirective == CassieDirective.RepairPower)
            {
                person.State = PersonnelState.Working;
                continue;
            }

            if (person.CassieDirective == CassieDirective.MedicalSupport)
            {
                person.State = PersonnelState.Medical;
                continue;
            }

            // Arrival is checked within a 20-unit tolerance of the current target, and it gates
            // whether eating or resting actually recovers anything.
            var atDestination = MapEntityHelper.HasArrived(
                person.PosX,
                person.PosY,
                person.TargetX,
                person.TargetY,
                20f);

            // An unfinished meal or rest takes precedence over the checks below, so a tired but
            // injured person still rests until fully rested.
            if (TryContinueActivity(person, deltaMinutes, atDestination, canteens, dorms, world))
                continue;

            if (person.Injury != InjuryLevel.None && medicalRooms.Count > 0)
            {
                person.State = PersonnelState.Medical;
                continue;
            }

            // eatingCount is counted once before the loop and increased here, so later people in
            // the same tick see the new diners against the cap.
            if (ShouldStartEating(person, canteens, eatingCount, maxSimultaneousDiners))
            {
                person.State = PersonnelState.Eating;
                eatingCount++;
                continue;
            }

            if (person.Fatigue < FatigueNeedThreshold && dorms.Count > 0)
            {
                person.State = PersonnelState.Resting;
                continue;
            }

            // Security patrols by default, and everyone else works if any powered room exists,
            // otherwise they stay idle.
            if (person.Type == PersonnelType.Security)
                person.State = PersonnelState.Patrolling;
            else if (poweredRooms.Count > 0)
                person.State = PersonnelState.Working;
            else
                person.State = PersonnelState.Idle;
        }

        EntityPositionSystem.AssignStaffTargets(world);
    }

    private static bool ShouldStartEating(
        StaffMember person,
        List<PlacedStructure> canteens,
        int eatingCount,
        int dinerCap)
    {
        if (canteens.Count == 0)
            return false;

        var need = GetPersonalHungerNeed(person);
        if (person.Hunger >= need)
            return false;

        // A full canteen turns away only non-critical people. For example, with need 35 and the
        // cap reached, hunger 30 waits but hunger 15 still eats.
        if (eatingCount >= dinerCap && person.Hunger >= CriticalHungerThreshold)
            return false;

        return true;
    }

    private static bool TryContinueActivity(
        StaffMember person,
        int deltaMinutes,
        bool atDestination,
        List<PlacedStructure> canteens,
        List<PlacedStructure> dorms,
        GameWorld world)
    {
        // A true result keeps the current state. A false result lets the caller choose a new one
        // in the same tick.
        switch (person.State)
        {
            case PersonnelState.Eating:
                if (canteens.Count > 0)
                {
                    if (atDestination)
                    {
                        // Recovery happens only on arrival. Example 10 minutes: +22 hunger, or
                        // +29.7 when rations are in stock.
                        var rationBonus = world.FoodRations > 0 ? 1.35f : 1f;
                        person.Hunger = Math.Min(
                            100f,
                            person.Hunger + deltaMinutes * HungerRecoveryPerMinute * rationBonus);

                        if (person.Hunger >= HungerSatisfiedThreshold)
                        {
                            // Crossing 70 resets hunger to the person's post-meal value (82 to
                            // 100) and ends the meal.
                            person.Hunger = GetPostMealHunger(person);
                            return false;
                        }
                    }
                    return true;
                }
                // With no canteen or dorm left, the switch breaks out and falls to false, so the
                // person is reassigned.
                break;

            case PersonnelState.Resting:
                if (dorms.Count > 0)
                {
                    if (atDestination)
                    {
                        person.Fatigue = Math.Min(
                            100f,
                            person.Fatigue + deltaMinutes * FatigueRecoveryPerMinute);
                    }
                    // Resting continues, even while still travelling, until fatigue reaches 88.
                    return person.Fatigue < FatigueRestedThreshold;
                }
                break;

            case PersonnelState.Medical:
                // Medical state lasts while any injury remains, whether or not a medical room
                // still exists.
                return person.Injury != InjuryLevel.None;
        }

        return false;
    }

    private static float GetPersonalHungerNeed(StaffMember person)
    {
        var seed = Seed(person.Id);
        // seed % 25 is 0 to 24, so the offset is -12 to 12 and the need is 28 to 52. Example: seed
        // 30 gives 5, then -7, then 33.
        var offset = (seed % 25) - 12;
        return HungerNeedThreshold + offset;
    }

    private static float GetPostMealHunger(StaffMember person)
    {
        var seed = Seed(person.Id);
        // seed % 19 is 0 to 18, so the result is 82 to 100 and never exceeds the hunger cap.
        return 82f + (seed % 19);
    }

    /// <summary>
    /// Masking the sign bit makes the seed non-negative, so the modulo results above are never
    /// negative.
    /// </summary>
    private static int Seed(Guid id) => id.GetHashCode() & int.MaxValue;
}
