/*
 * Maps the ration level to multipliers for food use, research efficiency, security treatment and
 * spoilage. Update applies the wartime mental cost to scientists each tick.
 */
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class RationLevelSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (world.Logistics.RationLevel != RationLevel.Wartime)
            return;
        foreach (StaffMember staff in world.Personnel.Where(p => p.Type == PersonnelType.Scientist))
            staff.MentalState = Math.Max(0f, staff.MentalState - (0.02f * deltaMinutes));
    }

    public static float GetFoodConsumptionMultiplier(RationLevel level)
    {
        // Any level other than austerity or wartime falls through to the neutral value.
        return level switch
        {
            RationLevel.Austerity => 0.7f,
            RationLevel.Wartime => 0.5f,
            _ => 1f
        };
    }

    public static float GetResearchEfficiencyMultiplier(RationLevel level)
    {
        return level switch
        {
            RationLevel.Austerity => 0.95f,
            RationLevel.Wartime => 0.9f,
            _ => 1f
        };
    }

    public static float GetSecurityTreatmentBonus(RationLevel level)
    {
        return level == RationLevel.Wartime ? 1.15f : 1f;
    }

    public static float GetSpoilageRateMultiplier(RationLevel level)
    {
        return level switch
        {
            RationLevel.Austerity => 1.1f,
            RationLevel.Wartime => 1.2f,
            _ => 1f
        };
    }

    public static string GetLabel(RationLevel level)
    {
        return level switch
        {
            RationLevel.Austerity => "紧缩配给",
            RationLevel.Wartime => "战时配给",
            _ => "标准配给"
        };
    }
}
