/*
 * Splits each in-game day into three 480-minute shifts and tracks, for scientists, security and
 * engineers only, whether the current shift meets its coverage target. The engine calls Update
 * once per tick. Update rotates every tracked person's shift once at least seven game days have
 * passed, posts a Cassie warning at each day boundary for any understaffed type, and drains mental
 * state during an understaffed night for security. The multiplier methods let other systems read
 * the understaffing results, and the summary and label methods reuse the same current-shift and
 * target logic.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class ShiftScheduleSystem
{
    /// <summary>
    /// Only these types rotate, count towards coverage or can be understaffed; any other type is
    /// skipped by rotation and never reported short.
    /// </summary>
    private static readonly PersonnelType[] ShiftTrackedTypes =
    {
        PersonnelType.Scientist,
        PersonnelType.Security,
        PersonnelType.Engineer
    };

    private const int MinutesPerDay = 1440;
    private const int ShiftDurationMinutes = 480;
    private const int RotationIntervalDays = 7;

    /// <summary>
    /// Example: GameMinute 2000 gives slot 2000 % 1440 = 560, which is past 480 but under 960 (two
    /// shift lengths), so the result is Afternoon.
    /// </summary>
    public static WorkShift GetCurrentShift(GameWorld world)
    {
        var slot = (int)(world.GameMinute % MinutesPerDay);
        if (slot < ShiftDurationMinutes)
        {
            return WorkShift.Morning;
        }

        if (slot < 960)
        {
            return WorkShift.Afternoon;
        }

        return WorkShift.Night;
    }

    /// <summary>
    /// DClass, Medic, ChaosAgent and GocObserver count as on duty at every hour; every other type
    /// is on duty only while its assigned shift matches the current one.
    /// </summary>
    public static bool IsOnDuty(StaffMember person, GameWorld world)
    {
        if (person.Type == PersonnelType.DClass || person.Type == PersonnelType.Medic)
        {
            return true;
        }

        if (person.Type is PersonnelType.ChaosAgent or PersonnelType.GocObserver)
        {
            return true;
        }

        return person.AssignedShift == GetCurrentShift(world);
    }

    /// <summary>
    /// Spreads same-type staff round-robin: the count of that type already in world.Personnel,
    /// modulo 3, is cast to WorkShift, so 4 existing engineers give 1. The cast relies on the
    /// enum's numeric values 0, 1 and 2 being the three shifts.
    /// </summary>
    public static WorkShift AssignShiftOnHire(GameWorld world, PersonnelType type)
    {
        var peers = world.Personnel.Count(p => p.Type == type);
        return (WorkShift)(peers % 3);
    }

    /// <summary>
    /// Advances one step from Morning to Afternoon to Night and back; any value outside the first
    /// two arms, Night included, becomes Morning.
    /// </summary>
    public static void CycleShift(StaffMember person)
    {
        person.AssignedShift = person.AssignedShift switch
        {
            WorkShift.Morning => WorkShift.Afternoon,
            WorkShift.Afternoon => WorkShift.Night,
            _ => WorkShift.Morning
        };
    }

    /// <summary>
    /// Rotation runs first, so the warning and the night drain judge coverage against the new
    /// assignments.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        MaybeRotateShifts(world);
        MaybeWarnUnderstaffed(world);
        ApplyNightSecurityMentalDrain(world, deltaMinutes);
    }

    /// <summary>
    /// Returns 1.35 only when the person is on duty now and their own type is short this shift;
    /// types outside the tracked list always get 1.
    /// </summary>
    public static float GetFatigueDecayMultiplier(GameWorld world, StaffMember person)
    {
        if (!IsOnDuty(person, world))
        {
            return 1f;
        }

        if (!IsTypeUnderstaffed(world, person.Type))
        {
            return 1f;
        }

        return 1.35f;
    }

    public static float GetObservationMistakeMultiplier(GameWorld world)
    {
        return IsTypeUnderstaffed(world, PersonnelType.Scientist) ? 1.25f : 1f;
    }

    public static float GetConstructionSpeedMultiplier(GameWorld world)
    {
        return IsTypeUnderstaffed(world, PersonnelType.Engineer) ? 0.85f : 1f;
    }

    /// <summary>
    /// Evacuated staff and staff on mandatory leave don't count towards coverage here, while
    /// CoverageSummary still counts people on leave, so the two can show different results.
    /// </summary>
    public static bool IsTypeUnderstaffed(GameWorld world, PersonnelType type)
    {
        if (!ShiftTrackedTypes.Contains(type))
        {
            return false;
        }

        var current = GetCurrentShift(world);
        var onDuty = world.Personnel.Count(p =>
            p.Type == type &&
            p.AssignedShift == current &&
            !p.Evacuated &&
            !p.OnMandatoryLeave);
        // Every tracked target is 1, so a type is short exactly when nobody of that type is
        // available on the current shift.
        return onDuty < GetCoverageTarget(type);
    }

    public static string ShiftLabel(WorkShift shift) => shift switch
    {
        WorkShift.Afternoon => "中班",
        WorkShift.Night => "夜班",
        _ => "早班"
    };

    /// <summary>
    /// Builds one segment per tracked type from the short label, the on-duty count, a slash, the
    /// target and a sufficient/short marker, prefixed with the current shift label.
    /// </summary>
    public static string CoverageSummary(GameWorld world)
    {
        var current = GetCurrentShift(world);
        var parts = new List<string>();
        foreach (var type in ShiftTrackedTypes)
        {
            var onDuty = world.Personnel.Count(p =>
                p.Type == type && p.AssignedShift == current && !p.Evacuated);
            var target = GetCoverageTarget(type);
            var flag = onDuty >= target ? "足" : "缺";
            parts.Add($"{TypeShort(type)}{onDuty}/{target}{flag}");
        }

        return $"当班·{ShiftLabel(current)} · {string.Join(" ", parts)}";
    }

    private static int GetCoverageTarget(PersonnelType type) => type switch
    {
        PersonnelType.Security => 1,
        PersonnelType.Scientist => 1,
        PersonnelType.Engineer => 1,
        _ => 0
    };

    private static string TypeShort(PersonnelType type) => type switch
    {
        PersonnelType.Security => "安保",
        PersonnelType.Engineer => "工程",
        _ => "科研"
    };

    private static void MaybeRotateShifts(GameWorld world)
    {
        if (!world.AutoShiftRotation)
        {
            return;
        }

        // Example: last rotation on day 3 and GameDay 10 give a gap of 7, so the shifts rotate and
        // day 10 becomes the new reference; on days 4 to 9 this returns early.
        if (world.GameDay - world.LastShiftRotationDay < RotationIntervalDays)
        {
            return;
        }

        if (world.LastShiftRotationDay > 0 && world.GameDay == world.LastShiftRotationDay)
        {
            return;
        }

        // Recording the day before cycling stops a second call on the same day from rotating
        // again; evacuated and on-leave staff rotate too.
        world.LastShiftRotationDay = world.GameDay;
        foreach (var person in world.Personnel.Where(p => ShiftTrackedTypes.Contains(p.Type)))
        {
            CycleShift(person);
        }

        world.AddEvent(
            "轮班调整",
            "编制人员已完成七日轮班轮换。",
            GameEventSeverity.Info);
    }

    private static void MaybeWarnUnderstaffed(GameWorld world)
    {
        // Runs only on ticks where GameMinute is an exact multiple of 1440; at that minute the
        // slot is 0, so the shift named in the message is always the morning one.
        if (world.GameMinute % MinutesPerDay != 0)
        {
            return;
        }

        foreach (var type in ShiftTrackedTypes)
        {
            if (!IsTypeUnderstaffed(world, type))
            {
                continue;
            }

            // The key passed with each announcement combines the personnel type and the game day,
            // so it differs per type and per day.
            world.Cassie.Enqueue(new Cassie.CassieAnnouncement
            {
                Code = "HR-SHF-01",
                Headline = "轮班告警",
                Message =
                    $"{ShiftLabel(GetCurrentShift(world))} {TypeShort(type)} 编制缺员，疲劳与失误风险上升。",
                Priority = Cassie.CassiePriority.Attention,
                GameMinute = world.GameMinute
            }, $"hr.shf.{type}.{world.GameDay}", 480);
        }
    }

    private static void ApplyNightSecurityMentalDrain(GameWorld world, int deltaMinutes)
    {
        if (GetCurrentShift(world) != WorkShift.Night)
        {
            return;
        }

        if (!IsTypeUnderstaffed(world, PersonnelType.Security))
        {
            return;
        }

        foreach (var person in world.Personnel)
        {
            if (person.Type == PersonnelType.DClass)
            {
                continue;
            }

            // Every non-D-Class person loses 0.01 per elapsed minute, evacuated or not, and the
            // value never drops below 0. A 3-minute tick removes 0.03, and a full 480-minute night
            // removes 4.8.
            person.MentalState = Math.Max(
                0f,
                person.MentalState - 0.01f * deltaMinutes);
        }
    }
}
