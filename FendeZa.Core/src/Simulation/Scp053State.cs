/*
 * Tracks exposure, visitor, cooldown and disabled-room state for Scp053; Reset zeroes the
 * counters, sets each minute and day marker back to -1 and empties DisabledRooms.
 */
namespace FendeZa.Core.Simulation;

public sealed class Scp053State
{
    public int AdultExposureMinutes { get; set; }
    public int VisitorMinutesToday { get; set; }
    public long EquipmentFailureCooldownUntilMinute { get; set; } = -1;
    public long LastProximityTickMinute { get; set; } = -1;
    public long LastHostilityMinute { get; set; } = -1;
    public int LastVisitorDay { get; set; } = -1;
    /// <summary>
    /// Maps a room id to a long minute value, and Reset clears it in place.
    /// </summary>
    public Dictionary<Guid, long> DisabledRooms { get; } = [];

    public void Reset()
    {
        AdultExposureMinutes = 0;
        EquipmentFailureCooldownUntilMinute = -1;
        LastProximityTickMinute = -1;
        LastHostilityMinute = -1;
        VisitorMinutesToday = 0;
        LastVisitorDay = -1;
        DisabledRooms.Clear();
    }
}
