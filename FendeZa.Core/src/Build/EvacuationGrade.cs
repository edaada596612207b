/*
 * Evacuation grades; None is zero, so an unset grade reads as None.
 */
namespace FendeZa.Core.Build;

public enum EvacuationGrade
{
    None = 0,
    Primary = 1,
    Secondary = 2,
}
