using FendeZa.Core.Modding.Declarative;

namespace FendeZa.Core.Containment;

/// <summary>
/// Entity is 0, the kind of any unset value.
/// </summary>
public enum ScpEntityKind
{
    Entity = 0,
    Object = 1,
    Apparatus = 2,
    Structure = 3,
    Servant = 4,
    Visitor = 5,
    Resident = 6,
}

/// <summary>Runtime movement style authored behind the matching declarative enum name.</summary>
public enum ScpMovementKind
{
    /// <summary>
    /// Matched by name to the declarative enum, so renaming a member breaks that match. Only
    /// Standard is explicit; the rest are 1 to 9, and an insertion shifts them.
    /// </summary>
    Standard = 0,
    ObservationTeleport,
    CalmEnrageBreaker,
    Stationary,
    NetworkBound,
    Rolling,
    PhasePredator,
    PredatorySprint,
    SoundLure,
    Erratic,
    /// <summary>Hunter with its own movement pattern; hunts staff of any loyalty within 320 units.</summary>
    UniquePattern,
    /// <summary>Observer that keeps to corridor routes; hunts staff of any loyalty within 320 units.</summary>
    RouteCorridorObserver,
    /// <summary>Calm until woken, then hunts; perceives targets within 320 units like CalmEnrageBreaker.</summary>
    AwakenableCalmHunter,
}

public enum ScpMovementPhase
{
    /// <summary>
    /// Distress is 4; append new phases at the end to keep the existing numbers.
    /// </summary>
    Normal = 0,
    Frozen,
    Enraged,
    Lurking,
    /// <summary>SCP-029 wailing distress reaction to a terminal CI-12 cascade.</summary>
    Distress,
}

/// <summary>
/// Compact runtime capability map authored by declarative SCP entries. Keeping this
/// standard prevents canon mechanics from becoming pile-specific C# clusters while
/// allowing tightly bounded handlers for behavior that cannot be authored as data alone.
/// </summary>
[System.Flags]
public enum ScpBehaviorFlags
{
    /// <summary>
    /// Flags over int with bits 0 to 15 in use; bit 31 would be the sign bit.
    /// </summary>
    None = 0,
    RequiresObservation = 1 << 0,
    FaceSensitive = 1 << 1,
    MoraleBoost = 1 << 2,
    InfectionRisk = 1 << 3,
    NetworkIsolated = 1 << 4,
    CorrosiveHazard = 1 << 5,
    IdentityTheftRisk = 1 << 6,
    MemeticHazard = 1 << 7,
    AggressiveEntity = 1 << 8,
    PlagueDoctor = 1 << 9,
    FireHazard = 1 << 10,
    Predatory = 1 << 11,
    CrystallizationRisk = 1 << 12,
    HordeMinion = 1 << 13,
    OpticallyInvisible = 1 << 14,
    /// <summary>SCP-105 foundation face-exposure split: peak adult hostility.</summary>
    AdultHostility = 1 << 15,
}
