/*
 * A mail stage counter and a last-mail day that starts at -1.
 */
namespace FendeZa.Core.Save;

public sealed class Scp2317NarrativeSave
{
    public int MailStage { get; set; }
    public long LastMailDay { get; set; } = -1;
}
