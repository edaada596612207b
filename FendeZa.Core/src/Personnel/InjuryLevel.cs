/*
 * Injury levels ordered by value from None 0 to Critical 3, so comparisons such as level >=
 * Serious hold.
 */
namespace FendeZa.Core.Personnel;

public enum InjuryLevel
{
    None = 0,
    Minor = 1,
    Serious = 2,
    Critical = 3,
}
