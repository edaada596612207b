/*
 * Three ordered root states; BareExeOnly is zero and thus the default.
 */
namespace FendeZa.Platform.Multiplayer;

public enum PortableRootState
{
    BareExeOnly = 0,
    ConfigIncomplete,
    ReadyForDirectStart,
}
