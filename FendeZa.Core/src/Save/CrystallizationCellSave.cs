/*
 * One grid cell record with floor and X/Y, progress, a source room Guid, required and done work as
 * longs, and a purge flag.
 */
using System;

namespace FendeZa.Core.Save;

public sealed class CrystallizationCellSave
{
    public int Floor { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Progress { get; set; }
    public Guid SourceRoomId { get; set; }
    /// <summary>
    /// Both work fields start at 0, and nothing here checks done work against required work.
    /// </summary>
    public long WorkRequiredMinutes { get; set; }
    public long WorkDoneMinutes { get; set; }
    public bool PurgeQueued { get; set; }
}
