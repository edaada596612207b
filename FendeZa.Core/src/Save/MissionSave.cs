/*
 * Holds a live mission and, separately, the renewal contract record. MissionSave carries target
 * and progress counters, money as decimal, optional SCP and tech targets, its position in a chain
 * and two terminal flags. RenewalContractSave tracks offer and deadline minutes and three
 * milestone flags.
 */
namespace FendeZa.Core.Save;

public sealed class MissionSave
{
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public string? PublicDescription { get; set; }
    public string Type { get; set; } = "";
    /// <summary>
    /// Flags is text from nameof and defaults to None; Reward and Penalty are decimal, which avoids
    /// float rounding on money.
    /// </summary>
    public string Flags { get; set; } = nameof(Simulation.MissionFlags.None);
    public int TargetValue { get; set; }
    public int Progress { get; set; }
    public int BalanceStreakDays { get; set; }
    public long DeadlineMinute { get; set; }
    public decimal Reward { get; set; }
    public decimal Penalty { get; set; }
    public string? TargetScpId { get; set; }
    public string? TargetTechId { get; set; }
    public bool DowngradeUsed { get; set; }
    public bool NegotiationUsed { get; set; }
    public string? ChainId { get; set; }
    /// <summary>
    /// ChainStep and ChainTotal default to 0 whether or not ChainId is set.
    /// </summary>
    public int ChainStep { get; set; }
    public int ChainTotal { get; set; }
    public bool IsComplete { get; set; }
    public bool IsFailed { get; set; }
}

public sealed class RenewalContractSave
{
    public bool Offered { get; set; }
    public bool IsActive { get; set; }
    public long OfferMinute { get; set; }
    public long DeadlineMinute { get; set; }
    public bool M1Done { get; set; }
    public bool M2Done { get; set; }
    public bool M3Done { get; set; }
    public bool M3EthicsFailed { get; set; }
    public int EthicsBaselineCensure { get; set; }
    public bool FinalRewardGranted { get; set; }
    public bool Failed { get; set; }
}
