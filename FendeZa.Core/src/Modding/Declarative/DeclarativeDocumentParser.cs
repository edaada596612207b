using System.Globalization;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace FendeZa.Core.Modding.Declarative;

/// <summary>
/// Reads a mod content file (YAML, or JSON, which YAML also accepts) into plain dictionaries that
/// the declarative compilers read fields from.
/// </summary>
/// <remarks>
/// Maps become string-keyed dictionaries whose keys match case-insensitively, sequences become
/// <see cref="List{T}"/> of object, and scalars stay strings (null for <c>~</c>, <c>null</c> or an
/// empty value); the typed getters convert them with the invariant culture.
/// </remarks>
public static class DeclarativeDocumentParser
{
    /// <summary>
    /// Parses the first document of one content file. Malformed YAML throws the parser's
    /// <see cref="YamlException"/>; an empty file gives an empty document, and a top level that is
    /// not a map throws.
    /// </summary>
    public static Dictionary<string, object?> ParseFile(string path)
    {
        var stream = new YamlStream();
        using (var reader = new StreamReader(path))
            stream.Load(reader);
        var root = stream.Documents.Count > 0 ? stream.Documents[0].RootNode : null;
        return (root is null ? null : ToValue(root)) switch
        {
            null => new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase),
            Dictionary<string, object?> map => map,
            _ => throw new InvalidDataException("文档顶层必须是键值映射。"),
        };
    }

    /// <summary>The field as text; null when it is missing, null, a map or a list.</summary>
    public static string? GetString(Dictionary<string, object?> doc, string key)
        => doc.TryGetValue(key, out var value) ? ScalarText(value) : null;

    /// <summary>
    /// The field as a whole number; a missing or unreadable value gives the default, and a
    /// fractional value is truncated.
    /// </summary>
    public static int GetInt(Dictionary<string, object?> doc, string key, int defaultValue)
    {
        var text = GetString(doc, key);
        if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
            return i;
        return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)
            ? (int)d
            : defaultValue;
    }

    /// <summary>The field as a number; a missing or unreadable value gives the default.</summary>
    public static double GetDouble(Dictionary<string, object?> doc, string key, double defaultValue)
        => double.TryParse(GetString(doc, key), NumberStyles.Float, CultureInfo.InvariantCulture, out var d)
            ? d
            : defaultValue;

    /// <summary>The field as true or false (any case); anything else gives the default.</summary>
    public static bool GetBool(Dictionary<string, object?> doc, string key, bool defaultValue)
        => bool.TryParse(GetString(doc, key), out var b) ? b : defaultValue;

    /// <summary>The field as a map; null when it is missing or not a map.</summary>
    public static Dictionary<string, object?>? GetDict(Dictionary<string, object?> doc, string key)
        => doc.TryGetValue(key, out var value) ? value as Dictionary<string, object?> : null;

    /// <summary>
    /// The field's items; a missing or null field gives an empty list and a single value a
    /// one-item list.
    /// </summary>
    public static List<object?> GetList(Dictionary<string, object?> doc, string key)
    {
        if (!doc.TryGetValue(key, out var value) || value is null)
            return [];
        return value as List<object?> ?? [value];
    }

    /// <summary>The field's items as text; items that are maps, lists or null are dropped.</summary>
    public static string[] GetStringList(Dictionary<string, object?> doc, string key)
        => GetList(doc, key).Select(ScalarText).OfType<string>().ToArray();

    /// <summary>The field's items that are maps, e.g. an effect list; other items are dropped.</summary>
    public static List<Dictionary<string, object?>> GetDictList(Dictionary<string, object?> doc, string key)
        => GetList(doc, key).OfType<Dictionary<string, object?>>().ToList();

    private static string? ScalarText(object? value) => value switch
    {
        string s => s,
        IConvertible c => c.ToString(CultureInfo.InvariantCulture),
        _ => null,
    };

    /// <summary>
    /// Turns a YAML node into plain values, all the way down; in a map, a later key that differs
    /// only in case replaces an earlier one.
    /// </summary>
    private static object? ToValue(YamlNode node)
    {
        switch (node)
        {
            case YamlMappingNode map:
                var dict = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
                foreach (var (k, v) in map.Children)
                    dict[(k as YamlScalarNode)?.Value ?? k.ToString()] = ToValue(v);
                return dict;
            case YamlSequenceNode seq:
                return seq.Children.Select(ToValue).ToList();
            case YamlScalarNode scalar:
                // A plain ~, null or empty value is YAML's null; quoted text is always a string.
                var isNull = scalar.Style == ScalarStyle.Plain
                             && scalar.Value is null or "" or "~" or "null" or "Null" or "NULL";
                return isNull ? null : scalar.Value;
            default:
                return null;
        }
    }
}
