namespace FendeZa.Core.BrokenGod;

/// <summary>Numbers isolated here for readability and future tuning.</summary>
public static class CogBalance
{
    /// <summary>Minutes per in-game day (authoritative in docs: 24h = 1440).</summary>
    public const int MinutesPerGameDay = 1440;

    /// <summary>Earliest in-game day Stage 1 is eligible to fire.</summary>
    public const int MinGameDay = 90;

    /// <summary>Minimum active Mechanical-profile SCPs before Stage 1 may fire.</summary>
    public const int MinMechanicalScps = 3;

    /// <summary>Per-day probability once all Stage 1 conditions are met.</summary>
    public const float Stage1DailyChance = 0.08f;

    /// <summary>Days after Stage 1 before Stage 2 may fire.</summary>
    public const int Stage2MinDaysAfterStage1 = 7;
    /// <summary>
    /// Stage 2 may fire 7 to 14 days after Stage 1, so keep this value at or above
    /// Stage2MinDaysAfterStage1. At 1440 minutes per game day, that window is 10080 to 20160
    /// in-game minutes.
    /// </summary>
    public const int Stage2MaxDaysAfterStage1 = 14;

    /// <summary>Stage 3 fires when CogMarkCount reaches this value.</summary>
    public const int CogBiasStage3Threshold = 15;

    /// <summary>In-game days the research bias modifier lasts.</summary>
    public const int BiasDurationDays = 35;

    /// <summary>Days after a fork resolves during which CoG Stage 1 cannot fire.</summary>
    public const int ImmunityDaysAfterMark = 60;

    /// <summary>In-game days a surfaced CoG case stays open before the NoResponse default.</summary>
    public const int O5InvestigationDays = 14;

    /// <summary>Research speed multiplier while CoG bias is active (+12).</summary>
    public const float MechanicalResearchMultiplier = 1.12f;

    /// <summary>Research speed multiplier while CoG bias is active (-15).</summary>
    public const float BioResearchPenaltyMultiplier = 0.85f;

    /// <summary>Extra fraction added during CoG bias REFINING for 914's output.</summary>
    public const float Scp914OutputResearchBoost = 0.08f;

    /// <summary>Bonus added to a Mechanical-profile SCP's effective operation priority.</summary>
    public const int PriorityMechanicalBonus = 40;

    /// <summary>Fractional bonus added to SCP-426's transformation veto from ancient equipment.</summary>
    public const float BioVetoBonus = 0.1f;

    /// <summary>Cassie auto-directive cooldown in in-game minutes (12 hours).</summary>
    public const int CassieCooldownMinutes = 720;
}
