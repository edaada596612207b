/*
 * Forecast state with a last-forecast day that defaults to -1 and a list of entries. Each entry is
 * a day offset and a label, with redacted and accurate flags.
 */
namespace FendeZa.Core.Save;

public sealed class Scp152ForecastSave
{
    public long LastForecastDay { get; set; } = -1;
    public List<CrisisForecastEntrySave> Entries { get; set; } = new();
    public bool TimeLoopHintTriggered { get; set; }
}

public sealed class CrisisForecastEntrySave
{
    public int DayOffset { get; set; }
    public string Label { get; set; } = "";
    public bool IsRedacted { get; set; }
    public bool IsAccurate { get; set; }
}
