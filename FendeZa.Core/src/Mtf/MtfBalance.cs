/*
 * Holds the tuning constants for MTF squads: readiness and training thresholds, squad size limits,
 * recovery and tenure times, mission costs and chances, ammunition stock and costs, fatigue,
 * drills, vehicles, night modifiers and joint exercises. Durations are in game minutes and use
 * 1440 minutes per day, so 10080 is one week. The two methods map an equipment loadout to an
 * ammunition cost. Contain and Memetic have their own values, and any other loadout, Breach
 * included, falls through to the Breach cost.
 */
namespace FendeZa.Core.Mtf;

/// <summary>严格控制模式：MTF 运行时权重与成本。</summary>
public static class MtfBalance
{
    /// <summary>
    /// The deploy threshold of 60 is set higher than the recall threshold of 50, leaving a 10-point
    /// gap between the two readiness levels.
    /// </summary>
    public const float TrainingCompleteThreshold = 100f;
    public const float ReadinessDeployThreshold = 60f;
    public const float ReadinessRecallThreshold = 50f;

    /// <summary>
    /// Standard squads span 4 to 8 operatives and special squads span 6 to 12.
    /// OperativesPerBarracks equals the standard maximum of 8.
    /// </summary>
    public const int StandardMinOperatives = 4;
    public const int StandardMaxOperatives = 8;
    public const int SpecialMinOperatives = 6;
    public const int SpecialMaxOperatives = 12;
    public const int OperativesPerBarracks = 8;

    public const long SecurityTenureDays = 7;
    /// <summary>
    /// 7 days × 1440 minutes per day = 10080 minutes.
    /// </summary>
    public const long SecurityTenureMinutes = SecurityTenureDays * 1440;
    public const float TrainingRatePerMinute = 0.8f;
    public const float RangeReadinessRatePerMinute = 0.5f;
    public const float BarracksRecoveryRatePerMinute = 0.4f;
    /// <summary>任务返回后休整 ~4 天（普通营房，1 游戏分钟 = 1 现实秒）。</summary>
    public const long FieldRecoveryMinutes = 5760;
    /// <summary>设施内死亡回收后的短休整（约 3 ICT 天）。</summary>
    public const long OnSiteRecoveryMinutes = 4320;
    /// <summary>行政楼顶直升机平台可缩短回库休整（约 1 天）。</summary>
    public const long HelipadRecoveryReductionMinutes = 1440;

    /// <summary>
    /// A failed mission drains 40 readiness instead of 25, which is 15 points more.
    /// </summary>
    public const float PostMissionReadinessDrain = 25f;
    public const float FailedMissionReadinessDrain = 40f;

    public const float BaseCaptureChance = 0.35f;

    public const decimal BaseMissionSupplyCost = 20000m;
    public const decimal SupplyCostPerOperative = 2500m;

    public const float SuppliesMissionChance = 0.40f;

    public const float ManualRecontainHoldSeconds = 8f;
    public const int MtfAmmunitionInitialStock = 80;
    public const int MtfAmmunitionStockCap = 200;
    public const int AmmunitionCostBreach = 8;
    public const int AmmunitionCostContain = 4;
    public const int AmmunitionCostMemetic = 6;

    public const float AmmunitionShortagePenalty = 0.12f;

    /// <summary>
    /// Per-deployment ammunition cost: Contain costs 4, Memetic costs 6, and every other loadout
    /// value costs 8 through the default arm.
    /// </summary>
    public static int GetAmmunitionCost(MtfEquipmentLoadout loadout) => loadout switch
    {
        MtfEquipmentLoadout.Contain => AmmunitionCostContain,
        MtfEquipmentLoadout.Memetic => AmmunitionCostMemetic,
        _ => AmmunitionCostBreach
    };

    public const float BaseKiaChance = 0.18f;

    public const float CoordinatedCostMultiplier = 1.15f;
    public const float CoordinatedSuccessBonus = 0.08f;

    public const float ReplacementTrainingMultiplier = 1.5f;
    public const float LiveRecoveryTerminalNeutralizationChance = 0.15f;
    public const float LiveRecoveryBreachLoadoutPenalty = 0.22f;
    public const float LiveRecoveryContainBonus = 0.18f;

    public const float EntryStagingSeconds = 18f;
    public const float EntryTransitMinSeconds = 12f;
    public const float EntryTransitMaxSeconds = 35f;

    public const float SustainedAmmoIntervalSeconds = 4f;
    public const int SustainedAmmoCostBreach = 2;
    public const int SustainedAmmoCostContain = 1;
    public const int SustainedAmmoCostMemetic = 2;
    public const float SustainedAmmoShortagePenalty = 0.04f;

    /// <summary>
    /// Per-interval sustained cost: Contain costs 1, while Memetic and every other loadout cost 2.
    /// These are far smaller than the one-off costs in GetAmmunitionCost.
    /// </summary>
    public static int GetSustainedAmmunitionCost(MtfEquipmentLoadout loadout) => loadout switch
    {
        MtfEquipmentLoadout.Contain => SustainedAmmoCostContain,
        MtfEquipmentLoadout.Memetic => SustainedAmmoCostMemetic,
        _ => SustainedAmmoCostBreach
    };

    public const int RecallSuppliesCost = 3;
    public const int RecallMedicalCostDuringPeak = 1;
    public const int ConvoyAmmunitionBonus = 15;
    public const int Scp914AmmunitionBonus = 12;
    public const int EmergencyAmmoResupplyAmount = 30;
    /// <summary>
    /// 7 × 1440 = 10080 minutes, one week between emergency resupplies.
    /// </summary>
    public const long EmergencyAmmoResupplyCooldownMinutes = 7 * 1440;
    public const decimal EmergencyAmmoResupplyCost = 8000m;

    public const float BaseFriendlyFireChance = 0.06f;
    public const float FriendlyFireCheckIntervalSeconds = 4f;

    public const float FatiguePerMission = 22f;
    public const float FatiguePerFailedMission = 32f;
    public const float FatigueConsecutiveBonus = 8f;
    public const float FatigueDeployBlockThreshold = 85f;
    public const float FatigueSuccessPenaltyFactor = 0.0025f;
    public const float FatigueRecoveryPerDayInBarracks = 6f;
    public const float FatigueRecoveryPerDayIdle = 3f;

    /// <summary>演练：约 3 个 ICT 日，演练加成效果约 21 天。</summary>
    public const long TacticalDrillDurationMinutes = 4320;
    public const decimal TacticalDrillCost = 15000m;
    public const float TacticalDrillBonus = 0.10f;
    /// <summary>
    /// 10080 × 3 = 30240 minutes, or three 7-day weeks, which matches the roughly 21-day bonus
    /// noted above. The drill itself lasts 4320 minutes, or 3 days.
    /// </summary>
    public const long TacticalDrillBonusDurationMinutes = 10080 * 3;
    public const int MemeticCombatCost = 12000;
    /// <summary>
    /// 10080 minutes is 7 days. Recon takes 2880 minutes (2 days), and its intel lasts 20160
    /// minutes (14 days).
    /// </summary>
    public const long MemeticCombatDurationMinutes = 10080;
    public const float MemeticUncertifiedPenalty = 0.12f;
    public const long ReconDurationMinutes = 2880;
    public const float ReconCostMultiplier = 0.45f;
    public const float ReconCaptureBonus = 0.15f;
    public const long ReconIntelDurationMinutes = 20160;

    /// <summary>
    /// For scale, the drill bonus of 0.10 and the recon capture bonus of 0.15 add up to 0.25, which
    /// is above this 0.22 figure.
    /// </summary>
    public const float MaxCombinedTacticalBonus = 0.22f;

    public const int VehicleMinThreatLevel = 8;
    public const int VehicleMinEscalationStage = 2;
    public const decimal VehicleExtraCost = 12000m;
    public const float VehicleStagingMultiplier = 0.55f;
    public const float VehicleTransitSpeedMultiplier = 1.65f;
    public const float VehicleAttentionOnDeploy = 6f;
    public const float VehicleSurfaceTransitAttention = 3f;

    /// <summary>
    /// The sign is part of each value: the two night penalties are negative, while the friendly
    /// fire adjustment is a positive 0.02.
    /// </summary>
    public const float NightRecallPenalty = -0.10f;
    public const float NightDispatchPenalty = -0.08f;
    public const float NightFriendlyFireBonus = 0.02f;

    public const long JointExerciseDurationMinutes = 7200;
    /// <summary>
    /// The cooldown is 10080 × 3 = 30240 minutes (21 days), and the audit buff is 1440 × 30 = 43200
    /// minutes (30 days). The exercise itself runs 7200 minutes (5 days).
    /// </summary>
    public const long JointExerciseCooldownMinutes = 10080 * 3;
    public const long JointExerciseAuditBuffMinutes = 1440 * 30;
    public const decimal JointExerciseCost = 85000m;
    public const int JointExerciseMinAudit = 40;
    public const int JointExerciseAuditBonus = 4;
    public const float JointExerciseAuditIncomeMultiplier = 1.05f;
}
