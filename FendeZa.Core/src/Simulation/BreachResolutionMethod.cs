using FendeZa.Core.RandomCrises;

namespace FendeZa.Core.Simulation;

/// <summary>Last major containment breach archive snapshot for headquarters reports.</summary>
public enum BreachResolutionMethod
{
    /// <summary>
    /// Unknown at zero covers any breach with no recorded method.
    /// </summary>
    Unknown = 0,
    ManualRecontain,
    MtfRecall,
    ObjectRecovery,
    AutoContainment
}
