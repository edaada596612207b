namespace FendeZa.Core.Build;

/// <summary>
/// SCP-type object failure models. <see cref="None"/> (default) follows the ordinary
/// debuff path for the room's <see cref="HostSCPType"/>; all other kinds are catalog-declared
/// (implemented by the behavior owning the object's host SCP).
/// </summary>
public enum ObjectFailureKind
{
    /// <summary>Ordinary <see cref="ContainmentBreachType"/> debuff.</summary>
    None = 0,

    /// <summary>SCP-082: <c>StaffAbsentRoomRate</c> on functional staff.</summary>
    Theft = 1,

    /// <summary>SCP-914: Fine/Coarse/1:1 mode-specific modifiers.</summary>
    Malfunction = 2,

    /// <summary>SCP-294: empty-room decay already runs flat; minor output reduction.</summary>
    Leak = 3,

    /// <summary>SCP-420-J: fire ticks (SCP-097) extended via <c>FireTicksExtraMinutes</c>.</summary>
    Accident = 4,

    /// <summary>SCP-3999: <c>MemeticSpreadRate</c> boost (hostile-memetic host).</summary>
    MemeticEscalation = 5,

    /// <summary>SCP-539: infection containers added to the zone.</summary>
    InfectionZone = 6,

    /// <summary>SCP-079: <c>NetworkSystemsSuspendedFlag</c> + random door lock.</summary>
    NetworkInfiltration = 7,

    /// <summary>SCP-1499: shared with SCP-343.</summary>
    HostPossession = 8,

    /// <summary>SCP-035: multi-room mimic zone.</summary>
    WearerRogue = 9,

    /// <summary>SCP-1162: crystallization containers added to the zone.</summary>
    CrystallizationZone = 10,

    /// <summary>SCP-1048: period debuffs via <c>NarivuSource</c> zone.</summary>
    ZoneDebuff = 11,

    /// <summary>SCP-508: staff card copying cultural SCPs inside the zone.</summary>
    MemeticMisfire = 12,

    /// <summary>SCP-860-1: rescued pawns may fail to survive the journey.</summary>
    RescueFailed = 13,
}
