/*
 * Drains the mental state of staff who stand in chemically contaminated sectors. A person counts
 * as exposed when off the surface and their sector has a record whose build block has not yet
 * expired, so the drain stops when that record lapses.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class ChemicalSealVitalsSystem
{
    private const float MentalDecayPerMinute = 0.03f;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        foreach (var person in world.Personnel)
        {
            if (!IsInChemicalZone(world, person))
                continue;
            // Drains 0.03 per minute with a floor of 0; for example, a 10-minute tick takes 0.3.
            person.MentalState = Math.Max(0f, person.MentalState - MentalDecayPerMinute * deltaMinutes);
        }
    }

    public static bool IsInChemicalZone(GameWorld world, StaffMember person)
    {
        if (person.Floor == SiteFloor.Surface)
            return false;
        var key = SectorHelper.BuildSectorKey(world, person.Floor, person.PosX, person.PosY);
        return world.ChemicalContaminatedSectors.ContainsKey(key)
               && world.GameMinute < world.ChemicalContaminatedSectors[key].BuildBlockedUntilMinute;
    }
}
