/*
 * Immutable outcome of a build attempt: Ok sets Success and carries the placed structure plus an
 * optional warning, while Fail carries only an error message.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

/// <summary>建造结果（成功含结构实例或偷工警告）。</summary>
public readonly struct BuildResult
{
    public bool Success { get; init; }
    public string? Error { get; init; }
    public string? Warning { get; init; }
    public PlacedStructure? Structure { get; init; }

    public static BuildResult Ok(PlacedStructure s, string? warning = null) => new()
    {
        Success = true,
        Structure = s,
        Warning = warning
    };

    public static BuildResult Fail(string error) => new() { Success = false, Error = error };
}
