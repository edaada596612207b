/*
 * Stores immutable room definitions and registers them by ID. RoomDefinition is a record
 * describing a buildable room's cost, size, power, staffing, zone and appearance data.
 * RoomRegistry keeps rooms and corridors in two separate dictionaries keyed by ID. Registering an
 * ID that is already present throws, and an empty description is filled from
 * BuiltinRoomDescriptions. Entries can be removed one by one or all at once by ModId.
 * GetDefinition gives corridors a RoomDefinition-shaped view so callers can treat both kinds the
 * same way.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace FendeZa.Core.Build;

public sealed record RoomDefinition
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public string Description { get; init; } = "";
    public required string Category { get; init; }
    public int DefaultWidth { get; init; } = 1;
    public int DefaultHeight { get; init; } = 1;
    public int Cost { get; init; }
    public int BuildDurationMinutes { get; init; }
    /// <summary> 正常运行耗电（kW） </summary>
    public int PowerDraw { get; init; }
    public int StaffRequired { get; init; }
    public int MaintenanceCost { get; init; }
    public RoomTags Tags { get; init; }
    public string? UnlockTechId { get; init; }
    public int ContainmentLevel { get; init; }
    public int Capacity { get; init; }

    public SiteZone Zone { get; init; }

    public SiteFloor? RequiredFloor { get; init; }

    /// <summary>
    /// Unlike UpgradeTiers, this array has no initializer, so it is null unless the creator sets
    /// it.
    /// </summary>
    public SiteZone[] AllowedZones { get; init; }

    /// <summary>
    /// 对应的 SCP-ID（如 "173"、"066"），用于生成收容间。
    /// </summary>
    public string? AllowedScpId { get; init; }

    public int ZoneOccupancyWeight { get; init; }

    /// <summary>不出现在建造菜单中。</summary>
    public bool HiddenFromBuildMenu { get; init; }

    /// <summary> WebGL 房间块主题色（#RRGGBB） </summary>
    public string ColorHex { get; init; } = "#4A5568";

    /// <summary>
    /// 可选贴图路径（如 "Textures/giga_cafeteria.png"）。
    /// </summary>
    public string? TexturePath { get; init; }

    public string? ModId { get; init; }

    public RoomUpgradeTier[] UpgradeTiers { get; init; } = Array.Empty<RoomUpgradeTier>();

    /// <summary>每站点同类房间最多个数。</summary>
    public int MaxPerSite { get; init; }

    /// <summary>供电/电缆的摆放规则。</summary>
    public PowerPlacementRule? PowerPlacementRule { get; init; }

    public PowerGenerationKind PowerGenerationKind { get; init; }

    /// <summary>是否为走廊（Tags 含 Corridor）。</summary>
    public bool IsCorridor => Tags.HasFlag(RoomTags.Corridor);

    /// <summary>可传输市电的通路类配件（走廊、样条走廊、配电器）。</summary>
    public bool TransmitsPower =>
        Tags.HasFlag(RoomTags.Corridor) ||
        Tags.HasFlag(RoomTags.CompositeCorridor) ||
        Tags.HasFlag(RoomTags.PowerRelay);
}

public sealed class RoomRegistry
{
    private readonly Dictionary<string, RoomDefinition> _rooms = new();
    private readonly Dictionary<string, CorridorDefinition> _corridors = new();

    public IReadOnlyDictionary<string, RoomDefinition> Rooms => _rooms;
    public IReadOnlyDictionary<string, CorridorDefinition> Corridors => _corridors;

    public void RegisterRoom(RoomDefinition room)
    {
        // Duplicates are rejected rather than overwritten, so replacing a definition needs
        // UnregisterRoom first.
        if (_rooms.ContainsKey(room.Id))
            throw new InvalidOperationException($"房间 ID 已存在: {room.Id}");
        // The with expression stores a modified copy and leaves the caller's instance untouched.
        // The built-in text is used only when the definition's own description is null or empty.
        if (string.IsNullOrEmpty(room.Description) && BuiltinRoomDescriptions.TryGet(room.Id, out var desc))
            room = room with { Description = desc };
        _rooms[room.Id] = room;
    }

    public void RegisterCorridor(CorridorDefinition corridor)
    {
        if (_corridors.ContainsKey(corridor.Id))
            throw new InvalidOperationException($"走廊 ID 已存在: {corridor.Id}");
        // The same fallback as rooms applies: a corridor with an empty description gets the
        // built-in text for its ID, if one exists.
        if (string.IsNullOrEmpty(corridor.Description) && BuiltinRoomDescriptions.TryGet(corridor.Id, out var desc))
            corridor = corridor with { Description = desc };
        _corridors[corridor.Id] = corridor;
    }

    public RoomDefinition? GetRoom(string id) => _rooms.GetValueOrDefault(id);

    public CorridorDefinition? GetCorridor(string id) => _corridors.GetValueOrDefault(id);

    /// <summary>按是否为走廊查 ID，返回类房间统一视图。</summary>
    public RoomDefinition? GetDefinition(string id, bool isCorridor)
    {
        // Rooms and corridors live in separate dictionaries, so the flag picks which one to
        // search. The same ID can exist in both.
        if (!isCorridor) return GetRoom(id);
        var c = GetCorridor(id);
        // A new RoomDefinition is built on every call, so edits to the returned value never reach
        // the stored corridor.
        return c is null ? null : ToRoomLike(c);
    }
    /// <summary>按 modId 批量卸载，返回卸载数量</summary>
    public int UnregisterMod(string modId)
    {
        // Matching keys are copied into a list before removal, because removing from a Dictionary
        // while enumerating it would throw. A null modId matches every entry whose ModId is null.
        var roomsToRemove = _rooms.Where(kv => kv.Value.ModId == modId).Select(kv => kv.Key).ToList();
        foreach (var k in roomsToRemove) _rooms.Remove(k);
        var corridorsToRemove = _corridors.Where(kv => kv.Value.ModId == modId).Select(kv => kv.Key).ToList();
        foreach (var k in corridorsToRemove) _corridors.Remove(k);

        // The count covers both collections. For example, 3 rooms and 2 corridors from one mod
        // return 5.
        return roomsToRemove.Count + corridorsToRemove.Count;
    }
    /// <summary>
    /// Removing an unknown ID does nothing and reports nothing.
    /// </summary>
    public void UnregisterRoom(string id) => _rooms.Remove(id);
    public void UnregisterCorridor(string id) => _corridors.Remove(id);

    /// <summary>
    /// Only the listed fields are copied. Category is fixed and the size is 1×1. Everything else
    /// takes the record's defaults: zero for power and staff, null for zones, and an empty
    /// UpgradeTiers array.
    /// </summary>
    static RoomDefinition ToRoomLike(CorridorDefinition c) => new()
    {
        Id = c.Id,
        Name = c.Name,
        Description = c.Description,
        Category = "走廊",
        DefaultWidth = 1,
        DefaultHeight = 1,
        Cost = c.Cost,
        BuildDurationMinutes = c.BuildDurationMinutes,
        Tags = c.Tags,
        UnlockTechId = c.UnlockTechId,
        ColorHex = c.ColorHex,
        ModId = c.ModId
    };
}
