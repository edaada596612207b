/*
 * Maintains the Chaos Insurgency infiltration pressure, a world value capped at 100, and turns it
 * into tiers and display text. UpdateDaily adds ComputeDailyGain once per game day and records the
 * highest value seen in PressurePeak. DescribeSources lists conditions for display; its entries do
 * not match the gain terms one for one.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.ChaosInsurgency;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class CiInfiltrationPressureSystem
{
    public const float MaxPressure = 100f;
    private const int MinutesPerGameDay = 1440;

    public static void UpdateDaily(GameWorld world)
    {
        // Acts only when GameMinute is an exact multiple of 1440.
        if (world.GameMinute % MinutesPerGameDay != 0)
            return;

        var gain = ComputeDailyGain(world);
        // A zero gain leaves both pressure and peak untouched; pressure never falls in this
        // method.
        if (gain <= 0f)
            return;

        world.CiInfiltrationPressure = Math.Min(MaxPressure, world.CiInfiltrationPressure + gain);
        UpdatePeak(world);
    }

    public static void UpdatePeak(GameWorld world)
    {
        world.CiInsurgency.PressurePeak = Math.Max(world.CiInsurgency.PressurePeak, world.CiInfiltrationPressure);
    }

    public static float ComputeDailyGain(GameWorld world)
    {
        var gain = 0f;

        if (world.SiteAuditRating < 35)
            gain += 2f;

        if (PowerAnomalyDetectionSystem.IsAnomalyActive(world))
            gain += 3f;

        if (world.ChaosInsurgencyModActive)
            gain += 4f;

        if (world.SiteThreatLevel >= 6)
            gain += 1f;

        if (Ci079ResonanceSystem.IsActive(world))
            gain += 2f;

        var poison = world.CiInsurgency.ActivePoison;
        if (poison is { Investigating: false })
            gain += 1f;

        // High morale together with three or more security staff takes 1 off the gain.
        if (world.SiteMorale >= 60f &&
            world.Personnel.Count(p => p.Type == PersonnelType.Security) >= 3)
            gain -= 1f;

        if (world.CiInfiltrationPressure >= 40f &&
            CiInternalReviewSystem.GetDaysSinceLastReview(world) >= 21)
            gain += 1.5f;

        // The gain is floored at zero before the multiplier is applied. For example, low audit (2)
        // plus the CI mod (4) minus morale (1) gives 5, which the deception multiplier then
        // scales.
        gain = Math.Max(0f, gain);
        return gain * CassieDeceptionSystem.GetInfiltrationGainMultiplier(world);
    }

    public static CiPressureTier GetTier(float pressure)
    {
        // Bounds are tested from the highest down: 54.9 is Active, 55 is Critical, and 75 or more
        // is Imminent.
        return pressure switch
        {
            >= 75f => CiPressureTier.Imminent,
            >= 55f => CiPressureTier.Critical,
            >= 35f => CiPressureTier.Active,
            _ => CiPressureTier.Latent,
        };
    }

    public static CiPressureTier GetTier(GameWorld world) => GetTier(world.CiInfiltrationPressure);

    public static string GetTierLabel(CiPressureTier tier)
    {
        return tier switch
        {
            CiPressureTier.Latent => "潜伏",
            CiPressureTier.Active => "活跃",
            CiPressureTier.Critical => "危急",
            CiPressureTier.Imminent => "临界",
            _ => "未知",
        };
    }

    public static string GetTierEffectSummary(CiPressureTier tier)
    {
        return tier switch
        {
            CiPressureTier.Latent => "仅基线日增；sleeper 不植入",
            CiPressureTier.Active => "招募 8% 植入 sleeper；档案回溯可用",
            CiPressureTier.Critical => "突袭/炸弹权重解锁；忽视审查惩罚",
            CiPressureTier.Imminent => "窃取窗口；策反/投毒权重最高",
            _ => "",
        };
    }

    public static string DescribeSources(GameWorld world)
    {
        var parts = new List<string>();
        if (world.SiteAuditRating < 35)
            parts.Add("低审计");
        if (PowerAnomalyDetectionSystem.IsAnomalyActive(world))
            parts.Add("异常耗电");
        if (world.ChaosInsurgencyModActive)
            parts.Add("CI 模组");
        if (world.SiteThreatLevel >= 6)
            parts.Add("高威胁");
        if (Ci079ResonanceSystem.IsActive(world))
            parts.Add("079 共鸣");
        // Any poison is listed here, while the gain counts it only when it is not under
        // investigation.
        if (world.CiInsurgency.ActivePoison != null)
            parts.Add("供应链投毒");
        if (CiDefectionSystem.CountActiveDefectors(world) > 0)
            parts.Add("策反进行中");
        if (CiHelper.CountSleepers(world) > 0)
            parts.Add($"sleeper×{CiHelper.CountSleepers(world)}");
        if (world.CassieDeception.Active)
            parts.Add("欺骗协议抑制中");
        // Listed on morale alone, without the security-staff count that the gain requires.
        if (world.SiteMorale >= 60f)
            parts.Add("高士气缓释");
        return parts.Count == 0 ? "暂无明显来源" : string.Join("、", parts);
    }
}
