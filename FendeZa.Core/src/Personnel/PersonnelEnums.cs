/*
 * Personnel attribute enums, each with explicit values starting at zero. The first member of each
 * is therefore its default, and stored numbers stay the same if members are reordered in source.
 */
namespace FendeZa.Core.Personnel;

public enum DClassBackground
{
    General = 0,
    Mechanical = 1,
    Medical = 2,
}

public enum EthicsCommitteeFactionBias
{
    None = 0,
    Pragmatist = 1,
    Humanitarian = 2,
}

public enum FamilyHousingPolicy
{
    Prohibited = 0,
    Restricted = 1,
    Permitted = 2,
}

public enum MandatoryLeaveReason
{
    None = 0,
    Trauma = 1,
    MentalHealth = 2,
    EthicsOrder = 3,
}

public enum MemeticResistanceTier
{
    None = 0,
    Basic = 1,
    Advanced = 2,
}

public enum PersonnelFileClearance
{
    Unclassified = 0,
    Confidential = 1,
    Secret = 2,
    TopSecret = 3,
}

/// <summary>
/// Dead is 6 and lies between Patrolling and Distressed, so a range of values does not group only
/// living states.
/// </summary>
public enum PersonnelState
{
    Idle = 0,
    Working = 1,
    Eating = 2,
    Resting = 3,
    Medical = 4,
    Patrolling = 5,
    Dead = 6,
    Distressed = 7,
}

public enum PersonnelType
{
    Scientist = 0,
    Security = 1,
    Engineer = 2,
    DClass = 3,
    Medic = 4,
    MtfCandidate = 5,
    Mtf = 6,
    SiteAdmin = 7,
    ChaosAgent = 8,
    GocObserver = 9,
}

public enum RecruitmentQualityTier
{
    A = 0,
    B = 1,
    C = 2,
}

public enum ResearchSpecialty
{
    General = 0,
    Memetic = 1,
    Biological = 2,
    Mechanical = 3,
    CounterAnomaly = 4,
}

public enum ScientistRank
{
    Junior = 0,
    Senior = 1,
}

/// <summary>
/// L1 is 0, so each value is one less than the level in its name; for example, L3 is 2.
/// </summary>
public enum SecurityRank
{
    L1 = 0,
    L2 = 1,
    L3 = 2,
}

public enum TraumaSeverity
{
    None = 0,
    Acute = 1,
    Chronic = 2,
}

public enum WorkShift
{
    Morning = 0,
    Afternoon = 1,
    Night = 2,
}
