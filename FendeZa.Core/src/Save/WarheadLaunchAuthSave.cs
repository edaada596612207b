/*
 * Pending launch authorization: kind text defaulting to None, warhead type Alpha, optional command
 * and target ids, auth mode CassieCoSign, two confirm flags, two optional codes and a code expiry
 * minute.
 */
namespace FendeZa.Core.Save;

public sealed class WarheadLaunchAuthSave
{
    public string PendingKind { get; set; } = "None";
    public string PendingWarheadType { get; set; } = "Alpha";
    public string? PendingCommandId { get; set; }
    public string? TargetSectorKey { get; set; }
    public string? TargetScpId { get; set; }
    public string AuthMode { get; set; } = "CassieCoSign";
    public bool DirectorConfirmed { get; set; }
    public bool CassieCoSigned { get; set; }
    public string? O5CodeAlpha { get; set; }
    public string? O5CodeBravo { get; set; }
    public long CodesExpiresAtMinute { get; set; }
}
