/*
 * Applies radiation damage on each tick to staff who are not evacuated and who stand in nuclear
 * fallout. A person is exposed in either of two cases. One is a fallout-polluted cell with pending
 * work, at that cell's intensity. The other is a sector whose rebuild block is still running, at a
 * fixed intensity of 3. Health and fatigue drop per minute and mental state drops once a day, all
 * halved when a medic or clinic is near and medical supplies remain. Once a day, site morale also
 * falls for each still-blocked sector, and CASSIE warns once per affected sector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>Ongoing radiation stress for staff while in fallout / contaminated cells until purged.</summary>
public static class NuclearFalloutVitalsSystem
{
    private const float HealthDecayPerMinute = 0.02f;
    private const float FatigueDecayPerMinute = 0.025f;
    private const float MentalDecayPerDay = 0.4f;
    private const float MedicProximity = 180f;
    private const float ClinicProximity = 120f;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // Skips all work, including the daily morale step, when there is neither pollution nor
        // nuclear sector damage.
        if (world.PollutedCells.Count == 0 && world.NuclearDamagedSectors.Count == 0)
            return;

        // Powered medical rooms are collected once per tick and shared by every person's
        // mitigation check.
        var clinics = world.GetAllRooms()
            .Where(r => r.Powered
                        && (world.RoomRegistry.GetRoom(r.DefinitionId)?.Tags.HasFlag(RoomTags.Medical) ?? false))
            .ToList();

        var affectedSectors = new HashSet<string>(StringComparer.Ordinal);
        // True only on ticks where GameMinute falls exactly on a multiple of 1440. A tick that
        // steps past the boundary skips the daily mental and morale steps.
        var atDailyTick = world.GameMinute % 1440 == 0;

        foreach (var person in world.Personnel)
        {
            if (person.Evacuated)
                continue;
            if (!TryGetFalloutExposure(world, person, out var intensity, out var sectorKey))
                continue;

            var mitigation = GetMitigationMultiplier(world, person, clinics);
            ApplyRadiationStress(person, deltaMinutes, intensity, mitigation, atDailyTick);

            // The set limits the broadcast to one per sector per tick, and the 1440-minute
            // cooldown limits it to one per sector per day.
            if (sectorKey != null && affectedSectors.Add(sectorKey))
            {
                CassieAlertHelper.Broadcast(
                    world,
                    "RNW-FAL-02",
                    CassiePriority.Warning,
                    $"Personnel vitals affected by nuclear fallout in {SectorFallenSystem.FormatSectorKey(sectorKey)}. "
                    + "Rotate staff and schedule engineer purge.",
                    $"rnw:fal:vitals:{sectorKey}",
                    cooldownMinutes: 1440,
                    holdSeconds: 5f);
            }
        }

        if (world.GameMinute % 1440 == 0)
            ApplyDailyMoraleDebuff(world);
    }

    public static bool IsInActiveFalloutZone(GameWorld world, StaffMember person)
        => TryGetFalloutExposure(world, person, out _, out _);

    private static bool TryGetFalloutExposure(
        GameWorld world,
        StaffMember person,
        out int intensity,
        out string? sectorKey)
    {
        intensity = 0;
        sectorKey = null;

        var map = world.Site.GetMap(person.Floor);
        // Positions are divided by cell size and truncated, so with a CellSize of 32 a person at
        // (70, 10) maps to cell (2, 0).
        var cellX = (int)(person.PosX / map.CellSize);
        var cellY = (int)(person.PosY / map.CellSize);
        var cellKey = TopologyHelper.BuildPollutionCellKey(person.Floor, cellX, cellY);

        if (world.PollutedCells.TryGetValue(cellKey, out var cell)
            && cell.Source == PollutionSource.NuclearFallout
            && cell.HasPendingWork)
        {
            intensity = cell.Intensity;
            sectorKey = SectorHelper.BuildSectorKey(world, person.Floor, person.PosX, person.PosY);
            return true;
        }

        // sectorKey is filled even when the method returns false.
        sectorKey = SectorHelper.BuildSectorKey(world, person.Floor, person.PosX, person.PosY);
        if (world.NuclearDamagedSectors.TryGetValue(sectorKey, out var nuclear)
            && world.GameMinute < nuclear.BuildBlockedUntilMinute)
        {
            // A blocked sector counts only while GameMinute is before BuildBlockedUntilMinute.
            intensity = 3;
            return true;
        }

        return false;
    }

    private static float GetMitigationMultiplier(
        GameWorld world,
        StaffMember person,
        List<PlacedStructure> clinics)
    {
        // A medic counts only on the same floor, when not evacuated and within 180 units. An
        // exposed medic also meets this through their own distance of 0.
        var hasMedic = world.Personnel.Any(p =>
            p.Type == PersonnelType.Medic
            && p.Floor == person.Floor
            && !p.Evacuated
            && Distance(p, person) < MedicProximity);

        var inClinic = clinics.Any(c =>
        {
            if (person.AssignedRoomId == c.InstanceId)
                return true;
            return DistanceToRoom(world, person, c) < ClinicProximity;
        });

        // Either source of care needs MedicalSupplies above 0 before it halves the damage.
        var mitigated = (hasMedic || inClinic) && world.Logistics.MedicalSupplies > 0;
        return mitigated ? 0.5f : 1f;
    }

    private static void ApplyRadiationStress(
        StaffMember person,
        int deltaMinutes,
        int intensity,
        float mitigation,
        bool dailyTick)
    {
        // Example: intensity 3 with mitigation 0.5 over 10 minutes gives a scale of 1.5. Health
        // then falls by 0.02 × 10 × 1.5 = 0.3 and fatigue by 0.375. The daily mental loss ignores
        // intensity and is 0.4 × 0.5 = 0.2.
        var scale = intensity * mitigation;
        person.Health = Math.Max(0f, person.Health - HealthDecayPerMinute * deltaMinutes * scale);
        person.Fatigue = Math.Max(0f, person.Fatigue - FatigueDecayPerMinute * deltaMinutes * scale);
        if (dailyTick)
            person.MentalState = Math.Max(0f, person.MentalState - MentalDecayPerDay * mitigation);
    }

    private static void ApplyDailyMoraleDebuff(GameWorld world)
    {
        var sectorCount = world.NuclearDamagedSectors.Count(kv =>
            world.GameMinute < kv.Value.BuildBlockedUntilMinute);
        if (sectorCount <= 0)
            return;
        // Example: two still-blocked sectors lower morale by 0.6.
        SiteMoraleSystem.Adjust(world, -0.3f * sectorCount, "辐射余波区");
    }

    private static float Distance(StaffMember a, StaffMember b)
    {
        // Different floors return float.MaxValue, so every proximity test fails.
        if (a.Floor != b.Floor)
            return float.MaxValue;
        var dx = a.PosX - b.PosX;
        var dy = a.PosY - b.PosY;
        return MathF.Sqrt(dx * dx + dy * dy);
    }

    private static float DistanceToRoom(GameWorld world, StaffMember person, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        if (person.Floor != floor)
            return float.MaxValue;
        var center = MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        var dx = person.PosX - center.X;
        var dy = person.PosY - center.Y;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
