namespace FendeZa.Core.Simulation;

/// <summary>SCP-076-1 sarcophagus breach aftermath state.</summary>
public sealed class Scp076SarcophagusState
{
    /// <summary>
    /// Work units are deltaMinutes multiplied by the number of engineers, so two engineers finish
    /// in 180 minutes.
    /// </summary>
    public const int MaintenanceWorkRequired = 360;

    /// <summary>
    /// Kept between 0 and 100 by the clamps in Scp076SarcophagusSystem.
    /// </summary>
    public int Integrity { get; set; } = 100;

    /// <summary>Last breach minute, or -1 if never breached.</summary>
    public long LastBreachMinute { get; set; } = -1;

    /// <summary>Minute when cooldown expires, or -1 if never set.</summary>
    public long BreachCooldownUntilMinute { get; set; } = -1;

    public bool MaintenanceQueued { get; set; }

    public int MaintenanceWorkDone { get; set; }
}
