/*
 * Turns declarative mod documents, which are string-keyed dictionaries read through
 * DeclarativeDocumentParser, into room, tech and containment-measure definitions, each stamped
 * with the supplying mod id. Every Parse requires an id and throws InvalidOperationException
 * without one, while most other fields fall back to defaults. RoomCompiler first resolves zone and
 * tags, then derives whether the room counts as containment, and that flag picks many of its size,
 * power, staff, upkeep and capacity fallbacks. Tag or flag strings that match no enum member are
 * dropped rather than rejected.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Localization;
using FendeZa.Core.Research;

namespace FendeZa.Core.Modding.Declarative;

public static class RoomCompiler
{
    /// <summary>
    /// Name falls back to the id and description to an empty string. When the document gives no
    /// category or color, both come from the parsed zone.
    /// </summary>
    public static RoomDefinition Parse(Dictionary<string, object> doc, string modId)
    {
        var id = DeclarativeDocumentParser.GetString(doc, "id")
                 ?? throw new InvalidOperationException("Room 缺少 id。");
        var name = DeclarativeDocumentParser.GetString(doc, "name") ?? id;

        var zoneStr = DeclarativeDocumentParser.GetString(doc, "zone");
        // A missing, blank or unrecognized zone becomes SiteZone.Unassigned, which selects the
        // catch-all category and color below.
        var zone = ParseZone(zoneStr);

        var tags = ParseRoomTags(doc);

        var containmentLevel = DeclarativeDocumentParser.GetInt(doc, "containmentLevel", 0);
        var allowedScp = DeclarativeDocumentParser.GetString(doc, "allowedScpId");

        // Any one of three signals makes a room containment: the Containment tag, a positive
        // containmentLevel, or a non-empty allowedScpId. For example, no tags and level 0 but
        // allowedScpId "SCP-x" still gives true. The fallbacks then become 2x2 size, power 20, one
        // staff, maintenance 500 and capacity 1, instead of 1x1 and zeros.
        var isContainment = tags.HasFlag(RoomTags.Containment) || containmentLevel > 0 || !string.IsNullOrEmpty(allowedScp);

        // Only the fallback arguments depend on isContainment. BuildDurationMinutes falls back to
        // 2400 and Cost to 0 for every kind of room.
        return new RoomDefinition
        {
            Id = id,
            Name = name,
            Description = DeclarativeDocumentParser.GetString(doc, "description") ?? "",
            Category = DeclarativeDocumentParser.GetString(doc, "category")
                       ?? CategoryForZone(zone, isContainment),
            DefaultWidth = DeclarativeDocumentParser.GetInt(doc, "defaultWidth", isContainment ? 2 : 1),
            DefaultHeight = DeclarativeDocumentParser.GetInt(doc, "defaultHeight", isContainment ? 2 : 1),
            Cost = DeclarativeDocumentParser.GetInt(doc, "cost", 0),
            BuildDurationMinutes = DeclarativeDocumentParser.GetInt(doc, "buildDurationMinutes", 2400),
            PowerDraw = DeclarativeDocumentParser.GetInt(doc, "powerDraw", isContainment ? 20 : 0),
            StaffRequired = DeclarativeDocumentParser.GetInt(doc, "staffRequired", isContainment ? 1 : 0),
            MaintenanceCost = DeclarativeDocumentParser.GetInt(doc, "maintenanceCost", isContainment ? 500 : 0),
            Tags = tags,
            UnlockTechId = DeclarativeDocumentParser.GetString(doc, "unlockTechId"),
            ContainmentLevel = containmentLevel,
            Capacity = DeclarativeDocumentParser.GetInt(doc, "capacity", isContainment ? 1 : 0),
            Zone = zone,
            AllowedScpId = allowedScp,
            ColorHex = DeclarativeDocumentParser.GetString(doc, "colorHex") ?? DefaultColorForZone(zone),
            TexturePath = DeclarativeDocumentParser.GetString(doc, "texturePath"),
            ModId = modId,
        };
    }

    /// <summary>
    /// Known short and long aliases are matched after trimming and upper-casing, so " hcz " becomes
    /// HeavyContainment. Any other text is tried as a SiteZone member name, ignoring case, and
    /// becomes Unassigned if that fails.
    /// </summary>
    private static SiteZone ParseZone(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return SiteZone.Unassigned;
        return value.Trim().ToUpperInvariant() switch
        {
            "LCZ" or "LIGHTCONTAINMENT" or "LIGHT" => SiteZone.LightContainment,
            "HCZ" or "HEAVYCONTAINMENT" or "HEAVY" => SiteZone.HeavyContainment,
            "ADMIN" or "ADMINISTRATIVE" => SiteZone.Administrative,
            "ENTRANCE" => SiteZone.Entrance,
            "SUPPORT" => SiteZone.Support,
            _ => Enum.TryParse<SiteZone>(value, true, out var z) ? z : SiteZone.Unassigned,
        };
    }

    /// <summary>
    /// Each list entry that names a RoomTags member, ignoring case, is ORed into the result. Null
    /// or unmatched entries are skipped, and an absent list gives RoomTags.None.
    /// </summary>
    private static RoomTags ParseRoomTags(Dictionary<string, object> doc)
    {
        var tags = RoomTags.None;
        foreach (var item in DeclarativeDocumentParser.GetList(doc, "tags"))
        {
            if (Enum.TryParse<RoomTags>(item?.ToString(), true, out var tag))
                tags |= tag;
        }
        return tags;
    }

    /// <summary>
    /// Used only when the document has no category. Any zone without its own case, including
    /// Unassigned, maps to the custom category.
    /// </summary>
    private static string CategoryForZone(SiteZone zone, bool isContainment) => zone switch
    {
        SiteZone.LightContainment => isContainment ? "轻收容区" : "轻收容区",
        SiteZone.HeavyContainment => "重收容区",
        SiteZone.Administrative => "行政办公区",
        SiteZone.Support => "后勤支援区",
        SiteZone.Entrance => "入口区",
        _ => "自定义",
    };

    /// <summary>
    /// Gives the fallback colorHex for each zone. Zones without a case share the administrative
    /// color.
    /// </summary>
    private static string DefaultColorForZone(SiteZone zone) => zone switch
    {
        SiteZone.LightContainment => "#276749",
        SiteZone.HeavyContainment => "#742A2A",
        SiteZone.Administrative => "#4A5568",
        SiteZone.Support => "#ECC94B",
        SiteZone.Entrance => "#718096",
        _ => "#4A5568",
    };
}

public static class TechCompiler
{
    /// <summary>
    /// Name falls back to the id and description to the name. The single prerequisiteId and the
    /// prerequisiteIds list are read independently, so a document may set either or both. Layout
    /// position falls back to column 0, row 0.
    /// </summary>
    public static TechDefinition Parse(Dictionary<string, object> doc, string modId)
    {
        var id = DeclarativeDocumentParser.GetString(doc, "id")
                 ?? throw new InvalidOperationException("Tech 缺少 id。");
        var name = DeclarativeDocumentParser.GetString(doc, "name") ?? id;

        return new TechDefinition
        {
            Id = id,
            Name = name,
            Description = DeclarativeDocumentParser.GetString(doc, "description") ?? name,
            ResearchCost = DeclarativeDocumentParser.GetInt(doc, "researchCost", 0),
            PrerequisiteIds = DeclarativeDocumentParser.GetStringList(doc, "prerequisiteIds"),
            PrerequisiteId = DeclarativeDocumentParser.GetString(doc, "prerequisiteId"),
            Category = DeclarativeDocumentParser.GetString(doc, "category") ?? "主要",
            UnlockRoomIds = DeclarativeDocumentParser.GetStringList(doc, "unlockRoomIds"),
            UnlockScpIds = DeclarativeDocumentParser.GetStringList(doc, "unlockScpIds"),
            LayoutColumn = DeclarativeDocumentParser.GetInt(doc, "layoutColumn", 0),
            LayoutRow = DeclarativeDocumentParser.GetInt(doc, "layoutRow", 0),
            ModId = modId,
        };
    }
}

public static class MeasureCompiler
{
    /// <summary>
    /// Both id and scpId are required, and the scpId error message includes the id so the failing
    /// document can be found. breachRiskMultiplier falls back to 0.35 and is read as a double, then
    /// narrowed to float.
    /// </summary>
    public static ContainmentMeasureDefinition Parse(Dictionary<string, object> doc, string modId)
    {
        var id = DeclarativeDocumentParser.GetString(doc, "id")
                 ?? throw new InvalidOperationException("ContainmentMeasure 缺少 id。");
        var scpId = DeclarativeDocumentParser.GetString(doc, "scpId")
                    ?? throw new InvalidOperationException($"ContainmentMeasure '{id}' 缺少 scpId。");
        var name = DeclarativeDocumentParser.GetString(doc, "name") ?? id;

        return new ContainmentMeasureDefinition
        {
            Id = id,
            ScpId = scpId,
            Name = name,
            Description = DeclarativeDocumentParser.GetString(doc, "description") ?? name,
            SatisfiesFlags = ParseSatisfiesFlags(doc),
            BreachRiskMultiplier = (float)DeclarativeDocumentParser.GetDouble(doc, "breachRiskMultiplier", 0.35),
            ModId = modId,
        };
    }

    /// <summary>
    /// Works the same way as room tags: each entry naming a ScpBehaviorFlags member is ORed in, and
    /// other entries are ignored.
    /// </summary>
    private static ScpBehaviorFlags ParseSatisfiesFlags(Dictionary<string, object> doc)
    {
        var flags = ScpBehaviorFlags.None;
        foreach (var item in DeclarativeDocumentParser.GetList(doc, "satisfiesFlags"))
        {
            if (Enum.TryParse<ScpBehaviorFlags>(item?.ToString(), true, out var f))
                flags |= f;
        }
        return flags;
    }
}
