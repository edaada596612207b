/*
 * Tuning constants for the SerpentsHand feature: eligibility gates, a daily trigger base with its
 * bonuses, per-phase hour lengths, theft chance and multipliers, and intercept and theft outcome
 * values, plus the theft phase enum.
 */
namespace FendeZa.Core.SerpentsHand;

/// <summary>sh-v1 §3 · HC1 defaults.</summary>
public static class ShBalance
{
    /// <summary>
    /// 1440 = 24 × 60, so a game day is 24 hours of MinutesPerHour.
    /// </summary>
    public const int MinutesPerGameDay = 1440;
    public const int MinutesPerHour = 60;
    public const int MinGameDay = 25;
    public const int MinSafeObjectScps = 2;
    public const int CooldownDays = 21;
    public const float MaxActivityLevel = 100f;

    public const float DailyTriggerBase = 0.18f;
    public const float VacantObservationBonus = 0.12f;
    public const float LowSecurityBonus = 0.10f;
    public const float GocDeepIntelBonus = 0.08f;
    public const float LowAuditBonus = 0.06f;
    public const float McdSpecimenBonus = 0.05f;
    public const int McdSpecimenBonusDays = 7;

    /// <summary>
    /// The three phase lengths add up to 2 + 3 + 2 = 7 hours, which is 420 minutes.
    /// </summary>
    public const int PerimeterPhaseHours = 2;
    public const int UnitAccessPhaseHours = 3;
    public const int ExfiltrationPhaseHours = 2;

    public const float TheftBaseChancePerMinute = 0.004f;
    public const float LockdownMultiplier = 0.35f;
    public const float GuardsNearTargetMultiplier = 0.5f;
    public const float DualAuthSafeMultiplier = 0.6f;
    public const float PerimeterAlertRetreatBonus = 0.30f;
    public const int PerimeterAlertSecurityCost = 2;

    public const int InterceptMinSecurity = 3;
    public const float InterceptSuccessActivityDrop = 15f;
    public const int InterceptAuditBonus = 2;

    public const int TheftAuditPenalty = 18;
    public const int TheftThreatBonus = 2;
}

/// <summary>
/// Members start at 1, so default(ShTheftPhase), which is 0, matches no named phase; each value
/// equals its position in order.
/// </summary>
public enum ShTheftPhase
{
    PerimeterBreach = 1,
    UnitAccess = 2,
    Exfiltration = 3
}
