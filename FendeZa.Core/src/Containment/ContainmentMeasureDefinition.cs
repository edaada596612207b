namespace FendeZa.Core.Containment;

/// <summary>
/// 某 SCP 的一项具体收容措施。
/// </summary>
public sealed record ContainmentMeasureDefinition
{
    /// <summary>全局唯一 ID，建议 `{scpId}.{name}`，如 <c>scp-173.cct-surveillance</c>。</summary>
    public required string Id { get; init; }

    /// <summary>
    /// Must match the creature ID used by the registry lookups, which compare ordinally and
    /// case-sensitively.
    /// </summary>
    public required string ScpId { get; init; }
    public required string Name { get; init; }
    public required string Description { get; init; }
    /// <summary>
    /// Flags are only counted when this measure is required for its creature and active in the
    /// room.
    /// </summary>
    public ScpBehaviorFlags SatisfiesFlags { get; init; } = ScpBehaviorFlags.None;

    /// <summary>
    /// 该措施的越狱风险乘数，默认 <c>0.35</c>。
    /// </summary>
    public float BreachRiskMultiplier { get; init; } = 0.35f;

    /// <summary>
    /// Null means no mod owns it; UnregisterMod with a mod ID never removes such entries.
    /// </summary>
    public string? ModId { get; init; } = null;
}
