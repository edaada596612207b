namespace FendeZa.Core.Simulation;

/// <summary>连续委任链（S8.3）：固定多步合同，按序提供。</summary>
public sealed record MissionChainDefinition(
    string Id,
    string DisplayName,
    IReadOnlyList<MissionChainStep> Steps,
    decimal CompletionReward,
    int CompletionAuditBonus);
