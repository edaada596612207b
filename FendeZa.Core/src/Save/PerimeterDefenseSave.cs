/*
 * Perimeter defense state: an active flag, HP as a float starting at 100, an optional SCP id, an
 * engagement minute, an attempt count and two alert-sent flags.
 */
namespace FendeZa.Core.Save;

public sealed class PerimeterDefenseSave
{
    public bool Active { get; set; }
    public float Hp { get; set; } = 100f;
    public string? ScpDefinitionId { get; set; }
    public long EngagedSinceMinute { get; set; }
    public int BreachAttempts { get; set; }
    public bool LowHpAlertSent { get; set; }
    public bool EngagementAlertSent { get; set; }
}
