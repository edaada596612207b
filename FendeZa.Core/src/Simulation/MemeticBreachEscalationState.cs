/*
 * Holds plain settable progress fields for one escalation. Reset returns them all to empty
 * defaults, which also makes IsActive false.
 */
namespace FendeZa.Core.Simulation;

/// <summary>SCP-055 四阶段推进状态（存档可读）。</summary>
public sealed class MemeticBreachEscalationState
{
    public string ActiveScpId { get; set; } = "";
    public int Stage { get; set; }
    public long StartedMinute { get; set; }
    public long LastTickMinute { get; set; }
    public bool Stage4EthicsOpened { get; set; }

    /// <summary>
    /// Active requires both a positive stage and a non-empty id.
    /// </summary>
    public bool IsActive => Stage > 0 && !string.IsNullOrEmpty(ActiveScpId);

    public void Reset()
    {
        ActiveScpId = "";
        Stage = 0;
        StartedMinute = 0;
        LastTickMinute = 0;
        Stage4EthicsOpened = false;
    }
}
