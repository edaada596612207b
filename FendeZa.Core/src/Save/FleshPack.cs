/*
 * Plain serializable state records with no behaviour: string-keyed cells carrying an intensity or
 * progress value, a pack listing member instance ids, a horde holding its queued conversions, and
 * a pair of day counters. The only link between the types is Scp049HordeSave, which owns a list of
 * Scp049ConversionPendingSave. Defaults come from property initializers, so a new instance starts
 * with empty keys and lists rather than nulls.
 */
using System;
using System.Collections.Generic;

namespace FendeZa.Core.Save;

public sealed class SleepDeprivationCellSave
{
    public string Key { get; set; } = "";
    public int Intensity { get; set; }
    public int LastUpdatedDay { get; set; }
}

public sealed class Scp939PackSave
{
    public Guid PackId { get; set; }
    public List<Guid> MemberInstanceIds { get; set; } = new();
    public bool PackEncirclementAlertSent { get; set; }
    /// <summary>
    /// Starts at -1 rather than 0, so a new pack differs from one whose value is minute 0.
    /// </summary>
    public long SilentHuntCooldownUntilMinute { get; set; } = -1;
    public bool ScentTrackingAlertSent { get; set; }
}

public sealed class Scp049HordeSave
{
    /// <summary>
    /// No initializer, so this is null on a new instance, unlike the string keys in the cell
    /// records.
    /// </summary>
    public string OriginSectorKey { get; set; }
    public Guid? OriginRoomId { get; set; }
    public int ActiveMinionCount { get; set; }
    public bool HordeAlertSent { get; set; }
    public bool SectorSaturatedAlertSent { get; set; }
    public List<Scp049ConversionPendingSave> PendingConversions { get; set; } = new();
}

public sealed class Scp049ConversionPendingSave
{
    public Guid PersonId { get; set; }
    public long ConvertAfterMinute { get; set; }
}

public sealed class Scp610FleshSummarySave
{
    /// <summary>
    /// Starts at -1, which is distinct from day 0.
    /// </summary>
    public int LastActiveCellDay { get; set; } = -1;
    public int PurifiedStreakDays { get; set; }
}

public sealed class ScentCellSave
{
    public string Key { get; set; } = "";
    public int Intensity { get; set; }
    public Guid PackId { get; set; }
    public int LastUpdatedDay { get; set; }
}

public sealed class FleshCellSave
{
    public string Key { get; set; } = "";
    public int Progress { get; set; }
    public Guid SourceRoomId { get; set; }
    public int WorkDoneMinutes { get; set; }
    /// <summary>
    /// Starts at 180 while WorkDoneMinutes starts at 0, so a new cell reads as 0 of 180 minutes.
    /// </summary>
    public int WorkRequiredMinutes { get; set; } = 180;
    public bool SuppressQueued { get; set; }
}
