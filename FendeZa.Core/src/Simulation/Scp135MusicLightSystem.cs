/*
 * Runs the scp-135 light-frequency mechanic against world.Scp135 state. Update tracks power
 * outages on every tick, then checks compliance once per in-game day. Non-compliance starts a
 * floor-wide zone debuff that drains mental state and morale each day and triggers a breach from
 * its third counted day. Compliance grants a per-frequency daily benefit, and staying on Stimulate
 * for more than seven daily checks can also start the debuff. The research and construction
 * multipliers fall back to 1 when the SCP is uncontained or the debuff is active.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class Scp135MusicLightSystem
{
    private const string Scp135Id = "scp-135";
    private const string FilterMeasureId = "measure.scp-135.frequency-filter";
    /// <summary>
    /// Outage length in minutes after which the room stops counting as compliant.
    /// </summary>
    private const int PowerOutThresholdMinutes = 360;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (!Is135Contained(world))
        {
            return;
        }

        var room = Get135Room(world);
        if (room == null)
        {
            return;
        }

        // Called before the daily gate so the outage start is stamped at the first unpowered tick,
        // not only at the day boundary.
        TrackPowerOut(world, room);
        if (world.GameMinute % 1440L != 0)
        {
            return;
        }

        // A later compliant day does not clear an active debuff here; only OnObjectRecovery resets
        // it.
        if (!IsCompliant(world, room))
        {
            if (!world.Scp135.ZoneDebuffActive)
            {
                ActivateZoneDebuff(world, room);
            }
        }
        else
        {
            ApplyDailyBenefits(world, room);
        }

        if (world.Scp135.ZoneDebuffActive)
        {
            // Activation sets DebuffDays to 0 and this line increments it the same day. So
            // activation on day N gives 1, day N+1 gives 2, and day N+2 reaches 3 and breaches;
            // the breach call repeats on every later day while the debuff stays active.
            world.Scp135.DebuffDays++;
            ApplyDebuffToFloor(world, room);
            if (world.Scp135.DebuffDays >= 3)
            {
                TriggerBreach(world, room);
            }
        }

        if (world.Scp135.Frequency == Scp135Frequency.Stimulate)
        {
            world.Scp135.StimulateDaysWithoutRotation++;
        }
        else
        {
            world.Scp135.StimulateDaysWithoutRotation = 0;
        }

        // A count above 7 means the eighth consecutive daily check on Stimulate; this starts the
        // debuff only when the room is otherwise compliant and no debuff is running.
        if (world.Scp135.StimulateDaysWithoutRotation > 7 && IsCompliant(world, room) && !world.Scp135.ZoneDebuffActive)
        {
            ActivateZoneDebuff(world, room);
        }
    }

    public static bool Is135Contained(GameWorld world) =>
        world.GetAllRooms().Any(r => r.AssignedScpId == Scp135Id && r.ContainmentStatus == ContainmentStatus.Secure && !r.IsUnderConstruction);

    public static bool TrySetFrequency(GameWorld world, Scp135Frequency frequency)
    {
        if (!Is135Contained(world))
        {
            return false;
        }

        world.Scp135.Frequency = frequency;
        // Any successful set, even to the same frequency, restarts the Stimulate streak.
        world.Scp135.StimulateDaysWithoutRotation = 0;
        return true;
    }

    public static float GetResearchMultiplier(GameWorld world)
    {
        if (!Is135Contained(world) || world.Scp135.ZoneDebuffActive)
        {
            return 1f;
        }

        // Focus gives +4% research; in the construction multiplier, Stimulate gives +3%.
        return world.Scp135.Frequency == Scp135Frequency.Focus ? 1.04f : 1f;
    }

    public static float GetConstructionMultiplier(GameWorld world)
    {
        if (!Is135Contained(world) || world.Scp135.ZoneDebuffActive)
        {
            return 1f;
        }

        return world.Scp135.Frequency == Scp135Frequency.Stimulate ? 1.03f : 1f;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (world.Scp135.ZoneDebuffActive)
        {
            return $"zone debuff · 第 {world.Scp135.DebuffDays} 日 · 须复位";
        }

        var freq = world.Scp135.Frequency switch
        {
            Scp135Frequency.Calm => "Calm",
            Scp135Frequency.Focus => "Focus",
            Scp135Frequency.Stimulate => "Stimulate",
            _ => "?"
        };
        // The Stimulate streak is shown only after it exceeds 4 days.
        return $"光频 {freq}{(world.Scp135.StimulateDaysWithoutRotation > 4 ? $" · Stimulate {world.Scp135.StimulateDaysWithoutRotation} 日" : "")}";
    }

    public static void OnObjectRecovery(GameWorld world)
    {
        world.Scp135.ZoneDebuffActive = false;
        world.Scp135.DebuffDays = 0;
        world.Scp135.StimulateDaysWithoutRotation = 0;
        world.Scp135.PowerOutSinceMinute = -1L;
    }

    public static string GetFrequencyLabel(Scp135Frequency frequency) => frequency switch
    {
        Scp135Frequency.Calm => "Calm",
        Scp135Frequency.Focus => "Focus",
        Scp135Frequency.Stimulate => "Stimulate",
        _ => frequency.ToString(),
    };

    private static void ApplyDailyBenefits(GameWorld world, PlacedStructure room)
    {
        var day = (int)(world.GameMinute / 1440L);
        // Stops benefits from being granted twice for the same day index.
        if (world.Scp135.LastBenefitDay == day)
        {
            return;
        }

        world.Scp135.LastBenefitDay = day;
        switch (world.Scp135.Frequency)
        {
            case Scp135Frequency.Calm:
                SiteMoraleSystem.Adjust(world, 0.3f, "135 Calm 光频");
                break;
            case Scp135Frequency.Stimulate:
                // Stimulate costs 0.5 mental per day for each non-evacuated staff member on the
                // room's floor; Focus has no daily effect here.
                foreach (var staff in GetPersonnelOnFloor(world, room))
                {
                    staff.MentalState = Math.Max(0f, staff.MentalState - 0.5f);
                }
                break;
        }
    }

    private static void ApplyDebuffToFloor(GameWorld world, PlacedStructure room)
    {
        foreach (var staff in GetPersonnelOnFloor(world, room))
        {
            staff.MentalState = Math.Max(0f, staff.MentalState - 2f);
        }

        SiteMoraleSystem.Adjust(world, -5f, "135 zone debuff");
    }

    private static void ActivateZoneDebuff(GameWorld world, PlacedStructure room)
    {
        world.Scp135.ZoneDebuffActive = true;
        world.Scp135.DebuffDays = 0;
        world.AddEvent("135 失校准", "SCP-135 光频失校准，同层 zone debuff 激活。", GameEventSeverity.Warning, GameEventCategory.Unknown);
        CassieAlertHelper.Broadcast(world, "LGT-135-01", CassiePriority.Warning,
            "SCP-135 frequency zone debuff active.", "lgt:135:01", 480);
    }

    private static void TriggerBreach(GameWorld world, PlacedStructure room)
    {
        const string scpId = "scp-135";
        ScpBreachRouter.TriggerBreach(world, room, scpId, "SCP-135 光频 zone debuff 持续 3 日未修复。");
    }

    /// <summary>
    /// Compliance needs power, the frequency filter measure itself, every scp-135 measure, and, if
    /// an outage is being tracked, an outage shorter than 360 minutes.
    /// </summary>
    private static bool IsCompliant(GameWorld world, PlacedStructure room) =>
        room.Powered
        && room.ActiveMeasureIds.Contains(FilterMeasureId)
        && ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp135Id)
        && (world.Scp135.PowerOutSinceMinute < 0L || world.GameMinute - world.Scp135.PowerOutSinceMinute < PowerOutThresholdMinutes);

    private static void TrackPowerOut(GameWorld world, PlacedStructure room)
    {
        if (room.Powered)
        {
            world.Scp135.PowerOutSinceMinute = -1L;
            return;
        }

        if (world.Scp135.PowerOutSinceMinute < 0L)
        {
            world.Scp135.PowerOutSinceMinute = world.GameMinute;
        }
    }

    private static IEnumerable<StaffMember> GetPersonnelOnFloor(GameWorld world, PlacedStructure room)
    {
        // The floor is resolved from the structure's InstanceId and compared with each staff
        // member's Floor.
        var floor = world.GetStructureFloor(room.InstanceId);
        return world.Personnel.Where(p => p.Floor == floor && !p.Evacuated);
    }

    /// <summary>
    /// Returns the first room assigned scp-135, whatever its containment status.
    /// </summary>
    private static PlacedStructure? Get135Room(GameWorld world) =>
        world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp135Id);
}
