/*
 * Archive entry for a finished contract, built by MissionKpiSystem.RecordOutcome, which stores the
 * type and flags as strings and redacts the titles of failed secret missions.
 */
namespace FendeZa.Core.Simulation;

/// <summary>已结合同归档记录。</summary>
public sealed class MissionHistoryRecord
{
    public required string Id { get; init; }

    public required string Title { get; init; }

    public required string Type { get; init; }

    public bool Success { get; init; }

    public int GameDay { get; init; }

    public decimal RewardOrPenalty { get; init; }

    public string Flags { get; init; } = nameof(MissionFlags.None);

    public string? ChainId { get; init; }
}
