namespace FendeZa.Core.Goc;

/// <summary>
/// How the player answered the first contact packet. Runtime value matches the
/// Manual ScriptActionButton parameter (FoundationStory.md — corpus data).
/// </summary>
public enum GocInfoShareChoice
{
    /// <summary>
    /// None is 0, so an unset reply reads as None. Limited, Deep and Decline start at 1.
    /// </summary>
    None = 0,

    /// <summary>Minimal content reply; no audit-32 request continuation.</summary>
    Limited = 1,

    /// <summary>Player takes this case             (experimental anomaly handling detail).</summary>
    Deep = 2,

    /// <summary>Player takes this case             (declined the contact case).</summary>
    Decline = 3,
}

public enum GocJointOpChoice
{

    /// <summary>
    /// Decline is 2 here but 3 in GocInfoShareChoice, so never reuse one enum's number for the
    /// other.
    /// </summary>
    None    = 0,

    /// <summary>Admin access, 429 chain, memory synchronization material.</summary>
    Authorize = 1,

    /// <summary>Player takes this case             (declined the containment case).</summary>
    Decline = 2,
}

/// <summary>SCP-500 ransom default (No Response == <see cref="Pay"/>; corpus FAIL pays ransom 28.37).</summary>
public enum GocRansomChoice
{
    /// <summary>
    /// None is 0 and Pay is 1, so treating no response as Pay takes an explicit mapping; the
    /// default value alone does not give it.
    /// </summary>
    None = 0,

    /// <summary>Ransom delivered; case archived; theft pressure reduced.</summary>
    Pay = 1,

    /// <summary>Player takes this case             (FRD-01 FoundationStory.md "Ransom").</summary>
    Decline = 2,
}

/// <summary>
/// NU-7 diplomatic-incident disposition (Broken_god.md). Runtime value is the
/// manual button's parameter.
/// </summary>
public enum UnDiplomaticChoice
{
    /// <summary>
    /// These values double as the manual button's parameter, so keep Cooperate, CoverUp and
    /// InvokeImmunity at 1 to 3.
    /// </summary>
    None = 0,

    /// <summary>Bamboo references cooperation; UN legitimacy +, no public notice.</summary>
    Cooperate = 1,

    /// <summary>Staff quietly removed / redaction queue; status up, low public risk later.</summary>
    CoverUp = 2,

    /// <summary>UN response paused; counterintel required; public-disclosure arc likely.</summary>
    InvokeImmunity = 3,
}

/// <summary>First observer deployment reasons (FoundationStory.md; Broken_god.md).</summary>
public enum GocObserverDeployReason
{
    /// <summary>
    /// None is 0; the deployment reasons are fixed at 1 to 4.
    /// </summary>
    None = 0,

    /// <summary>High-threat escalation arrival (threat 3+ or MTF coordination).</summary>
    HighThreatEscalation = 1,

    /// <summary>GoC attention threshold; no delay.</summary>
    GocAttention = 2,

    /// <summary>GoC Lock follow-up dispatch.</summary>
    GocLock = 3,

    /// <summary>SiteThreat crossing; night delay until morning.</summary>
    SiteThreat = 4,
}
