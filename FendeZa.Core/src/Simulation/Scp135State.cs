/*
 * Holds Scp135's frequency, zone debuff flag, two day counters and a PowerOutSinceMinute marker;
 * Reset returns Frequency to Calm and the markers to -1.
 */
namespace FendeZa.Core.Simulation;

public sealed class Scp135State
{
    public Scp135Frequency Frequency { get; set; } = Scp135Frequency.Calm;
    public bool ZoneDebuffActive { get; set; }
    public int DebuffDays { get; set; }
    public int StimulateDaysWithoutRotation { get; set; }
    public long PowerOutSinceMinute { get; set; } = -1;
    public int LastBenefitDay { get; set; } = -1;

    public void Reset()
    {
        Frequency = Scp135Frequency.Calm;
        ZoneDebuffActive = false;
        DebuffDays = 0;
        StimulateDaysWithoutRotation = 0;
        PowerOutSinceMinute = -1;
        LastBenefitDay = -1;
    }
}
