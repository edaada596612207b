/*
 * Holds the mutable state of one perimeter armour engagement: the SCP involved, the engagement
 * start minute, breach attempts, remaining Hp and which alerts have been sent. Reset returns every
 * member to its starting value, including Hp back to 100, matching a new instance.
 */
namespace FendeZa.Core.Simulation;

/// <summary>
/// 周界装甲交战状态。
/// </summary>
public sealed class PerimeterDefenseState
{
    public bool Active { get; set; }
    public string? ScpDefinitionId { get; set; }
    public long EngagedSinceMinute { get; set; }
    public int BreachAttempts { get; set; }
    public bool LowHpAlertSent { get; set; }
    public bool EngagementAlertSent { get; set; }

    public void Reset()
    {
        Active = false;
        ScpDefinitionId = null;
        Hp = 100f;
        EngagedSinceMinute = 0;
        BreachAttempts = 0;
        LowHpAlertSent = false;
        EngagementAlertSent = false;
    }

    public float Hp { get; set; } = 100f;
}
