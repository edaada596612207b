/*
 * Stores text strings in three levels, mod id, then locale, then key, and answers lookups. A
 * lookup tries the requested mod first and otherwise searches the mods in the order they were
 * first registered. Register merges into existing tables, so a repeated key overwrites the earlier
 * value.
 */
namespace FendeZa.Core.Localization;

/// <summary>按 Mod 与语言注册的字符串表。</summary>
public sealed class LocaleRegistry
{
    /// <summary>
    /// Mod ids and keys compare by exact case, while locale names ignore case, because Register
    /// creates the middle level with OrdinalIgnoreCase.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> _entries =
        new(StringComparer.Ordinal);

    /// <summary>
    /// Only a new mod is appended, so registering a mod again keeps its original position; earlier
    /// mods win on keys they share.
    /// </summary>
    private readonly List<string> _modOrder = [];

    public void Register(string modId, string locale, Dictionary<string, string> keys)
    {
        if (!_entries.TryGetValue(modId, out var locales))
        {
            locales = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            _entries[modId] = locales;
            _modOrder.Add(modId);
        }

        if (!locales.TryGetValue(locale, out var table))
        {
            table = new Dictionary<string, string>(StringComparer.Ordinal);
            locales[locale] = table;
        }

        foreach (var (key, value) in keys)
            table[key] = value;
    }

    public void UnregisterMod(string modId)
    {
        // Drops every locale of the mod at once. Register adds each mod to the order list a single
        // time, so one Remove clears it.
        _entries.Remove(modId);
        _modOrder.Remove(modId);
    }

    public void Clear()
    {
        _entries.Clear();
        _modOrder.Clear();
    }

    public bool TryGet(string modId, string locale, string key, out string value)
    {
        value = null!;
        return _entries.TryGetValue(modId, out var locales) &&
               locales.TryGetValue(locale, out var table) &&
               table.TryGetValue(key, out value!);
    }

    public string Resolve(string key, string locale, string? modId = null, string? fallback = null)
    {
        if (!string.IsNullOrEmpty(modId) && TryGet(modId!, locale, key, out var exact))
            return exact;

        foreach (var ownerId in _modOrder)
        {
            if (TryGet(ownerId, locale, key, out var value))
                return value;
        }

        // When nothing matches, this returns the fallback, or the key itself when fallback is
        // null; with nothing registered, "ui.ok" resolves to "ui.ok".
        return fallback ?? key;
    }
}
