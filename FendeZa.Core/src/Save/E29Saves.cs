/*
 * Gathers one wave's per-object state under ScpWaveE29Save, whose child records and cell lists are
 * all created on construction, so none of them starts null. Scp053Save, DisabledRoomSave,
 * Scp054Save, Scp3002Save and Scp1425Save are defined alongside it. Minute fields are long and day
 * fields are int, most starting at -1.
 */
using System.Collections.Generic;

namespace FendeZa.Core.Save;

/// <summary>Cross-cutting SCP wave E29 state (SCP-939 + hordes + environment + P0 operational exposure).</summary>
public sealed class ScpWaveE29Save
{
    public Scp939PackSave Scp939Pack { get; set; } = new();
    public Scp049HordeSave Scp049Horde { get; set; } = new();
    public Scp610FleshSummarySave Scp610Flesh { get; set; } = new();
    public List<ScentCellSave> ScentCorridorCells { get; set; } = new();
    public List<FleshCellSave> FleshCorridorCells { get; set; } = new();

    public Scp053Save Scp053 { get; set; } = new();
    public Scp054Save Scp054 { get; set; } = new();
    public Scp3002Save Scp3002 { get; set; } = new();
    public Scp1425Save Scp1425 { get; set; } = new();
    public Scp966SleepSave Scp966Sleep { get; set; } = new();
    public Scp3199HatchSave Scp3199Hatch { get; set; } = new();
    public List<SleepDeprivationCellSave> SleepDeprivationCells { get; set; } = new();
}

public sealed class Scp053Save
{
    public long EquipmentFailureCooldownUntilMinute { get; set; } = -1L;
    public long LastHostilityMinute { get; set; } = -1L;
    public int LastVisitorDay { get; set; } = -1;
    /// <summary>
    /// Each disabled room carries its own UntilMinute rather than sharing one expiry.
    /// </summary>
    public List<DisabledRoomSave> DisabledRooms { get; set; } = new();
    public int AdultExposureMinutes { get; set; }
    public int VisitorMinutesToday { get; set; }
}

public sealed class DisabledRoomSave
{
    public System.Guid RoomId { get; set; }
    public long UntilMinute { get; set; }
}

public sealed class Scp054Save
{
    public int LastFountainCheckDay { get; set; } = -1;
    public int HydrologyStress { get; set; }
    public int PlantDownDays { get; set; }
    public long UnpoweredSinceMinute { get; set; } = -1L;
    public bool EscapeWarningSent { get; set; }
}

public sealed class Scp3002Save
{
    public bool Bound { get; set; }
    /// <summary>
    /// HolderId is nullable and HolderName has no initializer, so both are null until a holder is
    /// set. Bound is stored separately from them.
    /// </summary>
    public System.Guid? HolderId { get; set; }
    public string HolderName { get; set; }
    public long BoundSinceMinute { get; set; } = -1L;
    public long LeftRoomSinceMinute { get; set; } = -1L;
    /// <summary>
    /// InterviewClarity starts at 100, while the other floats in this group start at 0.
    /// </summary>
    public float InterviewClarity { get; set; } = 100f;
    public int LastInterviewDay { get; set; } = -1;
    public bool InterviewProtocolUnlocked { get; set; }
}

public sealed class Scp1425Save
{
    public float CirculationIndex { get; set; }
    public bool CmaMediaWatchUnlocked { get; set; }
    public bool OphiuchusTriggered { get; set; }
    public int OphiuchusMailStage { get; set; }
    /// <summary>
    /// LastProgressDay starts at -1. OphiuchusMailStage is an int counter starting at 0.
    /// </summary>
    public int LastProgressDay { get; set; } = -1;
}
