/*
 * Groups living, non-evacuated staff on one floor into square map cells, and turns each occupied
 * cell into an average mental state, a worst injury, a head count and a stress score from
 * ComputeStress. GetSiteSummary counts low-mental and injured staff across the whole site, then
 * runs GetCells on every floor to find the single highest-stress cell. Nothing in the world is
 * modified.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Read-only aggregation of personnel vitals for the map overlay.
/// </summary>
public static class PersonnelVitalsMapQuery
{
    public static IReadOnlyList<VitalsCell> GetCells(GameWorld world, SiteFloor floor)
    {
        // Positions share units with CellSize, so with CellSize 64 a PosX of 250 lands in column
        // 3.
        int cell = world.Site.GetMap(floor).CellSize;
        Dictionary<(int X, int Y), List<StaffMember>> groups = new();

        foreach (StaffMember person in world.Personnel)
        {
            if (person.Floor != floor || person.Evacuated || person.Health <= 0f)
                continue;

            // The int cast truncates toward zero, so a position of -10 with cell 64 gives column
            // 0, the same as small positive positions.
            int cx = (int)(person.PosX / cell);
            int cy = (int)(person.PosY / cell);
            (int X, int Y) key = (cx, cy);

            if (!groups.TryGetValue(key, out List<StaffMember>? list))
            {
                list = new List<StaffMember>();
                groups[key] = list;
            }

            list.Add(person);
        }

        // Only cells holding at least one qualifying person appear, so Average and Max never see
        // an empty list.
        return groups.Select(kv =>
        {
            float avgMental = kv.Value.Average(p => p.MentalState);
            // Max picks the highest InjuryLevel value, and the rest of the code treats a higher
            // value as a worse injury.
            InjuryLevel maxInjury = kv.Value.Max(p => p.Injury);
            float stress = ComputeStress(avgMental, maxInjury);

            return new VitalsCell(
                kv.Key.X,
                kv.Key.Y,
                avgMental,
                maxInjury,
                kv.Value.Count,
                stress);
        }).ToList();
    }

    public static SiteSummary GetSiteSummary(GameWorld world)
    {
        // These use the same living, non-evacuated filter as GetCells but span every floor.
        int lowMental = world.Personnel.Count(p =>
            !p.Evacuated && p.Health > 0f && PersonnelVitalsSystem.IsLowMental(p));
        int injured = world.Personnel.Count(p =>
            !p.Evacuated && p.Health > 0f && p.Injury >= InjuryLevel.Minor);

        // The dash stays when no cell on any floor has stress above 0.
        string sector = "—";
        float bestStress = 0f;
        foreach (SiteFloor floor in SiteFloorHelper.All())
        {
            foreach (VitalsCell cell in GetCells(world, floor))
            {
                // Strictly greater, so on a tie the first cell found keeps the label, following
                // the order of SiteFloorHelper.All.
                if (cell.StressScore <= bestStress)
                    continue;
                bestStress = cell.StressScore;
                sector = $"{SiteFloorHelper.GetDisplayName(floor)} ({cell.X},{cell.Y})";
            }
        }

        return new SiteSummary(lowMental, injured, sector);
    }

    /// <summary>
    /// Mental → 0–100 stress. Lower mental = higher base stress.
    /// Critical injury pushes a cell toward high stress even with good mental.
    /// </summary>
    public static float ComputeStress(float avgMental, InjuryLevel maxInjury)
    {
        // Worked example: average mental 40 with a Serious injury gives 60 × 0.6 + 70 × 0.4 = 36 +
        // 28 = 64; mental 100 with no injury gives 0.
        float injuryBonus = maxInjury switch
        {
            InjuryLevel.Critical => 100f,
            InjuryLevel.Serious => 70f,
            InjuryLevel.Minor => 35f,
            _ => 0f
        };

        return (100f - avgMental) * 0.6f + injuryBonus * 0.4f;
    }

    public sealed record VitalsCell(
        int X,
        int Y,
        float AvgMental,
        InjuryLevel MaxInjury,
        int StaffCount,
        float StressScore);

    public sealed record SiteSummary(
        int LowMentalCount,
        int InjuredCount,
        string HighestStressSector);
}
