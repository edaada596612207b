/*
 * Per-floor power bus source choice, stored as an enum member name that defaults to Auto.
 */
namespace FendeZa.Core.Save;

public sealed class FloorBusSourceSave
{
    public int Floor { get; set; }
    public string Source { get; set; } = nameof(Simulation.FloorBusSource.Auto);
}
