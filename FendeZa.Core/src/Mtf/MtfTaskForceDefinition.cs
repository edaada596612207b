using FendeZa.Core.Containment;

namespace FendeZa.Core.Mtf;

/// <summary>
/// MTF task force definition — aligned with SCP Wiki's MTF canon roster.
/// 对标 SCP Wiki「特遣队」编制：每支编队有希腊编码、绰号、编制类别与专属异常。
/// </summary>
public sealed record MtfTaskForceDefinition
{
    /// <summary>内部 ID（如 mtf.epsilon-11）。</summary>
    public required string Id { get; init; }

    /// <summary>希腊原版编码：Epsilon-11、Nu-7…。UI 主展示。</summary>
    public required string GreekCode { get; init; }

    /// <summary>绰号（Nine-Tailed Fox、Hammer Down…）。UI 次展示。</summary>
    public required string Nickname { get; init; }

    /// <summary>UI 展示名，如「MTF Epsilon-11（九尾狐）」。</summary>
    public required string DisplayName { get; init; }

    /// <summary>特遣队类别（作战 / 异常 / 工程 / 收容…）。</summary>
    public MtfTaskForceClassification Classification { get; init; }

    /// <summary>解锁所需科技 ID（可选）。</summary>
    public string? UnlockTechId { get; init; }

    /// <summary>解锁所需 SOI 过程 ID 列表（任一）。</summary>
    public string[] UnlockProcedureIds { get; init; } = [];

    /// <summary>行为标签 — 调度时优先匹配对应异常风险。</summary>
    public ScpBehaviorFlags SpecialtyFlags { get; init; } = ScpBehaviorFlags.None;

    /// <summary>专精异常 ID 列表 — 优先调度这些目标。</summary>
    public string[] SpecialtyScpIds { get; init; } = [];

    /// <summary>调度阈值 — 要求目标威胁等级不低于此值。</summary>
    public int MinThreatLevel { get; init; }

    /// <summary>完成收容时的额外加成。</summary>
    public float CaptureBonus { get; init; }

    /// <summary>完成回收时的额外加成。</summary>
    public float RecallBonus { get; init; }

    /// <summary>该编队最多同时出勤几支小队（默认 1）。</summary>
    public int MaxSquadsPerSite { get; init; } = 1;

    /// <summary>更偏向回收而非收容。</summary>
    public bool PreferRecall { get; init; }

    /// <summary>该编队作战时最少派出的成员数量。</summary>
    public int MinOperatives { get; init; } = 6;

    /// <summary>该编队每次支援作战最多派出的成员数量（对标 SCP Wiki）。</summary>
    public int MaxOperatives { get; init; } = 12;

    /// <summary>兼容旧代码；等与 DisplayName。</summary>
    public string Designation => DisplayName;
}
