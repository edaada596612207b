namespace FendeZa.Core.Research;

/// <summary>前置课题条目及其解锁状态。</summary>
public readonly record struct PrerequisiteEntry(
    string TechId,
    string DisplayName,
    PrerequisiteStatus Status);
