/*
 * Persists deception state; all four timestamps start at -1, so an unused instance differs from
 * one set at minute or day 0.
 */
namespace FendeZa.Core.Save;

public sealed class CassieDeceptionSave
{
    public bool Active { get; set; }
    public long StartedMinute { get; set; } = -1;
    public long ExpiresMinute { get; set; } = -1;
    public long LastUsedMinute { get; set; } = -1;
    public int LastMoralePenaltyDay { get; set; } = -1;
    public bool ContradictionTriggered { get; set; }
}
