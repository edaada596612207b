/*
 * Possible results of an Mtf dispatch: Supplies, ScpCaptured or Refund.
 */
namespace FendeZa.Core.Simulation;

public enum MtfDispatchResult
{
    Supplies,
    ScpCaptured,
    Refund
}
