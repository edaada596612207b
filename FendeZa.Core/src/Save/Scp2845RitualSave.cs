/*
 * Per-room debuff day counter and last window end day, which defaults to -1.
 */
namespace FendeZa.Core.Save;

public sealed class Scp2845RitualSave
{
    public Guid RoomId { get; set; }
    public int ZoneDebuffDaysRemaining { get; set; }
    public long LastWindowEndDay { get; set; } = -1;
}
