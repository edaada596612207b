/*
 * Plain seal state with flags, two minute stamps and a survival rate that starts at 1.0 rather
 * than 0.
 */
namespace FendeZa.Core.Save;

public sealed class ChemicalSealSave
{
    public bool Active { get; set; }
    public long CountdownEndMinute { get; set; }
    public long ManualCooldownUntil { get; set; }
    public bool EvacuationActive { get; set; }
    public double LastSurvivalRate { get; set; } = 1.0;
}
