namespace FendeZa.Core.Simulation;

/// <summary>Founding-story mission steps (§3.2).</summary>
public sealed record MissionChainStep(
    MissionType Type,
    string Title,
    string Description,
    int Target,
    int Days,
    decimal Reward,
    decimal Penalty,
    string? TargetTechId = null);
