/*
 * Plants CI sleepers among staff and runs their daily actions. Hiring can plant a sleeper by
 * chance once pressure clears a difficulty-adjusted threshold. The daily tick can plant one
 * retroactively, subject to day, pressure and cooldown gates, and a forced variant skips those
 * gates. Each plant path acts only when no other sleeper exists. Review code uses the suspicion
 * helpers to raise or clear flags.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.ChaosInsurgency;

public static class CiSleeperSystem
{
    private const int RetroactivePlantCooldownDays = 30;
    private const float RetroactivePressureThreshold = 50f;

    /// <summary>
    /// Intentionally empty: sleeper state lives on StaffMember and CiInsurgencyState, not in this
    /// class.
    /// </summary>
    public static void Reset()
    {
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
        {
            return;
        }

        if (world.GameMinute % 1440 != 0)
        {
            return;
        }

        TryRetroactivePlant(world);
        TickSleeperActions(world);
    }

    public static void TryPlantOnHire(GameWorld world, StaffMember person)
    {
        if (!CiHelper.CanPlantSleeper(person.Type))
        {
            return;
        }

        // 外包人员为临时编制，不植入 CI 潜伏
        if (person.IsContractor)
        {
            return;
        }

        // The base threshold of 35 passes through the difficulty system before comparison.
        if (world.CiInfiltrationPressure < DifficultyModifierSystem.GetEffectiveCiThreshold(world, 35f))
        {
            return;
        }

        // An 8% chance, rolled on the world's Rng, unlike this file's other rolls, which use
        // Random.Shared.
        if (world.Rng.NextDouble() >= 0.08f)
        {
            return;
        }

        // The new hire is excluded, so only another existing sleeper blocks the plant.
        if (world.Personnel.Any(p => p.Id != person.Id && p.IsCiSleeper))
        {
            return;
        }

        person.IsCiSleeper = true;
        person.SleeperLastActionMinute = world.GameMinute;
    }

    private static void TryRetroactivePlant(GameWorld world)
    {
        if (world.GameDay < 20)
        {
            return;
        }

        if (world.CiInfiltrationPressure < RetroactivePressureThreshold)
        {
            return;
        }

        // Example: last plant on day 10, today day 35, gives 25 < 30, so nothing happens.
        if (world.GameDay - world.CiInsurgency.LastRetroactivePlantDay < RetroactivePlantCooldownDays)
        {
            return;
        }

        if (CiHelper.CountSleepers(world) > 0)
        {
            return;
        }

        List<StaffMember> eligible = CiHelper.EligibleStaff(world).Where(p => !p.IsCiSleeper).ToList();
        if (eligible.Count == 0)
        {
            return;
        }

        world.CiInsurgency.LastRetroactivePlantDay = world.GameDay;
        StaffMember target = eligible[Random.Shared.Next(eligible.Count)];
        target.IsCiSleeper = true;
        target.SleeperLastActionMinute = world.GameMinute;

        world.AddEvent("编制异常", "人事档案回溯发现个别编内人员背景存在未解释空白，建议启动内部审查。", GameEventSeverity.Warning);
    }

    /// <summary>
    /// Skips the day, pressure and cooldown gates but still stamps LastRetroactivePlantDay, which
    /// restarts the 30-day cooldown.
    /// </summary>
    public static void TryRetroactivePlantForced(GameWorld world)
    {
        if (CiHelper.CountSleepers(world) > 0)
        {
            return;
        }

        List<StaffMember> eligible = CiHelper.EligibleStaff(world).Where(p => !p.IsCiSleeper).ToList();
        if (eligible.Count == 0)
        {
            return;
        }

        world.CiInsurgency.LastRetroactivePlantDay = world.GameDay;
        StaffMember target = eligible[Random.Shared.Next(eligible.Count)];
        target.IsCiSleeper = true;
        target.SleeperLastActionMinute = world.GameMinute;
    }

    private static void TickSleeperActions(GameWorld world)
    {
        foreach (StaffMember sleeper in world.Personnel.Where(p => p.IsCiSleeper))
        {
            // A sleeper acts at most once per 1440 minutes. A new plant stamps its minute, so its
            // first action comes a day later.
            if (world.GameMinute - sleeper.SleeperLastActionMinute < 1440)
            {
                continue;
            }

            sleeper.SleeperLastActionMinute = world.GameMinute;

            double roll = Random.Shared.NextDouble();
            float ci079Boost = Ci079ResonanceSystem.IsActive(world) ? 0.15f : 0f;

            // With resonance the first branch covers every roll below 0.5, so the raid-weight
            // branch below cannot fire.
            if (roll < 0.35 + ci079Boost)
            {
                // Next(3) adds 0 to 2 more, so pressure rises by 2 to 4, capped at 100.
                world.CiInfiltrationPressure = Math.Min(100f, world.CiInfiltrationPressure + 2f + Random.Shared.Next(3));
            }
            else
            {
                if (roll < 0.5 && world.CiInfiltrationPressure >= 60f)
                {
                    // Assigned outright, which overwrites any lower or higher value already set.
                    world.CiInsurgency.RaidWeightMultiplier = 1.5f;
                }

                // Only rolls from the first-branch threshold up to 0.65 reach here. Security or
                // engineering sleepers then get a further 20% chance of the sensor event.
                if (roll < 0.65 && (sleeper.Type == PersonnelType.Security || sleeper.Type == PersonnelType.Engineer))
                {
                    if (Random.Shared.NextDouble() < 0.20)
                    {
                        world.AddEvent("设备异常", "工程组报告某走廊传感器读数异常，可能与近期编制波动有关。", GameEventSeverity.Info);
                    }
                }
            }
        }
    }

    public static void ClearSleeper(StaffMember person)
    {
        // SleeperLastActionMinute is left as is; only the flag and suspicion reset.
        person.IsCiSleeper = false;
        person.SleeperSuspicionLevel = 0;
    }

    public static void RaiseSuspicion(StaffMember person, int amount)
    {
        // Capped at 100; for example, 90 plus 25 gives 100.
        person.SleeperSuspicionLevel = Math.Min(100, person.SleeperSuspicionLevel + amount);
    }
}
