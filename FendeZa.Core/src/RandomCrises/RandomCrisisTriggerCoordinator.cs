/*
 * Limits random crises to one start per GameDay through RandomCrisisLastTriggerDay, which
 * MarkTriggeredToday sets, and scales base chances by the difficulty threat multiplier.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RandomCrises;

public static class RandomCrisisTriggerCoordinator
{
    public static bool CanTriggerNewCrisisToday(GameWorld world)
        => world.RandomCrisisLastTriggerDay != world.GameDay;

    public static void MarkTriggeredToday(GameWorld world)
        => world.RandomCrisisLastTriggerDay = world.GameDay;

    public static double ScaleDailyChance(GameWorld world, double baseChance)
        => baseChance * DifficultyModifierSystem.GetThreatChanceMultiplier(world);
}
