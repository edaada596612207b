/*
 * Groups state records for Scp1425 circulation, Scp966 sleep checks, Scp3199 hatching, per-cell
 * sleep-deprivation intensity, and the Scp001 ex-factory mail and choice flags. Every record here
 * except SleepDeprivationCellState has a Reset that restores its initializer values. Day and
 * minute markers start at -1 and Reset sets them back to -1.
 */
namespace FendeZa.Core.Simulation;

public sealed class Scp1425State
{
    public float CirculationIndex { get; set; }
    public int LastProgressDay { get; set; } = -1;
    public bool CmaMediaWatchUnlocked { get; set; }
    public bool OphiuchusTriggered { get; set; }
    public int OphiuchusMailStage { get; set; }

    public void Reset()
    {
        CirculationIndex = 0;
        LastProgressDay = -1;
        CmaMediaWatchUnlocked = false;
        OphiuchusTriggered = false;
        OphiuchusMailStage = 0;
    }
}

public sealed class Scp966SleepState
{
    public int LastSleepCheckDay { get; set; } = -1;
    public long LastDeprivationAlertMinute { get; set; } = -1;
    public long LastInfraredFailAlertMinute { get; set; } = -1;
    public bool RadarRevealActive { get; set; }

    public void Reset()
    {
        LastSleepCheckDay = -1;
        LastDeprivationAlertMinute = -1;
        LastInfraredFailAlertMinute = -1;
        RadarRevealActive = false;
    }
}

public sealed class Scp3199HatchState
{
    public string? OriginSectorKey { get; set; }
    public Guid? OriginRoomId { get; set; }
    public int ActiveJuvenileCount { get; set; }
    public bool HatchAlertSent { get; set; }

    public void Reset()
    {
        OriginSectorKey = null;
        OriginRoomId = null;
        ActiveJuvenileCount = 0;
        HatchAlertSent = false;
    }
}

/// <summary>
/// The cell is located by its Floor, X and Y values, not by a key. Intensity starts at 1 and
/// LastUpdatedDay starts at 0, not at the -1 used by the other day markers in this file.
/// </summary>
public sealed class SleepDeprivationCellState
{
    public int Floor { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Intensity { get; set; } = 1;
    public int LastUpdatedDay { get; set; }
}

public sealed class Scp001ExFactoryState
{
    public int MailStage { get; set; }
    /// <summary>
    /// This day marker is a long, while the other day fields in this record are int.
    /// </summary>
    public long LastMailDay { get; set; } = -1;
    public bool ChoiceTaken { get; set; }
    /// <summary>
    /// Starts at FactoryFeedingMode.None, and Reset puts it back there.
    /// </summary>
    public FactoryFeedingMode FeedingMode { get; set; } = FactoryFeedingMode.None;
    public int LastChoiceDay { get; set; } = -1;
    public int NextProposalDay { get; set; } = -1;
    public int MonthlyEventCooldownDay { get; set; } = -1;
    /// <summary>
    /// A plain counter with no bounds here; Reset zeroes it.
    /// </summary>
    public int HiddenLiability { get; set; }
    public bool ChoiceMailSent { get; set; }
    public bool CrossNarrativeMailSent { get; set; }

    public void Reset()
    {
        MailStage = 0;
        LastMailDay = -1;
        ChoiceTaken = false;
        FeedingMode = FactoryFeedingMode.None;
        LastChoiceDay = -1;
        NextProposalDay = -1;
        MonthlyEventCooldownDay = -1;
        HiddenLiability = 0;
        ChoiceMailSent = false;
        CrossNarrativeMailSent = false;
    }
}
