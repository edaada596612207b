/*
 * Holds either a table key or literal text, and a key, when present, takes priority over the
 * literal.
 */
namespace FendeZa.Core.Localization;

/// <summary>
/// 本地化引用。<see cref="Key"/> 为空且 <see cref="Literal"/> 非空时按字面值处理；
/// Key 非空时查字符串表（支持 <c>$t:key</c> 语法）。
/// </summary>
public readonly record struct LocalizedString(string? Key, string? Literal)
{
    /// <summary>
    /// default leaves both fields null, so resolving Empty returns the fallback, or "" when there
    /// is none.
    /// </summary>
    public static LocalizedString Empty { get; } = default;

    public bool HasKey => !string.IsNullOrEmpty(Key);

    public string Resolve(
        LocaleRegistry registry,
        string locale,
        string? modId,
        string? fallback = null)
    {
        if (HasKey)
            return registry.Resolve(Key!, locale, modId, fallback);
        if (!string.IsNullOrEmpty(Literal))
            return Literal!;
        return fallback ?? "";
    }
}
