/*
 * Tuning constants for the anomalous-art installation line, read by the nuisance system: day
 * length in minutes, trigger gates and chances, the reply window, audit penalties, costs, and
 * attention and morale deltas.
 */
namespace FendeZa.Core.Awcy;

public static class AwcyBalance
{
    public const int MinutesPerGameDay = 1440;
    public const int MinGameDay = 45;
    public const int CooldownDays = 30;
    /// <summary>
    /// Chances add up: 0.04 as the base, 0.06 after a purchase, and 0.09 when a scan is also
    /// active.
    /// </summary>
    public const float BaseDailyChance = 0.04f;
    public const float McdPurchaseBonus = 0.02f;
    public const float SatelliteScanBonus = 0.03f;
    public const int InstallationHours = 48;
    public const int DailyAuditPenalty = 2;
    public const int MaxAuditPenaltyPerEvent = 8;
    public const float DailySatelliteDelta = 1.5f;
    public const float DailyMoraleDelta = 0.5f;
    public const decimal DemolishCost = 12_000;
    public const int DemolishEngineerHours = 6;
    public const decimal CoverUpCost = 35_000;
    public const float CoverUpAttentionReduction = 4f;
    public const int CoverUpAuditPenalty = 3;
    public const int ArchiveAuditPenalty = 5;
    public const int DemolishAuditPenalty = 2;
    public const int ExposureAuditPenalty = 6;
    public const float ExposureGocAttentionDelta = 2f;
    public const int CassieCooldownMinutes = 720;
}
