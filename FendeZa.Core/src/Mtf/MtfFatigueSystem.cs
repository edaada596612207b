/*
 * Tracks squad fatigue: each completed mission adds to it and daily rest in powered barracks
 * removes it. The level feeds a capture-chance penalty and a too-fatigued threshold of 85.
 */
using System;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

/// <summary>MTF 疲劳：执行任务累积，依赖兵营恢复。</summary>
public static class MtfFatigueSystem
{
    public static void OnMissionCompleted(GameWorld world, MtfSquad squad, bool success)
    {
        // Failures add 32 and successes 22, plus 8 from the second consecutive mission on: a third
        // straight failure adds 40, capped at 100.
        var gain = success ? 22f : 32f;
        squad.ConsecutiveMissions++;
        if (squad.ConsecutiveMissions >= 2)
            gain += 8f;
        squad.Fatigue = Math.Min(100f, squad.Fatigue + gain);
        squad.LastMissionCompletedMinute = world.GameMinute;
    }

    public static void OnRecoveryRest(GameWorld world, MtfSquad squad, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || squad.Fatigue <= 0f)
            return;

        // Rest is applied only when the game minute is a multiple of 1440: 6 while recovering, 3
        // while idle, and none without a powered barracks.
        if (world.GameMinute % 1440 != 0)
            return;

        var powered = MtfHelper.GetPoweredMtfRooms(world, RoomTags.MtfBarracks).Any();
        var rest = squad.Status switch
        {
            MtfSquadStatus.Recovering when powered => 6f,
            MtfSquadStatus.Idle when powered => 3f,
            _ => 0f
        };

        if (rest > 0f)
            squad.Fatigue = Math.Max(0f, squad.Fatigue - rest);
    }

    /// <summary>
    /// Fatigue 80 costs 0.2 of capture chance.
    /// </summary>
    public static float GetSuccessPenalty(MtfSquad squad) => squad.Fatigue * 0.0025f;

    public static bool IsTooFatigued(MtfSquad squad) => squad.Fatigue >= 85f;

    public static void ResetConsecutiveIfRested(MtfSquad squad)
    {
        if (squad.Fatigue <= 20f)
            squad.ConsecutiveMissions = 0;
    }
}
