/*
 * Keeps a fixed, case-insensitive table of insignia definitions and resolves any id to one of
 * them. A null, blank or unknown id falls back to the standard entry, so callers always receive a
 * definition. Display names and mail flavor text are read through that lookup, and the mail header
 * pairs a squad designation with the resolved display name.
 */
namespace FendeZa.Core.Mtf;

public static class MtfInsigniaRegistry
{
    public const string DefaultId = "foundation.standard";

    private static readonly Dictionary<string, MtfInsigniaDefinition> Definitions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["foundation.standard"] = new("foundation.standard", "基金会标准", "标准基金会盾形标识", "foundation"),
        ["nine.tailed.fox"] = new("nine.tailed.fox", "九尾狐", "Epsilon-11 九尾狐特遣队纹章", "fox"),
        ["hammer.down"] = new("hammer.down", "落锤", "Nu-7 Hammer Down 打击标识", "hammer"),
        ["see.no.evil"] = new("see.no.evil", "非礼勿视", "Eta-10 See No Evil 模因防护章", "eye"),
        ["deep.feeders"] = new("deep.feeders", "深潜者", "Deep Feeders 深海行动章", "deep"),
        ["last.resort"] = new("last.resort", "最后手段", "Last Resort 终局响应章", "resort"),
        ["city.slickers"] = new("city.slickers", "城市客", "City Slickers 都市渗透章", "city"),
        ["custom.stripe"] = new("custom.stripe", "自定义条纹", "站点主管核准的定制条纹章", "stripe")
    };

    /// <summary>
    /// Builds a new list sorted by id on every access, so the order does not depend on dictionary
    /// enumeration.
    /// </summary>
    public static IReadOnlyList<MtfInsigniaDefinition> All => Definitions.Values.OrderBy(d => d.Id).ToList();

    /// <summary>
    /// Blank and unknown ids share one fallback path, so a stale or mistyped id displays as the
    /// standard insignia rather than failing.
    /// </summary>
    public static MtfInsigniaDefinition Get(string? id)
    {
        if (string.IsNullOrWhiteSpace(id) || !Definitions.TryGetValue(id, out var def))
            return Definitions[DefaultId];
        return def;
    }

    public static string GetDisplayName(string? id) => Get(id).DisplayName;

    public static string GetMailFlavor(string? id) => Get(id).MailFlavor;

    public static string FormatMailHeader(string designation, string? insigniaId) =>
        $"执行单位：{designation} · insignia：{GetDisplayName(insigniaId)}";
}

public sealed record MtfInsigniaDefinition(
    string Id,
    string DisplayName,
    string MailFlavor,
    string ThemeKey
);
