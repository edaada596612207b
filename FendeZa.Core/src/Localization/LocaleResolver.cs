/*
 * Turns a raw text value into a LocalizedString and resolves it through a LocaleRegistry. Values
 * carrying the key prefix are looked up, and any other value is shown as written.
 */
namespace FendeZa.Core.Localization;

/// <summary>解析原版与 Mod 中的本地化文本。</summary>
public static class LocaleResolver
{
    public const string KeyPrefix = "$t:";

    public static LocalizedString ParseLocalizedString(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return LocalizedString.Empty;

        // The prefix check is ordinal and case-sensitive: "$t:menu.title" gives the key
        // "menu.title", but "$T:menu.title" stays literal.
        if (value.StartsWith(KeyPrefix, StringComparison.Ordinal))
            return new LocalizedString(value[KeyPrefix.Length..], null);

        return new LocalizedString(null, value);
    }

    public static string Resolve(
        LocaleRegistry registry,
        string? value,
        string locale,
        string? modId,
        string? fallback = null)
        => ParseLocalizedString(value).Resolve(registry, locale, modId, fallback);

    public static string ResolveKey(
        LocaleRegistry registry,
        string key,
        string locale,
        string? modId,
        string? fallback = null)
        => registry.Resolve(key, locale, modId, fallback);
}
