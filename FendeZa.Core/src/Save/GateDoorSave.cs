/*
 * Gate door state for one instance: a phase name that defaults to Closed, plus a float open
 * progress.
 */
namespace FendeZa.Core.Save;

public sealed class GateDoorSave
{
    public Guid InstanceId { get; set; }
    public string Phase { get; set; } = nameof(Simulation.GateDoorPhase.Closed);
    public float OpenProgress { get; set; }
}
