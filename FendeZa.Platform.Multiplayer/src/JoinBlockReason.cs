/*
 * Lists join refusal reasons; None is zero, so a default value means no block.
 */
namespace FendeZa.Platform.Multiplayer;

public enum JoinBlockReason
{
    None = 0,
    NotLoggedIn,
    VersionMismatch,
    MinClientVersion,
    CustomModeUnsupported,
    MissingMods,
    DisabledMods,
    VersionMismatchMods,
    ExtraMods,
    Full,
}
