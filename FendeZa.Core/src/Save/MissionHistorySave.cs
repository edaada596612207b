/*
 * Archived result of one mission: identity, type, flags as enum-name text defaulting to None,
 * success, game day, a single reward-or-penalty amount and an optional chain id.
 */
namespace FendeZa.Core.Save;

public sealed class MissionHistorySave
{
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public string Type { get; set; } = "";
    public string Flags { get; set; } = nameof(Simulation.MissionFlags.None);
    public bool Success { get; set; }
    public int GameDay { get; set; }
    public decimal RewardOrPenalty { get; set; }
    public string? ChainId { get; set; }
}
