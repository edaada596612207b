/*
 * State of the currently accepted contract: fixed terms set at creation, plus progress, deadline
 * and one-shot downgrade and negotiation flags that other systems change during play.
 */
namespace FendeZa.Core.Simulation;

/// <summary>当前已接取的 O5 合同委任。</summary>
public sealed class ActiveMission
{
    public required string Id { get; init; }

    public required string Title { get; init; }

    public required string Description { get; init; }

    public MissionType Type { get; init; }

    public int TargetValue { get; init; }

    public int Progress { get; set; }

    public int BalanceStreakDays { get; set; }

    /// <summary>
    /// Absolute game minute; accepting a downgrade adds seven days to it, while accepting a
    /// negotiation resets it to five days after the current minute.
    /// </summary>
    public long DeadlineMinute { get; set; }

    public decimal Reward { get; init; }

    public decimal Penalty { get; init; }

    public string? TargetScpId { get; init; }

    public string? TargetTechId { get; init; }

    public MissionFlags Flags { get; init; }

    public string? PublicDescription { get; init; }

    public bool DowngradeUsed { get; set; }

    public bool NegotiationUsed { get; set; }

    public string? ChainId { get; init; }

    public int ChainStep { get; init; }

    public int ChainTotal { get; init; }

    public bool IsComplete { get; set; }

    public bool IsFailed { get; set; }
}
