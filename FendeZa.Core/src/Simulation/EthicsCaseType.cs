/*
 * Ethics case types and the resolutions that can close them.
 */
namespace FendeZa.Core.Simulation;

/// <summary>
/// No member has an explicit value, so DClassActivation is 0 and each later member counts up by
/// one; adding a member anywhere but the end renumbers every member after it.
/// </summary>
public enum EthicsCaseType
{
    DClassActivation,
    CasualtyReport,
    BreachAccountability,
    RoutineAudit,
    ResearchOversight,
    BlackMarketProcurement,
    WorkInjuryDetermination,
    PersonnelFileLeak,
    DClassSourceDeclaration,
    TestArchiveAudit,
    MonthlyCasualtyReport,
    VolunteerCasualty,
    ResearchApproval,
    FriendlyFireIncident,
    DeceptionProtocolIncident,
    DClassCapHearing,
    AnonymousTip,
    ResearchVeto,
    CommitteeSchism,
    CiInfiltrationReview,
    CiTheftAccountability,
    CiSupplyPoisonInquiry,
    CiDoubleAgentInquiry,
    CiDefectionInquiry,
    GocIntelSharingReview,
    SerpentHandTheftAccountability,
    MarshallCarterTrade,
    CogInfiltrationAccountability,
    FleshCultInquiry,
    GocJointOpLethalForceReview,
    EpidemicO5BioTeam,
    EpidemicQuarantineFailure,
    DreamMemeticNeglect,
    DreamMemeticMandatoryRest,
    ForcedLaborResume,
    O5SalvoVetoReview,
    ChemicalSealReview,
    SiteMergeOversight
}

/// <summary>
/// None = 0 is the default; the other members are numbered implicitly, so the same renumbering rule
/// applies when inserting members here.
/// </summary>
public enum EthicsResolution
{
    None = 0,
    SubmitReport,
    ReviseProcedure,
    AcceptCensure,
    Dispute,
    MinimalCompliance,
    ForceActivation,
    Cooperate,
    Delay,
    ApproveSupervision,
    RequestDelay,
    ConfirmCompensation,
    DisputeLiability,
    CooperateInvestigation,
    RequestInvestigationDelay,
    DeclareProcurement,
    DeclareTransfer,
    DeclareSynthetic,
    ApproveResearch,
    DenyResearch,
    JustifyExpansion,
    MinimizeFootprint,
    SidePragmatist,
    SideHumanitarian,
    RefuseEngagement
}
