/*
 * One sample comparing actual and expected power draw at a game minute.
 */
namespace FendeZa.Core.Save;

public sealed class PowerConsumptionSampleSave
{
    public long GameMinute { get; set; }
    public int Actual { get; set; }
    public int Expected { get; set; }
}
