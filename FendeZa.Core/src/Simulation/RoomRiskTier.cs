
/*
 * Room risk tiers from Low = 0 up to Critical = 3.
 */
namespace FendeZa.Core.Simulation;

public enum RoomRiskTier
{
    Low = 0,
    Medium,
    High,
    Critical
}
