namespace FendeZa.Core.Platform;

/// <summary>
/// Platform lifecycle events that may unlock an achievement. Each value maps to exactly
/// one canonical apiName, resolved through <see cref="AchievementCatalog"/> at report time.
/// </summary>
public enum AchievementEventKind
{
    /// <summary>
    /// No explicit values, so an insertion renumbers every later member. The apiName is looked up
    /// through AchievementCatalog at report time, not derived from the number.
    /// </summary>
    FirstContainment,
    RenewalMilestone1,
    RenewalMilestone2,
    RenewalMilestone3,
    RenewalComplete,
    ZeroBreach60,
    ZeroBreach90,
    Victory,
    ContractChainComplete,
    NuclearSurvivor,
    IronDiscipline,
    GocAverted,
    MtfRecallSuccess,
    EthicsCleanRun,
    TutorialComplete,
    SisterSiteTransfer,
    WarheadLocalStrike,
    DailyChallengeComplete,
    IronmanComplete,
}

/// <summary>
/// Fire-and-forget achievement sink. Implementations must never throw to the caller;
/// gameplay persistence (<see cref="PlatformProfile"/>) is the source of truth for the
/// shipped minimal set, this interface is the forward seam for FendeZa-20's full
/// achievement catalog.
/// </summary>
public interface IPlatformAchievementService
{
    /// <summary>False on platforms where achievements are compiled out (e.g. Android NoOp).</summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Must not throw to the caller, even when IsAvailable is false.
    /// </summary>
    void Unlock(string apiName);
    void SetProgress(string apiName, int current, int max);

    /// <summary>Overwrite a server stat (best-score mirrors).</summary>
    void SetStat(string statName, int value);

    /// <summary>Add to a server stat (kills/deaths/workHours mirrors).</summary>
    void AddStat(string statName, int delta);

    /// <summary>Push pending achievements/stats to the platform.</summary>
    void Flush();
}
