/*
 * A user-defined C.A.S.S.I.E protocol rule: an enabled flag, a condition with a threshold and an
 * optional SCP id, an action, and a sort position.
 */
namespace FendeZa.Core.Cassie.Protocol;

public sealed class CassieProtocolRule
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public bool Enabled { get; set; } = true;
    public CassieProtocolConditionType Condition { get; set; }
    public int Threshold { get; set; }
    public string? ScpId { get; set; }
    public CassieProtocolActionType Action { get; set; }

    public int SortOrder { get; set; }

    /// <summary>
    /// The copy gets a fresh Id so it counts as a separate rule; every other field is carried over
    /// unchanged.
    /// </summary>
    public CassieProtocolRule Clone() => new()
    {
        Id = Guid.NewGuid(),
        Enabled = Enabled,
        Condition = Condition,
        Threshold = Threshold,
        ScpId = ScpId,
        Action = Action,
        SortOrder = SortOrder,
    };
}
