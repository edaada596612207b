/*
 * Declarative mod content kinds, numbered 0 to 9, with ModId first.
 */
namespace FendeZa.Core.Modding.Declarative;

public enum ModContentKind
{
    ModId = 0,
    Room = 1,
    Corridor = 2,
    Scp = 3,
    Tech = 4,
    Event = 5,
    ScpBehavior = 6,
    ContainmentMeasure = 7,
    Locale = 8,
    EventPackage = 9,
}
