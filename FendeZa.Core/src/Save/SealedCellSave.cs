/*
 * Grid cell key of floor (default 1) and X/Y, used by both the CASSIE corridor seal list and the
 * isolation zone seal lists.
 */
namespace FendeZa.Core.Save;

public sealed class SealedCellSave
{
    public int Floor { get; set; } = 1;
    public int X { get; set; }
    public int Y { get; set; }
}
