namespace FendeZa.Core.Save;

/// <summary>
/// Protocol rule record with a string condition and action, an integer threshold, an optional SCP
/// id and a sort order; new rules start enabled.
/// </summary>
public sealed class CassieProtocolRuleSave
{
    public Guid Id { get; set; }
    public bool Enabled { get; set; } = true;
    public string Condition { get; set; } = "";
    public int Threshold { get; set; }
    public string Action { get; set; } = "";
    public string? ScpId { get; set; }
    public int SortOrder { get; set; }
}
