/*
 * How a CoG case ended; None at zero is the value before any path is set.
 */
namespace FendeZa.Core.BrokenGod;

public enum CogResolvedPath
{
    None = 0,
    Embraced = 1,
    Rejected = 2,
    ReportedO5 = 3,
}
