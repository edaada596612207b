/*
 * Holds the fixed tuning numbers for the regional network: map unlock, inbound transfers, merge
 * offer, expert loans, joint breaches and backup evacuation. Day, hour and minute values are in
 * game time, where one day is 1440 minutes. Chances are fractions of 1, and money amounts are
 * decimals. RegionalMapUnlockGameDay feeds RegionalMapSystem.IsUnlocked.
 */
namespace FendeZa.Core.RegionalNetwork;

public static class RegionalNetworkBalance
{
    /// <summary>
    /// 1440 = 24 × MinutesPerGameHour. RegionalMapSystem.Update tests GameMinute against the
    /// literal 1440, so changing this constant alone does not move that daily check.
    /// </summary>
    public const int MinutesPerGameDay = 1440;
    public const int MinutesPerGameHour = 60;

    public const int InboundMinGameDay = 45;
    public const int InboundMinAudit = 55;
    public const int InboundMinPeerPercentile = 50;
    public const int InboundCooldownDays = 60;
    public const int InboundProposalDeadlineHours = 48;
    public const int InboundTransitMinDays = 5;
    public const int InboundTransitMaxDays = 8;
    /// <summary>
    /// Per-day probability as a fraction, so 0.35 means 35%.
    /// </summary>
    public const float InboundDailyEventChance = 0.35f;
    public const int InboundMaxEventsPerTransfer = 2;
    public const int InboundArrivalRiskDays = 7;
    public const float InboundArrivalRiskMultiplier = 1.4f;
    public static readonly decimal InboundBaseLogisticsCost = 80000m;
    public static readonly decimal InboundCostPerThreatLevel = 14000m;
    public static readonly decimal InboundCiMtfCost = 45000m;
    public static readonly decimal InboundContainerStabilizeCost = 20000m;

    /// <summary>
    /// Day 60 opens the regional map even with no narrative milestone. IsUnlocked compares with
    /// &gt;=, so day 60 itself qualifies.
    /// </summary>
    public const int RegionalMapUnlockGameDay = 60;

    public const int MergeMinGameDay = 120;
    public const int MergeMinAudit = 65;
    public const int MergeMinPeerPercentile = 60;
    public const int MergeMinMilestones = 2;
    public static readonly decimal MergeGrant = 100000m;
    public static readonly decimal MergeMonthlyBonus = 15000m;
    public const int MergeStaffCapBonus = 2;

    public const int LoanMinAudit = 60;
    public const int LoanCooldownDays = 30;
    public static readonly decimal LoanMemeticCost = 28000m;
    public static readonly decimal LoanEngineerCost = 22000m;
    public static readonly decimal LoanMtfCost = 35000m;
    public const float LoanOfferChanceOnPeerRating = 0.15f;
    public const int LoanMemeticDays = 14;
    public const int LoanEngineerDays = 14;
    public const int LoanMtfDays = 10;

    public const int JointBreachMinIntervalDays = 45;
    public const int JointBreachMaxIntervalDays = 60;
    /// <summary>
    /// On the same scale that GetNodeTooltip prints as a percentage, so 70f appears as 70%.
    /// </summary>
    public const float JointBreachGaiThreshold = 70f;
    public const int JointBreachDurationDays = 10;
    public const int JointBreachThreatBonusMin = 1;
    public const int JointBreachThreatBonusMax = 2;
    public const float JointBreachGaiBump = 5f;
    public static readonly decimal JointBreachMtfCost = 40000m;

    public const int BackupEvacMinLooseScp = 2;
    public const int BackupEvacMaxAudit = 20;
    public const int BackupEvacGocDaysLeft = 5;
    public const int BackupEvacCooldownDays = 90;
    public static readonly decimal BackupEvacBalanceThreshold = -80000m;
    public static readonly decimal BackupEvacMonthlyPenalty = 8000m;
    public const int BackupEvacAuditPenalty = 8;
    public const int BackupEvacThreatBonus = 1;
    public const int BackupEvacMaxScp = 2;
    public const int BackupEvacMaxStaff = 5;
}
