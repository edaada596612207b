/*
 * Picks display text for a declarative field, preferring an explicit locale key field over the
 * field's own value.
 */
using FendeZa.Core.Localization;

namespace FendeZa.Core.Modding.Declarative;

public static class ModLocalizedText
{
    public static string Resolve(
        LocaleRegistry registry,
        Dictionary<string, object?> doc,
        string field,
        string nameKeyField,
        string modId,
        string locale,
        string? fallback = null)
    {
        // Example: nameKeyField "name_key" with name_key: t.x resolves key t.x and falls back to
        // t.x itself; with neither field set it returns fallback or an empty string.
        if (!string.IsNullOrEmpty(nameKeyField))
        {
            var nameKey = DeclarativeDocumentParser.GetString(doc, nameKeyField);
            if (!string.IsNullOrEmpty(nameKey))
                return LocaleResolver.ResolveKey(registry, nameKey, locale, modId, fallback ?? nameKey);
        }

        var value = DeclarativeDocumentParser.GetString(doc, field);
        if (string.IsNullOrEmpty(value))
            return fallback ?? "";

        return LocaleResolver.Resolve(registry, value, locale, modId, fallback ?? value);
    }
}
