/*
 * Persisted campaign switches; the last-mail day starts at -1, so a new save differs from one that
 * recorded day 0.
 */
namespace FendeZa.Core.Save;

public sealed class CampaignFlagsSave
{
    public bool Scp001GateGuardianEnabled { get; set; }
    public int Scp001MailStage { get; set; }
    public long Scp001LastMailDay { get; set; } = -1;
}
