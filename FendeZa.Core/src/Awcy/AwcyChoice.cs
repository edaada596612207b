/*
 * Choices for the Awcy case; None is zero, so an unset field reads None.
 */
namespace FendeZa.Core.Awcy;

public enum AwcyChoice
{
    None = 0,
    Demolish = 1,
    Archive = 2,
    CoverUp = 3,
}
