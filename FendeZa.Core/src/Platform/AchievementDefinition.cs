/*
 * Describes one achievement: its API name, display text, the event kind that unlocks it, and an
 * optional progress target that defaults to 1.
 */
namespace FendeZa.Core.Platform;

public sealed class AchievementDefinition
{
    public required string ApiName { get; init; }
    public required string DisplayName { get; init; }
    public required AchievementEventKind Trigger { get; init; }
    public bool IsProgress { get; init; }
    public int ProgressMax { get; init; } = 1;
}
