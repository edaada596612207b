/*
 * Holds the tuning values for the GOC attention system as fixed numbers, with nothing computed
 * here. Money amounts are decimal, chances are double, and thresholds and rates are float or int.
 * Because C# copies const values into the code that reads them at compile time, changing a const
 * takes effect in other assemblies only after they are rebuilt.
 */
namespace FendeZa.Core.Goc;

/// <summary>GOC 关注系统平衡参数。</summary>
public static class GocBalance
{
    /// <summary>
    /// The deploy threshold of 55 sits 10 above the lift threshold of 45, which leaves a band
    /// between them; keep deploy above lift to preserve that gap.
    /// </summary>
    public const float AttentionDeployThreshold = 55f;
    public const float AttentionLiftThreshold = 45f;

    public const int HighThreatLevel = 5;
    public const int EscalationDeployStage = 4;
    public const int EscalationLiftMaxStage = 2;
    public const int SiteThreatDeployThreshold = 8;

    /// <summary>
    /// The stay and cooldown values are plain counts, 7 and 21, with no unit conversion applied
    /// here.
    /// </summary>
    public const int MinStayDays = 7;
    public const int CooldownDays = 21;

    public const int DeployAuditPenalty = 3;
    public const int Stage4BreachAuditPenalty = 2;
    public const int CassieCooldownMinutes = 720;

    /// <summary>
    /// 24 * 60 folds to 1440 at compile time; McdTradeSystem writes the same product inline, such
    /// as 14 * 24 * 60L, rather than reading this constant.
    /// </summary>
    public const int MinutesPerGameDay = 24 * 60;

    /// <summary>
    /// The smoothing factor of 0.35 lies between 0 and 1.
    /// </summary>
    public const float GaiSmoothFactor = 0.35f;
    public const float GaiDecayPerDayNoLoose = 2f;

    /// <summary>
    /// The five GAI thresholds rise in this order: MTF penalty 50, peer 60, joint-exercise block
    /// 75, strike 80, critical broadcast 85.
    /// </summary>
    public const float GaiMtfPenaltyThreshold = 50f;
    public const float GaiPeerPenaltyThreshold = 60f;
    public const float GaiJointExerciseBlockThreshold = 75f;
    public const float GaiCritBroadcastThreshold = 85f;
    public const float GaiStrikeImmediateThreshold = 80f;

    /// <summary>
    /// Scaling a peer income of 100,000 by 0.97 gives 97,000.
    /// </summary>
    public static readonly decimal GaiPeerIncomeMultiplier = 0.97m;

    /// <summary>
    /// The satellite thresholds run success 60, then trigger 70, then critical 85; the window is
    /// counted in hours (48) while the cooldown is counted in days (14).
    /// </summary>
    public const float SatelliteScanTriggerThreshold = 70f;
    public const float SatelliteScanSuccessThreshold = 60f;
    public const float SatelliteScanCriticalThreshold = 85f;
    public const float SatelliteScanAttentionMultiplier = 1.5f;
    public const int SatelliteScanWindowHours = 48;
    public const int SatelliteScanCooldownDays = 14;
    public const int SatelliteScanDailyAuditPenalty = 2;
    public const float SatelliteScanFailGocAttentionDelta = 5f;
    public const float SatelliteScanSuccessGocAttentionDelta = 3f;
    public const int SatelliteScanFailAuditPenalty = 3;

    /// <summary>
    /// Like every money value in this class, the cost is a decimal, so amounts such as 25,000 avoid
    /// float rounding.
    /// </summary>
    public static readonly decimal SurfaceDisguiseCost = 25_000m;
    public const int SurfaceDisguiseDurationDays = 3;
    public const float SurfaceDisguiseAttentionDecayPerDay = 4f;
    public const int SurfaceBlackoutHours = 24;
    public const float SurfaceBlackoutImmediateReduction = 6f;
    public const float SurfaceBlackoutDecayMultiplier = 2f;

    /// <summary>
    /// The UN contact conditions mix types: a float attention level of 75, an int casualty count of
    /// 50, and a minimum game day of 30.
    /// </summary>
    public const float UnContactGocThreshold = 75f;
    public const int UnContactCasualtyThreshold = 50;
    public const int UnContactMinGameDay = 30;
    public const int UnContactCooldownDays = 60;
    public const float UnCooperateGocReduction = 15f;
    public const int UnCooperateAuditPenalty = 8;
    public const float UnCooperateSatelliteDelta = 10f;
    public const float UnCoverUpGocReduction = 10f;
    public static readonly decimal UnCoverUpCost = 80_000m;
    public const int UnCoverUpAuditPenalty = 3;
    public const int UnImmunityCooldownDays = 60;

    public const int StrikeCountdownDays = 14;
    public const int StrikeImmediateLockCount = 2;

    /// <summary>
    /// The ransom base of 120,000 and its two per-unit amounts are kept as separate decimals; this
    /// class does not combine them.
    /// </summary>
    public static readonly decimal RansomBaseCost = 120_000m;
    public static readonly decimal RansomThreatLevelMultiplier = 35_000m;
    public static readonly decimal RansomGocLockMultiplier = 25_000m;
    public const int RansomExtensionDays = 14;
    public const int RansomMaxPerScp = 2;
    public const int RansomSiteCooldownDays = 30;
    public const float RansomGocAttentionDelta = 5f;
    public const int RansomAuditPenalty = 5;

    /// <summary>
    /// The passive GAI threshold of 55 is set 5 above the active threshold of 50.
    /// </summary>
    public const float InfoSharePassiveGaiThreshold = 55f;
    public const float InfoShareActiveGaiThreshold = 50f;
    public const float InfoShareGocAttentionThreshold = 50f;
    public const int InfoShareMinGameDay = 21;
    public const int InfoShareMinAuditRating = 40;
    public const int InfoShareCooldownDays = 45;
    public const int InfoShareDurationDays = 14;
    public const float InfoShareLimitedGaiReduction = 8f;
    public const float InfoShareDeepGaiReduction = 15f;
    public const float InfoShareDeepGocAttentionReduction = 10f;
    public const float InfoShareDeepMtfPenaltyReduction = 0.05f;
    public const int InfoShareLimitedAuditPenalty = 3;
    public const int InfoShareDeepAuditPenalty = 6;
    public const float InfoShareLimitedCiPressureDelta = 8f;
    public const float InfoShareDeepCiPressureDelta = 15f;
    public const float InfoShareDeclineGocAttentionDelta = 3f;
    public const float InfoShareDailyGaiReduction = 0.5f;
    public const float InfoShareDailyCiPressureDelta = 0.3f;
    public const int InfoShareObserverStayReduction = 2;
    /// <summary>
    /// The chances are fractions of 1, in the same form as the 0.25 compared against
    /// Random.NextDouble in McdTradeSystem.
    /// </summary>
    public const double InfoShareDeepEthicsChance = 0.25;
    public static readonly decimal IntelLeakDebtUnitCost = 50_000m;

    /// <summary>
    /// The joint-op GAI bounds form a 50 to 80 window, with its ETA (2), stage freeze (6) and
    /// duration (8) all given in hours.
    /// </summary>
    public const float JointOpMinGai = 50f;
    public const float JointOpMaxGai = 80f;
    public const int JointOpCooldownDays = 35;
    public const int JointOpMaxUses = 2;
    public const int JointOpMinEscalation = 3;
    public static readonly decimal JointOpBaseCost = 110_000m;
    public static readonly decimal JointOpDeepIntelCostReduction = 15_000m;
    public const float JointOpRecontainBonus = 0.12f;
    public const float JointOpDeepIntelBonus = 0.03f;
    public const int JointOpStageFreezeHours = 6;
    public const int JointOpDurationHours = 8;
    public const int JointOpEtaHours = 2;
    public const float JointOpGocAttentionDelta = 4f;
    public const int JointOpAuditPenalty = 3;
    /// <summary>
    /// Active command needs an audit rating of 45, which is 5 above the 40 needed for plain active
    /// use.
    /// </summary>
    public const int JointOpMinAuditForActive = 40;
    public const int JointOpMinAuditForActiveCommand = 45;
    public const double JointOpLethalForceEthicsChance = 0.25;
}
