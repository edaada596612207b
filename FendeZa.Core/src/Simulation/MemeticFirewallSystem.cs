/*
 * Turns two unlocked techs into a firewall tier of 0, 1 or 2, with the deployed tech taking
 * precedence over the prep tech. Every memetic multiplier is derived from that tier.
 */
namespace FendeZa.Core.Simulation;

/// <summary>技术手册 §16.8：模因防火墙（高级模因准备）量化模型。</summary>
public static class MemeticFirewallSystem
{
    /// <summary>高级模因准备（现有 tech.senior.memetic）。</summary>
    public const string PrepTechId = "tech.senior.memetic";

    /// <summary>已部署/已完成的模因防火墙规程。</summary>
    public const string DeployedTechId = "tech.memetic.firewall";

    public static int GetTier(GameWorld world)
    {
        // This check comes first, so a world with both techs gets tier 2.
        if (world.UnlockedTechs.Contains(DeployedTechId)) return 2;
        if (world.UnlockedTechs.Contains(PrepTechId)) return 1;
        return 0;
    }

    /// <summary>阶段减免档位（0–2）。</summary>
    public static int GetStageReduction(GameWorld world)
        => GetTier(world);

    /// <summary>持续理智损失乘数（1.0 / 0.90 / 0.80）。</summary>
    public static float GetMentalReductionMultiplier(GameWorld world)
        => GetTier(world) switch { >= 2 => 0.80f, 1 => 0.90f, _ => 1.0f };

    /// <summary>泄露类理智损失乘数（1.0 / 0.85 / 0.70）。</summary>
    public static float GetLeakReductionMultiplier(GameWorld world)
        => 1.0f - GetTier(world) * 0.15f;

    /// <summary>违规罚款乘数（1.0 / 0.75 / 0.50）。</summary>
    public static float GetViolationPenaltyMultiplier(GameWorld world)
        => 1.0f - GetTier(world) * 0.25f;

    /// <summary>
    /// Only tier 2 qualifies. ShouldForceExpungeUi uses this to raise its stage threshold from 2 to
    /// 3.
    /// </summary>
    public static bool Softens2521Filter(GameWorld world)
        => GetTier(world) >= 2;
}
