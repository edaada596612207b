/*
 * Tracks SCP-217 infections held in world.Scp217: once a day each infected person may pass the
 * infection to someone on the same floor, a zone-breach flag drains everyone's mental state, and a
 * purification timer wipes all infections after enough minutes. Update runs those three ticks in
 * that order. TryStartPurify arms the timer by setting PurifyProgress to 1, because TickPurify
 * only runs while progress is above zero. OnBreach raises the zone flag and infects one person.
 * GetProductionPenalty, GetStatusLabel and the daily spread all use the same two room checks:
 * bio-seal coverage and a production room nearby.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-217 发条病毒：感染传染、工坊隔离、zone 感染与净化。</summary>
public static class Scp217ClockworkSystem
{
    private const string Scp217Id = "scp-217";
    private const float SpreadChancePerDay = 0.08f;
    private const int PurifyMedicalCost = 20;
    private const long PurifyMinutesRequired = 8 * 60;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // The daily spread runs only when an update lands exactly on a multiple of 1440 minutes.
        // If a delta steps over the boundary, that day's roll does not happen.
        if (world.GameMinute % 1440 == 0)
            TickDailySpread(world, rng);

        if (world.Scp217.ZoneBreachActive)
            TickZoneBreach(world, deltaMinutes);

        // PurifyProgress also serves as the running flag: 0 means idle, so TryStartPurify sets it
        // to 1 to start the timer.
        if (world.Scp217.PurifyProgress > 0)
            TickPurify(world, deltaMinutes);
    }

    public static bool Is217Contained(GameWorld world)
    {
        return world.GetAllRooms().Any(r =>
            r.AssignedScpId == Scp217Id
            && r.ContainmentStatus == ContainmentStatus.Secure
            && !r.IsUnderConstruction);
    }

    public static void InfectPerson(GameWorld world, StaffMember person, string reason)
    {
        // A person who is already listed is left alone: no new entry, no fatigue change and no
        // event.
        if (world.Scp217.Infections.Any(i => i.PersonId == person.Id))
            return;

        world.Scp217.Infections.Add(new Scp217InfectionEntry
        {
            PersonId = person.Id,
            InfectedSinceMinute = world.GameMinute
        });
        // Infection cuts Fatigue by 25, floored at 0; for example 10 becomes 0.
        person.Fatigue = Math.Max(0f, person.Fatigue - 25f);
        world.AddEvent(
            "217 发条感染",
            $"{person.Name} 接触 SCP-217 样本：{reason}。",
            GameEventSeverity.Warning,
            GameEventCategory.Unknown);
    }

    /// <summary>
    /// Returns 1 when nobody is infected and 0.7 when people are infected but no room holds
    /// SCP-217. Otherwise it starts at 1. Missing bio-seal coverage or a production room within
    /// distance 2 sets it to 0, and three or more infections halve it. Example: sealed, no workshop
    /// nearby, 3 infected gives 0.5.
    /// </summary>
    public static float GetProductionPenalty(GameWorld world)
    {
        if (world.Scp217.Infections.Count == 0)
            return 1f;

        var room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp217Id);
        if (room is null)
            return 0.7f;

        float multiplier = 1f;
        if (!BioSealedCorridorSystem.HasBioSealCoverage(
                world, room, world.GetStructureFloor(room.InstanceId)))
            multiplier *= 0f;

        if (HasWorkshopAdjacent(world, room))
            multiplier *= 0f;

        if (world.Scp217.Infections.Count >= 3)
            multiplier *= 0.5f;

        return multiplier;
    }

    public static int GetInfectedCount(GameWorld world) => world.Scp217.Infections.Count;

    /// <summary>
    /// Needs at least one infection and 20 medical supplies. A call while a purge is already
    /// running pays again and sets progress back to 1.
    /// </summary>
    public static bool TryStartPurify(GameWorld world)
    {
        if (world.Scp217.Infections.Count == 0)
            return false;
        if (world.Logistics.MedicalSupplies < PurifyMedicalCost)
            return false;

        world.Logistics.MedicalSupplies -= PurifyMedicalCost;
        world.Scp217.PurifyProgress = 1;
        world.AddEvent("217 净化", "工程师启动 SCP-217 感染者净化程序。", GameEventSeverity.Info, GameEventCategory.Unknown);
        return true;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        int count = world.Scp217.Infections.Count;
        if (count == 0 && !world.Scp217.ZoneBreachActive)
            return "无感染者";
        // The breach label takes priority over the isolation label whenever the zone flag is set.
        if (world.Scp217.ZoneBreachActive)
            return $"zone 感染 · 感染者 {count}";

        float penalty = GetProductionPenalty(world);
        // The first text is chosen only when the multiplier is 0. With full isolation and three or
        // more infected the penalty is 0.5, which still shows the second text.
        return $"感染者 {count} · 工坊隔离{(penalty <= 0f ? "失效" : "生效")}";
    }

    private static void TickDailySpread(GameWorld world, Random rng)
    {
        if (world.Scp217.Infections.Count == 0)
            return;

        var room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == Scp217Id);
        // Starts at 1 and doubles for missing bio-seal coverage, then doubles again for a nearby
        // production room, so it reaches at most 4. It stays 1 when no room holds SCP-217.
        float spreadMultiplier = 1f;
        if (room is not null)
        {
            if (!BioSealedCorridorSystem.HasBioSealCoverage(world, room, world.GetStructureFloor(room.InstanceId)))
                spreadMultiplier *= 2f;
            if (HasWorkshopAdjacent(world, room))
                spreadMultiplier *= 2f;
        }

        // The loop runs over a copy because entries are removed here and InfectPerson appends.
        // People infected today are not processed until the next day.
        foreach (var infection in world.Scp217.Infections.ToList())
        {
            var person = world.Personnel.FirstOrDefault(p => p.Id == infection.PersonId);
            // Entries for people who no longer exist or have been evacuated are dropped.
            if (person is null || person.Evacuated)
            {
                world.Scp217.Infections.Remove(infection);
                continue;
            }

            // Daily fatigue loss is 3 times the multiplier, for example 12 at a multiplier of 4.
            person.Fatigue = Math.Max(0f, person.Fatigue - 3f * spreadMultiplier);

            // The spread chance is 0.08 times the multiplier, giving 0.08, 0.16 or 0.32.
            if (rng.NextDouble() >= SpreadChancePerDay * spreadMultiplier)
                continue;

            var floor = person.Floor;
            // The target is picked at random from others on the same floor. If the target is
            // already infected, InfectPerson does nothing, but SpreadCount still goes up.
            var target = world.Personnel
                .Where(p => !p.Evacuated && p.Floor == floor && p.Id != person.Id)
                .OrderBy(_ => rng.Next())
                .FirstOrDefault();
            if (target is not null)
            {
                InfectPerson(world, target, "发条病毒接触传染");
                infection.SpreadCount++;
            }
        }
    }

    private static void TickZoneBreach(GameWorld world, int deltaMinutes)
    {
        foreach (var person in world.Personnel.Where(p => !p.Evacuated))
        {
            // Mental state falls 0.5 per 60 minutes; a 30-minute step costs 0.25.
            person.MentalState = Math.Max(0f, person.MentalState - 0.5f * deltaMinutes / 60f);
            if (person.MentalState < 40f && rngCheck(world))
                person.State = PersonnelState.Medical;
        }
    }

    /// <summary>
    /// This check is not random: it is true only on minutes divisible by 120. So people below 40
    /// move to Medical only on updates that land on those minutes.
    /// </summary>
    private static bool rngCheck(GameWorld world) => world.GameMinute % 120 == 0;

    private static void TickPurify(GameWorld world, int deltaMinutes)
    {
        // Progress starts at 1 and must reach 480. With 60-minute steps it goes 1, 61, …, 421, 481
        // and finishes on the eighth update.
        world.Scp217.PurifyProgress += deltaMinutes;
        if (world.Scp217.PurifyProgress < PurifyMinutesRequired)
            return;

        int cleared = world.Scp217.Infections.Count;
        // Clearing the list and the zone flag together ends both the infection and the breach
        // drain.
        world.Scp217.Infections.Clear();
        world.Scp217.PurifyProgress = 0;
        world.Scp217.ZoneBreachActive = false;
        world.AddEvent(
            "217 净化完成",
            $"SCP-217 感染者净化完成（{cleared} 人）。",
            GameEventSeverity.Info,
            GameEventCategory.Unknown);
    }

    /// <summary>
    /// Checks every other room whose definition has the Production tag and lies within Manhattan
    /// grid distance 2. Rooms with no definition are skipped, and the floor from
    /// GetAllRoomsWithFloor is not compared here.
    /// </summary>
    private static bool HasWorkshopAdjacent(GameWorld world, PlacedStructure room)
    {
        foreach (var (other, _) in world.GetAllRoomsWithFloor())
        {
            if (other.InstanceId == room.InstanceId)
                continue;
            var def = world.RoomRegistry.GetRoom(other.DefinitionId);
            if (def is null || (def.Tags & RoomTags.Production) == 0)
                continue;
            if (RoomProximityHelper.ManhattanGridDistance(room, other) <= 2)
                return true;
        }
        return false;
    }

    public static void OnBreach(GameWorld world, PlacedStructure room)
    {
        world.Scp217.ZoneBreachActive = true;
        // The first non-evacuated D-Class is preferred, then any non-evacuated person. If nobody
        // is left, only the flag and the broadcast happen.
        var victim = world.Personnel.FirstOrDefault(p => !p.Evacuated && p.Type == PersonnelType.DClass)
            ?? world.Personnel.FirstOrDefault(p => !p.Evacuated);
        if (victim is not null)
            InfectPerson(world, victim, "收容失效泄漏");

        Cassie.CassieAlertHelper.Broadcast(
            world,
            "BIO-217-01",
            Cassie.CassiePriority.Critical,
            "SCP-217 clockwork infection zone breach.",
            "bio:217:01",
            cooldownMinutes: 240);
    }
}
