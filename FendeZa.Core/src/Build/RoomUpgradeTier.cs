/*
 * Describes one room upgrade step: the new footprint size, its cost and duration in minutes, and
 * bonus values that default to zero.
 */
namespace FendeZa.Core.Build;

public sealed record RoomUpgradeTier(
    int TargetWidth,
    int TargetHeight,
    int Cost,
    int DurationMinutes,
    int PowerDrawBonus = 0,
    int MaintenanceBonus = 0,
    int StaffRequiredBonus = 0,
    float ResearchSpeedBonus = 0f);
