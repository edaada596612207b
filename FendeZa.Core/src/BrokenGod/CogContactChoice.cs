/*
 * Three responses to a CoG contact; Ignore is zero and so the default value.
 */
namespace FendeZa.Core.BrokenGod;

public enum CogContactChoice
{
    Ignore = 0,
    Archive = 1,
    SecurityMark = 2,
}
