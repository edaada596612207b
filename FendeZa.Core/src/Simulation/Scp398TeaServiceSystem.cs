/*
 * Runs a once-a-day tea service for SCP-398 while at least one room holding it is secure and fully
 * built. At game hour 8, Update checks each listed guest; a missing, evacuated or ineligible
 * guest, or an empty list, counts as one mismatch for that day. Mismatches build up in
 * world.Scp398.MismatchCount, each lowering the audit rating, and from the third onward each one
 * breaches the first 398 room; only OnObjectRecovery sets the count back to zero. A weekly roll
 * can also cause a theft breach unless the silver lock flag, its measure and all containment
 * measures are active.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-398 daily royal tea service when contained and guest roster is defined.
/// </summary>
public static class Scp398TeaServiceSystem
{
    private const string Scp398Id = "scp-398";
    private const string SilverLockMeasureId = "measure.scp-398.silver-service-lock";
    private const int MaxGuests = 3;
    private const int ServiceHour = 8;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (!Is398Contained(world)) {
            return;
        }

        // Hour and day come from the absolute minute, and the service runs only on minute 480 of a
        // day; for example, GameMinute 1920 is day 1 at hour 8.
        long hour = world.GameMinute / 60 % 24;
        int day = (int)(world.GameMinute / 1440);
        if (hour != ServiceHour || world.GameMinute % 60 != 0) {
            return;
        }

        // Guards against a second service if Update is called more than once on the same day.
        if (world.Scp398.LastServiceDay == day) {
            return;
        }

        world.Scp398.LastServiceDay = day;
        RunDailyTeaService(world);

        // GameMinute % 10080 == 480 matches 08:00 on days 0, 7, 14 and so on; on those days there
        // is a 3% chance of theft unless the lock check passes.
        if (world.GameMinute % 10080 == 480 && !IsSilverLockActive(world) && rng.NextDouble() < 0.03) {
            TriggerTheftBreach(world);
        }
    }

    /// <summary>
    /// True if any one matching room qualifies, even if another room assigned to 398 is breached.
    /// </summary>
    public static bool Is398Contained(GameWorld world)
        => world.GetAllRooms().Any(r =>
            r.AssignedScpId == Scp398Id &&
            r.ContainmentStatus == ContainmentStatus.Secure &&
            !r.IsUnderConstruction);

    /// <summary>
    /// Accepts at most 3 distinct people and only while contained. The ethics flag is stored with
    /// the entry and matters only for D-class staff.
    /// </summary>
    public static bool TryAddGuest(GameWorld world, Guid personId, bool dClassEthicsApproved = false)
    {
        if (!Is398Contained(world) || world.Scp398.TeaGuests.Count >= MaxGuests) {
            return false;
        }

        if (world.Scp398.TeaGuests.Any(g => g.PersonId == personId)) {
            return false;
        }

        world.Scp398.TeaGuests.Add(new Scp398TeaGuestEntry {
            PersonId = personId,
            DClassEthicsApproved = dClassEthicsApproved
        });
        return true;
    }

    public static bool TryRemoveGuest(GameWorld world, Guid personId)
    {
        // Removal works even while 398 is not contained.
        Scp398TeaGuestEntry? entry = world.Scp398.TeaGuests.FirstOrDefault(g => g.PersonId == personId);
        if (entry == null) {
            return false;
        }

        world.Scp398.TeaGuests.Remove(entry);
        return true;
    }

    public static void OnServiceProtocolComplete(GameWorld world)
    {
        world.Scp398.ServiceProtocolUnlocked = true;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        string mismatch = world.Scp398.MismatchCount > 0
            ? $" · 错配 {world.Scp398.MismatchCount}/3"
            : "";
        return $"茶叙名单 {world.Scp398.TeaGuests.Count}/{MaxGuests}{mismatch}";
    }

    /// <summary>
    /// Clears the mismatch history and sets the silver lock flag again; IsSilverLockActive still
    /// also needs the measure to be active.
    /// </summary>
    public static void OnObjectRecovery(GameWorld world)
    {
        world.Scp398.MismatchCount = 0;
        world.Scp398.SilverLockActive = true;
    }

    private static void RunDailyTeaService(GameWorld world)
    {
        // An empty list counts as a mismatch, so leaving the roster empty still builds toward a
        // breach.
        if (world.Scp398.TeaGuests.Count == 0) {
            RecordMismatch(world, null, "茶叙名单为空");
            return;
        }

        bool mismatch = false;
        // Every guest is checked even after a mismatch is found: eligible guests gain 2 mental
        // (capped at 100) and ineligible ones lose 8. No matter how many guests fail, only one
        // mismatch is recorded per day.
        foreach (Scp398TeaGuestEntry guest in world.Scp398.TeaGuests) {
            StaffMember? person = world.Personnel.FirstOrDefault(p => p.Id == guest.PersonId);
            if (person == null || person.Evacuated) {
                mismatch = true;
                continue;
            }

            if (!IsGuestEligible(person, guest)) {
                mismatch = true;
                person.MentalState = Math.Max(0f, person.MentalState - 8f);
                continue;
            }

            person.MentalState = Math.Min(100f, person.MentalState + 2f);
        }

        if (mismatch) {
            RecordMismatch(world, null, "职级/区域错配茶叙");
            return;
        }

        // Morale gain and the one-unit clean-water cost apply only when every guest is valid.
        SiteMoraleSystem.Adjust(world, 1.5f, "398 皇家茶叙");
        world.CleanWater = Math.Max(0, world.CleanWater - 1);
    }

    private static bool IsGuestEligible(StaffMember person, Scp398TeaGuestEntry guest)
    {
        // D-class staff qualify only with ethics approval; otherwise only scientists, GOC
        // observers and medics qualify.
        if (person.Type == PersonnelType.DClass) {
            return guest.DClassEthicsApproved;
        }

        return person.Type is PersonnelType.Scientist or PersonnelType.GocObserver or PersonnelType.Medic;
    }

    /// <summary>
    /// Both calls in this class pass a null person, so the event text is just the reason.
    /// </summary>
    private static void RecordMismatch(GameWorld world, StaffMember? person, string reason)
    {
        world.Scp398.MismatchCount++;
        AuditSystem.AdjustRating(world, -2, "SCP-398 错配茶叙");
        world.AddEvent("398 茶叙", person != null ? $"{person.Name} {reason}，出现微模因茶叙反应。" : reason, GameEventSeverity.Warning);
        CassieAlertHelper.Broadcast(
            world,
            "TEA-398-01",
            CassiePriority.Warning,
            "SCP-398 tea service protocol mismatch.",
            "tea:398:01",
            cooldownMinutes: 720);

        // Successful services do not lower the count. For example, three bad days separated by
        // good days still cause a breach on the third, and so does every mismatch after it until
        // OnObjectRecovery.
        if (world.Scp398.MismatchCount < 3) {
            return;
        }

        PlacedStructure? room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp398Id);
        if (room != null) {
            ScpBreachRouter.TriggerBreach(world, room, Scp398Id, "SCP-398 连续错配茶叙，微模因突破。");
        }
    }

    private static void TriggerTheftBreach(GameWorld world)
    {
        PlacedStructure? room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp398Id);
        if (room == null) {
            return;
        }

        // The lock flag is cleared before the breach, so the lock check fails until
        // OnObjectRecovery sets it again.
        world.Scp398.SilverLockActive = false;
        ScpBreachRouter.TriggerBreach(world, room, Scp398Id, "SCP-398 银器柜未上锁，茶具位移失窃。");
        CassieAlertHelper.Broadcast(
            world,
            "TEA-398-02",
            CassiePriority.Critical,
            "SCP-398 silver service displacement detected.",
            "tea:398:02",
            cooldownMinutes: 360);
    }

    /// <summary>
    /// Uses only the first room assigned to 398 and requires all of these together: the world lock
    /// flag, the silver-service measure, and every containment measure for 398 active.
    /// </summary>
    private static bool IsSilverLockActive(GameWorld world)
    {
        PlacedStructure? room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp398Id);
        return room != null
               && world.Scp398.SilverLockActive
               && room.ActiveMeasureIds.Contains(SilverLockMeasureId)
               && ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp398Id);
    }
}
