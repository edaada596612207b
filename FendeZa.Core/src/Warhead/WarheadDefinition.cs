/*
 * Describes one warhead type as an immutable record, parses hex theme colors, and keeps
 * definitions in a registry indexed both by type and by id. WarheadRegistry.CreateBuiltin fills a
 * new registry through BuiltinWarheadDefinitions.RegisterAll, and the lookups return null when
 * nothing matches.
 */
using FendeZa.Core.Containment;

namespace FendeZa.Core.Warhead;

public readonly record struct WarheadThemeColor(byte R, byte G, byte B)
{
    /// <summary>
    /// The leading '#' is optional. Any length other than six characters returns the fixed fallback
    /// color, which equals Alpha's theme color. Six characters that are not hex digits make
    /// Convert.ToByte throw FormatException.
    /// </summary>
    public static WarheadThemeColor FromHex(string hex)
    {
        hex = hex.TrimStart('#');
        if (hex.Length == 6)
            return new WarheadThemeColor(
                Convert.ToByte(hex.Substring(0,2),16),
                Convert.ToByte(hex.Substring(2,2),16),
                Convert.ToByte(hex.Substring(4,2),16));
        return new WarheadThemeColor(0xC4,0x1E,0x3A);
    }
}

public sealed record WarheadDefinition
{
    public required WarheadType Type { get; init; }
    public required string Id { get; init; }
    public required string DisplayName { get; init; }
    public required string ProtocolTitle { get; init; }
    public required WarheadThemeColor ThemeColor { get; init; }
    public WarheadThemeColor? AccentColor { get; init; }
    public required int CountdownSeconds { get; init; }
    /// <summary>
    /// Rounds seconds up to whole minutes, with a floor of one. For example, 90 gives (90+59)/60 =
    /// 2, 120 gives 2, and 0 gives 0, which is then raised to 1.
    /// </summary>
    public long CountdownMinutes => Math.Max(1, (CountdownSeconds + 59) / 60);
    public required string[] TargetObjectClasses { get; init; }
    public ScpBehaviorFlags PreferredBehaviorFlags { get; init; }
    public int MinThreatLevel { get; init; }
    public int MaxThreatLevel { get; init; } = 10;
    public required WarheadDetonationScope DetonationScope { get; init; }
    public required string CassieLaunchMessage { get; init; }
    public required string BannerSubtitle { get; init; }
    public int AuditPenalty { get; init; } = 15;
    public int ExtraAuditPenalty { get; init; }
    public string SiloRoomId { get; init; } = "";
    public string SiloTechId { get; init; } = "";
}

public sealed class WarheadRegistry
{
    private readonly Dictionary<WarheadType, WarheadDefinition> _byType = new();
    private readonly Dictionary<string, WarheadDefinition> _byId = new();

    public IReadOnlyDictionary<WarheadType, WarheadDefinition> AllByType => _byType;

    /// <summary>
    /// A later definition with the same type or the same id replaces the earlier one in that map.
    /// </summary>
    public void Register(WarheadDefinition def)
    {
        _byType[def.Type] = def;
        _byId[def.Id] = def;
    }

    public WarheadDefinition? Get(WarheadType type) => _byType.TryGetValue(type, out var d) ? d : null;
    public WarheadDefinition? GetById(string id) => _byId.TryGetValue(id, out var d) ? d : null;

    /// <summary>
    /// Scans every definition in turn and returns the first whose SiloRoomId matches. If two
    /// definitions share a room id, dictionary order decides which one is returned.
    /// </summary>
    public WarheadDefinition? GetBySiloRoomId(string roomId)
    {
        foreach (var d in _byType.Values)
            if (d.SiloRoomId == roomId) return d;
        return null;
    }

    public static WarheadRegistry CreateBuiltin()
    {
        var registry = new WarheadRegistry();
        BuiltinWarheadDefinitions.RegisterAll(registry);
        return registry;
    }
}
