/*
 * Tuning constants for the Chaos Insurgency systems: sleepers and reviews, raids, bombs, theft,
 * poisoning, propaganda, false kills, double agents, pressure tiers, SCP-079 resonance and
 * defection. Every member is const, so its value is copied into callers at compile time, and other
 * assemblies must be rebuilt to see a change. Some pressure thresholds coincide: 35, 55 and 75 are
 * the tier edges and also the sleeper, raid and theft thresholds.
 */
namespace FendeZa.Core.ChaosInsurgency;

/// <summary>Numbers for CP-02 sleeper/review/CP-03 raid/bomb/theft and CP-04 poison/propaganda/double-agent.</summary>
public static class CiBalance
{
    // ── CP-02 planting / review ───────────────────────────────────────────
    public const float SleeperPlantPressureThreshold = 35f;
    /// <summary>
    /// 0.08 is an 8% chance, or on average one in 12.5 hires.
    /// </summary>
    public const float SleeperPlantChanceOnHire = 0.08f;
    public const int SleeperRetroactiveMinDay = 20;
    public const float SleeperRetroactivePressure = 50f;
    public const int SleeperRetroactiveIntervalDays = 30;

    public const int ReviewCooldownDays = 14;
    public const int ReviewMinAudit = 25;
    public const int ReviewMinSecurity = 2;
    /// <summary>
    /// Review neglect starts at 21 days, a week later than defection's 14-day neglect check.
    /// </summary>
    public const int NeglectedReviewDays = 21;
    public const float NeglectedReviewPressureBonus = 1.5f;
    /// <summary>Don't let neglect climb into a CP-05 defection chain on its own.</summary>
    public const float NeglectedReviewPressureThreshold = 40f;
    public const float ReviewCompletePressureRelief = 3f;

    // ── CP-03 raid ────────────────────────────────────────────────────────
    public const int RaidMinDay = 15;
    public const float RaidPressureThreshold = 55f;
    public const int RaidCooldownDays = 10;
    /// <summary>
    /// One MTF at 25 damage per hour clears the 100 initial HP in 4 hours, half of this 8-hour
    /// timeout.
    /// </summary>
    public const int RaidTimeoutHours = 8;
    public const float RaidInitialHp = 100f;
    /// <summary>1 MTF = 25 damage/hour (the CP-03 round number tied to MTF strength).</summary>
    public const float RaidMtfDamage = 25f;
    public const float RaidLockdownMitigation = 0.7f;
    public const float RaidGateSealMitigation = 0.65f;

    // ── CP-03 bomb ────────────────────────────────────────────────────────
    public const int BombDurationHours = 6;
    /// <summary>
    /// Over the 6-hour bomb duration, 8 per hour totals 48; the single-guard 0.6 multiplier gives
    /// 28.8, and the unpowered 0.5 gives 24.
    /// </summary>
    public const float BombDefuseRatePerHour = 8f;
    public const float BombSingleGuardMultiplier = 0.6f;
    public const float BombUnpoweredMultiplier = 0.5f;
    public const float BombDailyChance = 0.15f;
    public const float BombPressureThreshold = 65f;

    // ── CP-03 theft (FoundationStory.md E.8: SCP-500) ─────────────────────
    public const float TheftPressureThreshold = 75f;
    /// <summary>
    /// 4 hours is 240 minutes; lockdown's 0.5 halves the 0.05 per-minute base to 0.025.
    /// </summary>
    public const int TheftWindowHours = 4;
    public const float TheftBaseChancePerMinute = 0.05f;
    public const float TheftLockdownMultiplier = 0.5f;

    // ── CP-04 deduction ───────────────────────────────────────────────────
    public const int BackgroundCheckDays = 2;
    /// <summary>
    /// A background check takes 2 days and comm monitoring 4; the reveal threshold of 40 equals
    /// FalseKillSuspicionThreshold.
    /// </summary>
    public const int CommMonitorDays = 4;
    public const int SuspicionRevealThreshold = 40;

    // ── CP-04 poison ──────────────────────────────────────────────────────
    public const float PoisonPressureThreshold = 45f;
    /// <summary>
    /// Two poison pressure levels, 45 and 55; the upper one equals the raid threshold.
    /// </summary>
    public const float PoisonHighPressureThreshold = 55f;
    public const int PoisonCooldownDays = 12;
    public const int PoisonResolveDeadlineHours = 72;
    public const int PoisonInvestigationDays = 4;
    /// <summary>
    /// A relief of 10 cancels ten days of the 1-per-day bonus.
    /// </summary>
    public const float PoisonDailyPressureBonus = 1f;
    public const float PoisonPressureRelief = 10f;
    /// <summary>Casualties inside one poison incident before it is CP-03 widening.</summary>
    public const int PoisonInjuryThreshold = 3;

    // ── CP-04 propaganda ──────────────────────────────────────────────────
    public const float PropagandaPressureThreshold = 40f;
    public const int PropagandaMinIntervalDays = 18;
    public const int PropagandaMaxIntervalDays = 25;
    public const int PropagandaVerifyDelayDays = 2;
    public const float PropagandaCorrectArchivePressureRelief = 5f;
    public const float PropagandaWrongVerifyAuditPenalty = 5f;

    // ── CP-04 false kills ─────────────────────────────────────────────────
    public const float FalseKillRateBackground = 0.35f;
    /// <summary>
    /// Rates drop as review depth rises: 0.35 for a background check, 0.15 here, 0.05 for
    /// interrogation.
    /// </summary>
    public const float FalseKillRateCommMonitor = 0.15f;
    public const float FalseKillRateInterrogation = 0.05f;
    public const int FalseKillSuspicionThreshold = 40;

    // ── CP-04 double agents ───────────────────────────────────────────────
    public const int DoubleAgentRevealMinDays = 3;
    /// <summary>
    /// Reveal window of 3 to 5 days; the decoy chance of 0.12 is 12%.
    /// </summary>
    public const int DoubleAgentRevealMaxDays = 5;
    public const float DecoySleeperChance = 0.12f;

    // ── CP-02 pressure tiers (ESC-05/ESC-15 Minor/Moderate/Major shape) ──
    public const float TierActiveThreshold = 35f;
    /// <summary>
    /// With tier edges at 35, 55 and 75, pressure 60 clears Active and Critical but not Imminent.
    /// </summary>
    public const float TierCriticalThreshold = 55f;
    public const float TierImminentThreshold = 75f;

    // ── CP-08 079 resonance ───────────────────────────────────────────────
    public const float Resonance079DailyGain = 2f;
    /// <summary>
    /// At 2 per day, resonance gains 30 in 15 days; an event weight of 1.4 is 40% heavier.
    /// </summary>
    public const float Resonance079EventWeightMultiplier = 1.4f;
    public const float Resonance079SleeperActionBonus = 0.15f;
    public const float Resonance079EmpBonus = 0.2f;
    public const int Resonance079RemoteDoorStreak = 2;

    // ── CP-05 defection ───────────────────────────────────────────────────
    public const float DefectionPressureThreshold = 50f;
    /// <summary>
    /// Defection needs pressure 50 and morale 35; its 14 neglected days are fewer than the 21 used
    /// for review neglect.
    /// </summary>
    public const float DefectionMoraleThreshold = 35f;
    public const int DefectionNeglectedReviewDays = 14;
    public const int DefectionCooldownDays = 20;
    public const int DefectionTtlDays = 7;
    /// <summary>
    /// 0.6 is a 60% detection rate; the TTL is 7 days against a 20-day cooldown.
    /// </summary>
    public const float DefectionBackgroundDetectRate = 0.6f;
    /// <summary>CRD-05: the Ethics Office blocks plant-adjacent COMMS for 48h after a walkout.</summary>
    public const int DefectionEthicsGraceHours = 48;
}
