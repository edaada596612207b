/*
 * Tracks Scp102's host room and variant, an active visit, and an active rescue with its trapped
 * people; Reset restores all of them, including the 480-minute visit duration and the Apartment1
 * variant.
 */
namespace FendeZa.Core.Simulation;

public sealed class Scp102State
{
    public Guid? HostRoomId { get; set; }
    public Scp102Variant Variant { get; set; } = Scp102Variant.Apartment1;
    public bool DecayProtocolUnlocked { get; set; }

    /// <summary>1#：进入墙体的访客。</summary>
    public bool VisitActive { get; set; }

    public Guid? VisitorId { get; set; }
    public string? VisitorName { get; set; }
    public long VisitStartMinute { get; set; } = -1;
    public int VisitDurationMinutes { get; set; } = 8 * 60;

    /// <summary>2#：墙体被吞噬者。</summary>
    public bool RescueActive { get; set; }

    public long RescueDeadlineMinute { get; set; } = -1;
    public List<Guid> TrappedPersonIds { get; } = [];

    /// <summary>
    /// This is computed on each read, not stored: it is 1080 minutes only for Apartment2 with
    /// DecayProtocolUnlocked and 1440 otherwise, so Apartment1 with the protocol unlocked still
    /// gets 1440.
    /// </summary>
    public int RescueWindowMinutes =>
        Variant == Scp102Variant.Apartment2 && DecayProtocolUnlocked ? 18 * 60 : 24 * 60;

    public void Reset()
    {
        HostRoomId = null;
        Variant = Scp102Variant.Apartment1;
        DecayProtocolUnlocked = false;
        VisitActive = false;
        VisitorId = null;
        VisitorName = null;
        VisitStartMinute = -1;
        VisitDurationMinutes = 8 * 60;
        RescueActive = false;
        RescueDeadlineMinute = -1;
        TrappedPersonIds.Clear();
    }
}
