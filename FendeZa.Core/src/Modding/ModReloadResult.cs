/*
 * Reports the outcome of one mod's declarative hot reload. Both factories build failure results
 * with no duration or reloaded kinds.
 */
namespace FendeZa.Core.Modding;

/// <summary>单个模组声明式内容热重载结果。</summary>
public sealed class ModReloadResult
{
    public required string ModId { get; init; }
    public bool Success { get; init; }
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();
    public IReadOnlyList<Declarative.ModContentKind> ReloadedKinds { get; init; } = Array.Empty<Declarative.ModContentKind>();
    public long DurationMs { get; set; }
    public string? Message { get; init; }

    public static ModReloadResult NotLoaded(string modId) => new()
    {
        ModId = modId,
        Success = false,
        Message = $"模组 '{modId}' 未加载。",
    };

    /// <summary>
    /// A null errors argument becomes an empty array, so Errors is never null in results built
    /// here.
    /// </summary>
    public static ModReloadResult Failed(string modId, string message, IReadOnlyList<string>? errors = null) => new()
    {
        ModId = modId,
        Success = false,
        Message = message,
        Errors = errors ?? Array.Empty<string>(),
    };
}
