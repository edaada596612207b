/*
 * One overlay grid cell, located by floor and X/Y, with integer extra and source codes and
 * counters for seal work required and done.
 */
namespace FendeZa.Core.Save;

public sealed class OverlayCellSave
{
    public int Floor { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int ExtraInt { get; set; }
    public int Source { get; set; }
    public int SealWorkRequired { get; set; }
    public int SealWorkDone { get; set; }
}
