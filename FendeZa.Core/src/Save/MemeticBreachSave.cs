/*
 * Memetic breach state: stage, active SCP id, start and last-tick minutes, and a stage 4 ethics
 * flag.
 */
namespace FendeZa.Core.Save;

public sealed class MemeticBreachSave
{
    public int Stage { get; set; }
    public string ActiveScpId { get; set; } = "";
    public long StartedMinute { get; set; }
    public long LastTickMinute { get; set; }
    public bool Stage4EthicsOpened { get; set; }
}
