/*
 * One fire cell record with floor, X/Y, progress, a source room and work counters.
 */
using System;

namespace FendeZa.Core.Save;

public sealed class FireCellSave
{
    public int Floor { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Progress { get; set; }
    public Guid SourceRoomId { get; set; }
    /// <summary>
    /// Unlike the crystallization cell, the work fields are int, and required work starts at 120
    /// rather than 0.
    /// </summary>
    public int WorkRequiredMinutes { get; set; } = 120;
    public int WorkDoneMinutes { get; set; }
    public bool SuppressQueued { get; set; }
}
