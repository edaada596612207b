/*
 * Defines the state records for hazardous map cells and for several countdown and mail-narrative
 * tracks. Each cell record carries X, Y and a Floor that defaults to 1. Pipe-infestation cells
 * also track which source they belong to, and that source sets how much seal work the cell needs.
 * Most last-day fields start at -1.
 */
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;
using FendeZa.Core.Simulation;
using System;
using System.Collections.Generic;
using FendeZa.Core.Build;

public sealed class Scp3008RetailState
{
    public bool Active { get; set; }
    public Guid SourceRoomId { get; set; }
    public List<Guid> TrappedPersonIds { get; } = new();
    public long RescueDeadlineMinute { get; set; }
    public bool HostilePhase { get; set; }
}

/// <summary>Pipe infestation growth state per cell.</summary>
public sealed class PipeInfestationCellState
{
    /// <summary>
    /// Base seal work for a single-source cell; the other branches of GetSealWorkRequired use a
    /// literal 480, so they do not follow a change to this constant.
    /// </summary>
    public const int SealWorkRequired = 480;

    public int X { get; set; }
    public int Y { get; set; }
    public int Floor { get; set; } = 1;
    public int SpreadProgress { get; set; }
    /// <summary>当前格子所属源：015 或 221；"both" 表示双源。</summary>
    public string SourceScpId { get; set; } = "scp-015";
    public bool SealQueued { get; set; }
    public int SealWorkDone { get; set; }

    /// <summary>Seal work required depends on the cell's source.</summary>
    public int GetSealWorkRequired()
    {
        // For example, "both" needs 960, "scp-221" needs (int)720.0 = 720, and "scp-015" or any
        // other id falls through to 480.
        return SourceScpId switch
        {
            "both" => 480 * 2,
            "scp-221" => (int)(480 * 1.5),
            _ => SealWorkRequired
        };
    }

    public void MergeSource(string scpId)
    {
        // A repeated source, or a cell that is already "both", leaves the value unchanged, so
        // "both" is never downgraded.
        if (SourceScpId == scpId || SourceScpId == "both")
            return;

        // True only when both the current and the incoming ids are one of the two primary sources.
        bool isPrimaryMix =
            (SourceScpId is "scp-015" or "scp-221") &&
            (scpId is "scp-015" or "scp-221");
        // For example, a cell at "scp-015" merged with "scp-221" becomes "both", which raises its
        // seal work from 480 to 960.
        if (isPrimaryMix && SourceScpId != scpId)
        {
            SourceScpId = "both";
            return;
        }

        // Any other id replaces the current source outright instead of combining with it.
        SourceScpId = scpId;
    }
}

public sealed class RealityWeakenedCellState
{
    public int X { get; set; }
    public int Y { get; set; }
    public int Floor { get; set; } = 1;
    public int DaysActive { get; set; }
    public RealityCellSource Source { get; set; }
    /// <summary>
    /// Unlike pipe-infestation cells, the required seal work here is a settable per-cell value
    /// rather than one derived from the source.
    /// </summary>
    public int SealWorkRequired { get; set; }
    public int SealWorkDone { get; set; }
}

public sealed class TerrainAnomalyCellState
{
    public int X { get; set; }
    public int Y { get; set; }
    public int Floor { get; set; } = 1;
}

/// <summary>Gas leak cell on a map tile; ignites at the Progress threshold.</summary>
public sealed class GasLeakCellState
{
    public const int IgniteThreshold = 100;

    public int X { get; set; }
    public int Y { get; set; }
    public int Floor { get; set; } = 1;
    public int Progress { get; set; }
    public Guid SourceRoomId { get; set; }
}

/// <summary>SCP-152 forecast entries.</summary>
public sealed class Scp152ForecastState
{
    public long LastForecastDay { get; set; } = -1;
    public bool TimeLoopHintTriggered { get; set; }
    /// <summary>
    /// The list is get-only, so callers add to or clear it in place.
    /// </summary>
    public List<CrisisForecastEntry> Entries { get; } = new();
}

public sealed class CrisisForecastEntry
{
    public int DayOffset { get; set; }
    public string Label { get; set; } = "";
    public bool IsRedacted { get; set; }
    public bool IsAccurate { get; set; }
}

/// <summary>SCP-2700 vault — countdown and inspection state.</summary>
public sealed class Scp2700VaultState
{
    /// <summary>
    /// The countdown starts at 90 days.
    /// </summary>
    public int CountdownDaysRemaining { get; set; } = 90;
    public Guid RoomId { get; set; }
    public long AssignedAtMinute { get; set; }
    public long LastInspectionDay { get; set; } = -1;
    public bool YkEventTriggered { get; set; }
}

/// <summary>SCP-2845 ritual site state.</summary>
public sealed class Scp2845RitualState
{
    public Guid RoomId { get; set; }
    public int ZoneDebuffDaysRemaining { get; set; }
    public long LastWindowEndDay { get; set; } = -1;
}

/// <summary>Campaign-wide flags.</summary>
public sealed class CampaignFlagsState
{
    public bool Scp001GateGuardianEnabled { get; set; }
    public int Scp001MailStage { get; set; }
    public long Scp001LastMailDay { get; set; } = -1;
}

/// <summary>SCP-2317 mail narrative state.</summary>
public sealed class Scp2317NarrativeState
{
    public int MailStage { get; set; }
    public long LastMailDay { get; set; } = -1;
}

public sealed class Scp5000NarrativeState
{
    public bool Active { get; set; }
    public int PartIndex { get; set; }
    /// <summary>
    /// Starts at -1 until a next part day is set.
    /// </summary>
    public long NextPartDay { get; set; } = -1;
    public bool ChoiceResolved { get; set; }
}
