/*
 * Tracks how well SCP-682 has adapted to each MTF recall tactic. The key is the squad's special
 * task force id, or its designation when that id is null. Each recall attempt, whether it succeeds
 * or fails, adds 0.12 resistance up to 0.65. A failure at 0.24 or more sends a mail. Callers read
 * the resistance, which is lowered when the reverse-engineering unlock applies, and pass it to the
 * two chance adjusters.
 */
using FendeZa.Core.Mtf;

namespace FendeZa.Core.Simulation;

/// <summary>MTF 召回 SCP-682 的战术适应性（战术级，非小队级）。</summary>
public static class Scp682MtfAdaptivitySystem
{
    private const float ResistancePerRecall = 0.12f;
    private const float MaxResistance = 0.65f;

    public static float GetTacticResistance(GameWorld world, MtfSquad squad)
    {
        var key = GetTacticKey(squad);
        var baseResistance = world.Scp682Adaptive.MtfTacticResistance.GetValueOrDefault(key);
        if (ReverseEngineeringSystem.HasReverseUnlocked(world, "scp-682"))
            baseResistance = Math.Max(0f, baseResistance - JointResearchSystem.Get682MtfPenaltyReduction(world));
        return baseResistance;
    }

    /// <summary>
    /// Half the resistance is subtracted, then the result is clamped to 0.05–0.95. A base of 0.8
    /// with resistance 0.36 gives 0.62.
    /// </summary>
    public static float ApplySuccessPenalty(float baseChance, float resistance) =>
        Math.Clamp(baseChance - resistance * 0.5f, 0.05f, 0.95f);

    /// <summary>
    /// Adds 30% of the resistance, capped at 0.95. A base of 0.2 with resistance 0.36 gives 0.308.
    /// </summary>
    public static float ApplyCasualtyBonus(float baseChance, float resistance) =>
        Math.Clamp(baseChance + resistance * 0.3f, 0f, 0.95f);

    public static void RecordRecallAttempt(GameWorld world, MtfSquad squad, bool success)
    {
        var key = GetTacticKey(squad);
        var prior = world.Scp682Adaptive.MtfTacticResistance.GetValueOrDefault(key);
        prior = Math.Min(MaxResistance, prior + ResistancePerRecall);
        world.Scp682Adaptive.MtfTacticResistance[key] = prior;
        // Starting from 0, the second recall with a tactic reaches 0.24, so mails begin with the
        // second failed attempt.
        if (!success && prior >= 0.24f)
        {
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.682.adapt.{key}.{world.GameMinute}",
                Sender = "MTF 指挥部",
                Subject = $"682 战术适应 — {squad.Designation}",
                Body = $"{squad.Designation} 对 SCP-682 的召回战术已被目标适应（抗性 {prior:P0}）。" +
                       "建议轮换 Nu-7 / Epsilon-11 或更换装备方案后再试。",
                GameMinute = world.GameMinute,
            });
        }
    }

    public static string GetTacticKey(MtfSquad squad) =>
        squad.SpecialTaskForceId ?? squad.Designation;
}
