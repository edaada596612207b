/*
 * An infested pipe cell by floor and coordinates, with a default source of scp-015, spread
 * progress, a seal-queued flag and seal work done.
 */
namespace FendeZa.Core.Save;

public sealed class PipeInfestationCellSave
{
    public int Floor { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public string SourceScpId { get; set; } = "scp-015";
    public int SpreadProgress { get; set; }
    public bool SealQueued { get; set; }
    public int SealWorkDone { get; set; }
}
