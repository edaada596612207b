/*
 * Turns a parsed locale document into an ordinal map from key to text.
 */
using FendeZa.Core.Localization;

namespace FendeZa.Core.Modding.Declarative;

public static class LocaleCompiler
{
    public static Dictionary<string, string> ParseKeys(Dictionary<string, object?> doc)
    {
        // Keys may sit under a "keys" map or at top level; blank keys and null values are dropped,
        // and other values are stringified.
        var keysNode = DeclarativeDocumentParser.GetDict(doc, "keys") ?? doc;
        var dict = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (key, value) in keysNode)
        {
            if (string.IsNullOrWhiteSpace(key) || value == null)
                continue;
            dict[key] = value.ToString() ?? "";
        }

        return dict;
    }
}
