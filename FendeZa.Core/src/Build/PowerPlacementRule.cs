/*
 * Power placement rules; None at zero is the default for an unset rule.
 */
namespace FendeZa.Core.Build;

public enum PowerPlacementRule
{
    None = 0,
    SurfaceEdge = 1,
    AdjacentWaterOrRiver = 2,
}
