/*
 * Assigns a zone name to one grid cell; a new cell sits on floor 1 in the Unassigned zone.
 */
namespace FendeZa.Core.Save;

public sealed class ZoneCellSave
{
    public int Floor { get; set; } = 1;
    public int X { get; set; }
    public int Y { get; set; }
    public string Zone { get; set; } = "Unassigned";
}
