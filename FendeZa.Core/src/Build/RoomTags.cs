/*
 * Bit flags for room kinds and requirements, held in a long so tags can use bits up to 42. One
 * value can carry several tags joined with |.
 */
using System;

namespace FendeZa.Core.Build;

[Flags]
public enum RoomTags : long
{
    None = 0L,
    Corridor = 1L << 0,
    PowerSource = 1L << 1,
    PowerRelay = 1L << 2,
    Containment = 1L << 3,
    Housing = 1L << 4,
    Food = 1L << 5,
    Medical = 1L << 6,
    Storage = 1L << 7,
    Production = 1L << 8,
    Research = 1L << 9,
    Security = 1L << 10,
    Management = 1L << 11,
    RequiresStorageAdjacency = 1L << 12,
    CompositeCorridor = 1L << 13,
    Cassie = 1L << 14,
    /// <summary>
    /// Bits 15 to 30 use int shifts; these stay positive and widen to the same long values.
    /// </summary>
    VerticalConnector = 1 << 15,
    Gate = 1 << 16,
    Helipad = 1 << 17,
    Evacuation = 1 << 18,
    Shelter = 1 << 19,
    Checkpoint = 1 << 20,
    VerticalPowerLink = 1 << 21,
    TemporaryContainment = 1 << 22,
    WarheadResearch = 1 << 23,
    WarheadSilo = 1 << 24,
    NonTraversable = 1 << 25,
    EthicsOffice = 1 << 26,
    MtfBarracks = 1 << 27,
    MtfTraining = 1 << 28,
    MtfRange = 1 << 29,
    MtfCommand = 1 << 30,
    /// <summary>
    /// From bit 31 on, 1L is required, because 1 &lt;&lt; 31 as an int is negative.
    /// </summary>
    MemeticContainment = 1L << 31,
    BioSealedCorridor = 1L << 32,
    EvacuationBackup = 1L << 33,
    AcousticDampening = 1L << 34,
    ConstructionShed = 1L << 35,
    ThrottleValve = 1L << 36,
    GroundwaterMonitoring = 1L << 37,
    IndependentPowerSource = 1L << 38,
    UtilityPipe = 1L << 39,
    ExteriorShield = 1L << 40,
    PhoticIsolation = 1L << 41,
    NetworkIsolatedContainment = 1L << 42,
}
