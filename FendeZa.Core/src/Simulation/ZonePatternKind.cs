/*
 * Zone pattern kinds; Horizontal = 0 is the default.
 */
namespace FendeZa.Core.Simulation;

public enum ZonePatternKind
{
    Horizontal = 0,
    Vertical,
    Diagonal,
    Dots,
    Cross,
    Grid
}
