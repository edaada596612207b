/*
 * Records one isolation zone: its origin room, activation minute, floor (default 1), zone and wing
 * labels, and the cells it sealed.
 */
namespace FendeZa.Core.Save;

public sealed class CassieIsolationZoneSave
{
    public Guid EntryId { get; set; }
    public Guid OriginRoomId { get; set; }
    public long ActivatedMinute { get; set; }
    public int Floor { get; set; } = 1;
    public string Zone { get; set; } = "Unassigned";
    public string Wing { get; set; } = "All";
    public List<SealedCellSave> SealedCells { get; set; } = new();
}
