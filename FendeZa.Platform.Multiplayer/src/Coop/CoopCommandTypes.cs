/*
 * Holds the lowercase snake_case strings that name cooperative commands and events, plus numbered
 * enums for lock targets, action kinds and roles. Because the strings are const, code using them
 * compiles in these exact values, so changing one needs the dependent code rebuilt.
 */
namespace FendeZa.Platform.Multiplayer.Coop;

public static class CoopCommandTypes
{
    public const string LockAcquire = "lock_acquire";
    public const string LockRelease = "lock_release";
    public const string BuildPlace = "build_place";
    public const string BuildUpgrade = "build_upgrade";
    public const string BuildDemolish = "build_demolish";
    public const string ContainmentSet = "containment_set";
    public const string FinanceSpend = "finance_spend";
    public const string EthicsDecision = "ethics_decision";
    public const string WarheadRequest = "warhead_request";
    public const string VoteCast = "vote_cast";
    public const string PauseRequest = "pause_request";
    public const string RoleAssign = "role_assign";
    public const string SaveAndExit = "save_and_exit";
}

/// <summary>
/// Event tags are kept apart from command tags; the Cassie string here is distinct from the Cassie
/// member of CoopActionKind.
/// </summary>
public static class CoopEventTypes
{
    public const string Cassie = "cassie";
    public const string Breach = "breach";
    public const string Crisis = "crisis";
    public const string Settlement = "settlement";
    public const string VoteStart = "vote_start";
    public const string VoteResult = "vote_result";
    public const string Audit = "audit";
    public const string CommandRejected = "command_rejected";
    public const string LockDenied = "lock_denied";
    public const string WorldResync = "world_resync";
    public const string SessionSettlement = "session_settlement";
}

/// <summary>
/// Values are explicit, so each target's integer stays fixed even if members are reordered.
/// </summary>
public enum CoopLockTargetType
{
    Room = 0,
    Scp = 1,
    Panel = 2,
}

/// <summary>
/// Values run contiguously from zero to ten, so default(CoopActionKind) is Build.
/// </summary>
public enum CoopActionKind
{
    Build = 0,
    Containment = 1,
    Finance = 2,
    Ethics = 3,
    Warhead = 4,
    O5Contract = 5,
    Research = 6,
    Personnel = 7,
    Logistics = 8,
    Cassie = 9,
    Pause = 10,
}

/// <summary>
/// FendeZa is zero, so an unassigned or default role reads as FendeZa.
/// </summary>
public enum CoopRole
{
    FendeZa = 0,
    PowerLead = 1,
    ContainmentLead = 2,
    LogisticsLead = 3,
    ResearchLead = 4,
}
