/*
 * Describes one tech-tree node as an immutable record: its id and text, research cost,
 * prerequisites, what it unlocks, its grid position and its gating flags. GetPrerequisiteIds
 * merges the two ways of declaring prerequisites into the single list that visibility checks use.
 */
namespace FendeZa.Core.Research;

public sealed record TechDefinition
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string Description { get; init; }
    public int ResearchCost { get; init; }
    public string? PrerequisiteId { get; init; }
    public string[] PrerequisiteIds { get; init; } = [];
    public string Category { get; init; } = "主要";
    public string[] UnlockRoomIds { get; init; } = [];
    public string[] UnlockScpIds { get; init; } = [];
    public string? UnlockMtfTaskForceId { get; init; }
    public int LayoutColumn { get; init; }
    public int LayoutRow { get; init; }
    public string? ModId { get; init; }
    /// <summary>If false, research bypasses Ethics Committee approval (vanilla nodes).</summary>
    public bool RequiresEthicsApproval { get; init; }
    public ResearchThreatTier ThreatTier { get; init; }
    /// <summary>SCP reverse-engineering nodes (inverted recipes on completion).</summary>
    public bool IsReverseEngineering { get; init; }
    public bool IsClassified { get; init; }
    /// <summary>Vague tooltip when <see cref="IsClassified"/> and not yet discovered.</summary>
    public string? ClassifiedHint { get; init; }

    /// <summary>
    /// A non-empty PrerequisiteIds array wins over everything else. Otherwise a set PrerequisiteId
    /// becomes a one-element array. If neither is set, the result is empty. For example, an empty
    /// array with PrerequisiteId "a" gives ["a"], while a filled array ignores PrerequisiteId
    /// entirely.
    /// </summary>
    public string[] GetPrerequisiteIds() =>
        PrerequisiteIds.Length > 0
            ? PrerequisiteIds
            : string.IsNullOrEmpty(PrerequisiteId)
                ? System.Array.Empty<string>()
                : [PrerequisiteId];
}
