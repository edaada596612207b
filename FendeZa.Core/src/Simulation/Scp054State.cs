/*
 * Holds hydrology, fountain-check, plant and power-loss state for Scp054; Reset returns each
 * property to its initializer value, with -1 for the day and minute markers.
 */
namespace FendeZa.Core.Simulation;

public sealed class Scp054State
{
    public int HydrologyStress { get; set; }
    public int LastFountainCheckDay { get; set; } = -1;
    public int PlantDownDays { get; set; }
    public long UnpoweredSinceMinute { get; set; } = -1;
    public bool EscapeWarningSent { get; set; }

    public void Reset()
    {
        HydrologyStress = 0;
        LastFountainCheckDay = -1;
        PlantDownDays = 0;
        UnpoweredSinceMinute = -1;
        EscapeWarningSent = false;
    }
}
