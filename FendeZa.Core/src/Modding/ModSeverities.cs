/*
 * Two severity scales: conflicts go up to Error, while save mismatches stop at Warning.
 */
namespace FendeZa.Core.Modding;

public enum ModConflictSeverity
{
    Info = 0,
    Warning = 1,
    Error = 2,
}

public enum ModSaveMismatchSeverity
{
    Info = 0,
    Warning = 1,
}
