/*
 * Handles forced leave for staff other than D-class and MTF. On each day-boundary tick, it tracks
 * how long each eligible person has stayed below the mental threshold, sends them on 7 days of
 * leave after 3 days, and then returns anyone whose non-trauma leave has ended. TryOrderLeave lets
 * the player send someone below 40 on 5 days of leave for a +1 audit gain. CanEnterZone keeps
 * people on leave, or people who fail the training check, out of heavy containment, and LeaveLabel
 * formats the days left.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 强制休假制度。
/// </summary>
public static class EthicsMandatoryLeaveSystem
{
    public const float AutoTriggerMentalThreshold = 25f;
    public const float ManualTriggerMentalThreshold = 40f;
    public const int AutoTriggerDays = 3;
    public const int AutoLeaveDays = 7;
    public const int ManualLeaveDays = 5;
    private const int MinutesPerDay = 1440;
    private const int CassieCooldownMinutes = 12 * 60;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        if (world.GameMinute % MinutesPerDay != 0)
            return;

        // Auto-leave runs before expiry; leave placed this tick ends in the future, so it is not
        // ended in the same pass.
        CheckLowMentalAutoLeave(world);
        ProcessLeaveExpiry(world);
    }

    public static bool TryOrderLeave(GameWorld world, Guid staffId)
    {
        // An unknown id returns false and changes nothing.
        var person = world.Personnel.FirstOrDefault(p => p.Id == staffId);
        if (person == null)
            return false;
        if (person.Type is PersonnelType.DClass or PersonnelType.Mtf)
            return false;
        if (person.OnMandatoryLeave)
            return false;
        // Manual orders cover a wider band than auto leave: anyone below 40, while auto leave uses
        // 25 (or 30 under the humanitarian bias).
        if (person.MentalState >= ManualTriggerMentalThreshold)
            return false;

        ApplyLeave(world, person, MandatoryLeaveReason.EthicsOrder, ManualLeaveDays);
        AuditSystem.AdjustRating(world, 1, "主动下达强制休假令");
        return true;
    }

    public static IEnumerable<StaffMember> GetLowMentalStaff(GameWorld world) =>
        world.Personnel.Where(p =>
            p.Type is not PersonnelType.DClass and not PersonnelType.Mtf &&
            !p.OnMandatoryLeave &&
            p.MentalState < ManualTriggerMentalThreshold);

    public static bool CanEnterZone(GameWorld world, StaffMember person, SiteZone zone)
    {
        if (zone != SiteZone.HeavyContainment)
            return true;
        if (person.OnMandatoryLeave)
            return false;
        // Other zones are always allowed; only heavy containment checks leave and training.
        if (!EthicsTrainingSystem.CanEnterHcz(world, person))
            return false;
        return true;
    }

    public static string LeaveLabel(StaffMember person, GameWorld world)
    {
        if (!person.OnMandatoryLeave)
            return "";
        // Rounds up, so 1.5 days remaining shows as 2; an end minute already past shows the reason
        // alone.
        var daysLeft = person.MandatoryLeaveUntilMinute > world.GameMinute
            ? (int)Math.Ceiling((person.MandatoryLeaveUntilMinute - world.GameMinute) / (float)MinutesPerDay)
            : 0;
        var reason = person.LeaveReason switch
        {
            MandatoryLeaveReason.MentalHealth => "心理评估",
            MandatoryLeaveReason.EthicsOrder => "伦理下令",
            MandatoryLeaveReason.Trauma => "创伤",
            _ => "强制休假",
        };
        return daysLeft > 0 ? $"{reason}·剩余 {daysLeft} 日" : reason;
    }

    private static void CheckLowMentalAutoLeave(GameWorld world)
    {
        var threshold = GetAutoMentalThreshold(world);
        foreach (var person in world.Personnel)
        {
            if (person.Type is PersonnelType.DClass or PersonnelType.Mtf)
                continue;
            if (person.OnMandatoryLeave)
                continue;
            // Traumatized staff are not tracked here, and trauma leave is also skipped by
            // ProcessLeaveExpiry.
            if (person.Trauma != TraumaSeverity.None)
                continue;

            if (person.MentalState < threshold)
            {
                // A value of 0 means no low spell is being tracked. Example: first low at minute
                // 1440, leave is applied on the first daily check at or after 1440 + 4320 = 5760.
                if (person.LowMentalSinceMinute <= 0)
                    person.LowMentalSinceMinute = world.GameMinute;
                else if (world.GameMinute - person.LowMentalSinceMinute >= (long)AutoTriggerDays * MinutesPerDay)
                    ApplyLeave(world, person, MandatoryLeaveReason.MentalHealth, AutoLeaveDays);
            }
            else
                person.LowMentalSinceMinute = 0;
        }
    }

    private static float GetAutoMentalThreshold(GameWorld world)
    {
        // Under the humanitarian bias, the auto threshold rises from 25 to 30, so more staff
        // qualify.
        if (world.EthicsCommitteeFactionBias == EthicsCommitteeFactionBias.Humanitarian &&
            world.GameMinute < world.EthicsCommitteeBiasUntilMinute)
            return 30f;
        return AutoTriggerMentalThreshold;
    }

    private static void ApplyLeave(
        GameWorld world,
        StaffMember person,
        MandatoryLeaveReason reason,
        int days)
    {
        person.OnMandatoryLeave = true;
        person.LeaveReason = reason;
        person.MandatoryLeaveUntilMinute = world.GameMinute + (long)days * MinutesPerDay;
        // Clears the observation room and the low-mental timer, so a later low spell counts from
        // zero.
        person.ObservationDutyRoomId = null;
        person.LowMentalSinceMinute = 0;
        world.AddEvent(
            "强制休假",
            $"{person.Name} 须强制休假 {days} 日（{reason}）。",
            Events.GameEventSeverity.Warning);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "HR-LEV-01",
            Headline = "人事通告",
            Message = $"{person.Name} 须强制休假并接受心理评估。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
        }, $"hr.lev.{person.Id}", CassieCooldownMinutes);
    }

    private static void ProcessLeaveExpiry(GameWorld world)
    {
        // Iterates a snapshot of the personnel list made with ToArray.
        foreach (var person in world.Personnel.ToArray())
        {
            if (!person.OnMandatoryLeave)
                continue;
            if (person.LeaveReason == MandatoryLeaveReason.Trauma)
                continue;
            // An end minute of 0 or less means no end is set, and such leave is not ended here.
            if (person.MandatoryLeaveUntilMinute <= 0 || world.GameMinute < person.MandatoryLeaveUntilMinute)
                continue;

            person.OnMandatoryLeave = false;
            person.LeaveReason = MandatoryLeaveReason.None;
            person.MandatoryLeaveUntilMinute = 0;
            // Returning staff are put back in the Idle state.
            person.State = PersonnelState.Idle;
            world.AddEvent("强制休假", $"{person.Name} 强制休假期满，获准返岗。", Events.GameEventSeverity.Info);
            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "HR-LEV-02",
                Headline = "人事通告",
                Message = $"{person.Name} 已完成强制休假，获准返岗。",
                Priority = CassiePriority.Routine,
                GameMinute = world.GameMinute,
            }, $"hr.lev.return.{person.Id}", CassieCooldownMinutes);
        }
    }
}
