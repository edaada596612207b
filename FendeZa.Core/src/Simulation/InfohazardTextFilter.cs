/*
 * Rewrites display text under several in-game conditions. Two regex filters either mask matches
 * with fixed glyphs or replace them with a phrase from a rotating pool, and matching checks report
 * whether text still contains a hit. The 055 helpers degrade a description or a name according to
 * an integer clearness level. The 2521 and 4000 filters return text unchanged when it is empty or
 * when their flag is false, and return an empty string for null. All members are static, so any
 * record of recently used epithets is kept by callers as a list of hashes.
 */
using System.Text.RegularExpressions;

namespace FendeZa.Core.Simulation;

public static partial class InfohazardTextFilter
{
    private const string Redacted2521 = "●●●●";
    private const string Symbol2521 = "▣";
    private static readonly string[] Epithet4000Pool =
    [
        "林中没有名字之处",
        "诸名失落之森",
        "序数外域树海",
        "称谓禁绝的侧室",
        "花色描述所及的林间",
        "不可直呼的阈限之地",
        "命名危害笼罩的林阈",
        "Eshu 规程所指的异维林间",
        "每次皆须换说的树海",
        "档案仅以描述指涉的林间",
        "Protocol 所守护的无名林域",
        "轮换指称下的异维森林",
    ];
    /// <summary>
    /// Matching ignores case. The first alternative makes an optional scp prefix, with one space or
    /// hyphen, part of the matched span, so a prefixed mention becomes one mask rather than the
    /// prefix followed by a mask.
    /// </summary>
    [GeneratedRegex(@"(?i)scp[\s\-]?2521|(?i)2521", RegexOptions.CultureInvariant)]
    private static partial Regex Pattern2521();

    /// <summary>
    /// Matches the number with or without the same prefix, the word taboo anywhere (there are no
    /// word boundaries, so inside longer words too), or any of three fixed phrases.
    /// </summary>
    [GeneratedRegex(@"(?i)scp[\s\-]?4000|(?i)4000|(?i)taboo|禁忌森林|命名禁忌|阈限林阈", RegexOptions.CultureInvariant)]
    private static partial Regex Pattern4000Forbidden();

    public static string Filter2521(string? text, bool containedOnSite)
    {
        if (string.IsNullOrEmpty(text) || !containedOnSite)
            return text ?? "";
        // Every match, including its prefix, becomes the four-glyph mask. Filter2521Symbol differs
        // only in using the single-glyph symbol.
        return Pattern2521().Replace(text, Redacted2521);
    }

    public static string Filter2521Symbol(string? text, bool containedOnSite)
    {
        if (string.IsNullOrEmpty(text) || !containedOnSite)
            return text ?? "";
        return Pattern2521().Replace(text, Symbol2521);
    }

    public static bool Contains2521Violation(string? text)
    {
        if (string.IsNullOrEmpty(text))
            return false;
        return Pattern2521().IsMatch(text);
    }

    public static string GetRotatingEpithet(int index)
    {
        // Taking the absolute value lets negative counters map into the pool. For example, index
        // -13 gives 13, and 13 % 12 = 1 selects the second phrase; index 12 wraps back to the
        // first.
        int absIndex = Math.Abs(index);
        return Epithet4000Pool[absIndex % Epithet4000Pool.Length];
    }

    public static string Filter4000(string? text, bool active, int epithetIndex)
    {
        if (string.IsNullOrEmpty(text) || !active)
            return text ?? "";
        // One epithet is picked per call, so every match in the same text gets the same phrase.
        // Callers rotate by varying epithetIndex between calls.
        string epithet = GetRotatingEpithet(epithetIndex);
        return Pattern4000Forbidden().Replace(text, epithet);
    }

    public static bool Contains4000ForbiddenTerm(string? text)
    {
        if (string.IsNullOrEmpty(text))
            return false;
        return Pattern4000Forbidden().IsMatch(text);
    }

    public static bool Contains4000RepeatedEpithet(string? text, IReadOnlyList<int> recentHashes)
    {
        // Returns true when an epithet found in the text already appears at least twice in
        // recentHashes. With fewer than two recorded hashes that count can never be reached, so
        // the method exits early.
        if (string.IsNullOrEmpty(text) || recentHashes.Count < 2)
            return false;
        foreach (string epithet in Epithet4000Pool)
        {
            // The ordinal substring test counts an epithet only when it appears verbatim.
            if (!text.Contains(epithet, StringComparison.Ordinal))
                continue;
            // This is the same ordinal hash as GetEpithetHash, so the counts line up only if the
            // recorded hashes come from that method.
            int hash = epithet.GetHashCode(StringComparison.Ordinal);
            int count = recentHashes.Count(h => h == hash);
            if (count >= 2)
                return true;
        }
        return false;
    }

    public static int GetEpithetHash(string epithet) =>
        epithet.GetHashCode(StringComparison.Ordinal);

    public static string Filter055Description(string? text, int clearness)
    {
        if (string.IsNullOrEmpty(text))
            return "你记得我们收容了它。你记得我们建了收容室。你只记得这些。";

        // Clearness 2 or more shows the full text. Clearness 1 keeps roughly the first 45 percent
        // and appends a fading note. Clearness 0 or below replaces the text with a fixed memory
        // line.
        return clearness switch
        {
            >= 2 => text,
            1 => TruncateMiddle(text, 0.45f) + " ……（细节正在从记忆中流失）",
            _ => "你记得我们收容了它。你记得我们建了收容室。你记得我们派了人员。你只记得这些。",
        };
    }

    public static string Filter055Name(string name, int clearness) =>
        clearness >= 2 ? name : "SCP-???";

    /// <summary>
    /// Keeps only a prefix. Text of 12 chars or fewer keeps at most 6 (a 5-char text keeps all 5).
    /// Longer text keeps the larger of 6 and length × ratio, for example 40 × 0.45 = 18 chars, and
    /// an ellipsis always follows.
    /// </summary>
    private static string TruncateMiddle(string text, float keepRatio)
    {
        if (text.Length <= 12)
            return text[..Math.Min(6, text.Length)] + "……";
        int keep = Math.Max(6, (int)(text.Length * keepRatio));
        return text[..keep] + "……";
    }
}
