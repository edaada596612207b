/*
 * Registers the built-in rooms for vertical transport, surface gates, surface exits and shelters.
 * RegisterAll runs four private groups, and each group builds RoomDefinition objects and hands
 * them to RoomRegistry.RegisterRoom. The fixed call order sets the order in which the ids reach
 * the registry. Every build time is in minutes, so 24 * 60 is one day. Any property an initializer
 * leaves out, such as RequiredFloor on the vertical rooms, keeps the default from RoomDefinition.
 */
namespace FendeZa.Core.Build;

public static class BuiltinSurfaceRoomDefinitions
{
    /// <summary>
    /// Runs the groups in a fixed order: vertical, gates, surface, then shelter. Each call passes
    /// the same ids to RegisterRoom again, so calling this twice on one registry repeats every id.
    /// </summary>
    public static void RegisterAll(RoomRegistry registry)
    {
        RegisterVertical(registry);
        RegisterGates(registry);
        RegisterSurface(registry);
        RegisterShelter(registry);
    }

    /// <summary>
    /// Both connectors are 1x1 Support rooms tagged VerticalConnector. The stairwell draws no power
    /// and builds in 12 * 60 = 720 minutes, half of the elevator's 1440.
    /// </summary>
    private static void RegisterVertical(RoomRegistry registry)
    {
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.vertical.elevator",
            Name = "电梯井",
            Category = "垂直交通",
            DefaultWidth = 1,
            DefaultHeight = 1,
            Cost = 8000,
            BuildDurationMinutes = 24 * 60,
            PowerDraw = 15,
            Tags = RoomTags.VerticalConnector,
            Zone = SiteZone.Support,
            ColorHex = "#718096",
        });

        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.vertical.stairwell",
            Name = "楼梯间",
            Category = "垂直交通",
            DefaultWidth = 1,
            DefaultHeight = 1,
            Cost = 3500,
            BuildDurationMinutes = 12 * 60,
            PowerDraw = 0,
            Tags = RoomTags.VerticalConnector,
            Zone = SiteZone.Support,
            ColorHex = "#4A5568",
        });
    }

    /// <summary>
    /// All four gates must be on the Surface floor, sit in the Entrance zone and carry the Gate
    /// tag. Gate A adds Evacuation, gate C adds Security and gate D adds VerticalConnector.
    /// </summary>
    private static void RegisterGates(RoomRegistry registry)
    {
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.gate.a",
            Name = "GATE A 主防护闸",
            Category = "地表设施",
            DefaultWidth = 3,
            DefaultHeight = 2,
            Cost = 25000,
            BuildDurationMinutes = 3 * 24 * 60,
            PowerDraw = 20,
            Tags = RoomTags.Gate | RoomTags.Evacuation,
            Zone = SiteZone.Entrance,
            RequiredFloor = SiteFloor.Surface,
            ColorHex = "#C53030",
        });

        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.gate.b",
            Name = "GATE B 副防护闸",
            Category = "地表设施",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 18000,
            BuildDurationMinutes = 2 * 24 * 60,
            PowerDraw = 15,
            Tags = RoomTags.Gate,
            Zone = SiteZone.Entrance,
            RequiredFloor = SiteFloor.Surface,
            ColorHex = "#9B2C2C",
        });

        // Two and a half days: 2 * 1440 + 720 = 3600 minutes.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.gate.c",
            Name = "GATE C 应急防护闸",
            Category = "地表设施",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 20000,
            BuildDurationMinutes = 2 * 24 * 60 + 12 * 60,
            PowerDraw = 18,
            Tags = RoomTags.Security | RoomTags.Gate,
            Zone = SiteZone.Entrance,
            RequiredFloor = SiteFloor.Surface,
            ColorHex = "#742A2A",
        });

        // Gate D takes 3 * 1440 + 720 = 5040 minutes, the longest of the gates. It is also the
        // only gate that acts as a vertical connector.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.gate.d",
            Name = "GATE D 深层防爆闸",
            Category = "地表设施",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 35000,
            BuildDurationMinutes = 3 * 24 * 60 + 12 * 60,
            PowerDraw = 25,
            Tags = RoomTags.VerticalConnector | RoomTags.Gate,
            Zone = SiteZone.Entrance,
            RequiredFloor = SiteFloor.Surface,
            ColorHex = "#63171B",
        });
    }

    /// <summary>
    /// Both exits are tagged Evacuation, like gate A. At 3x3 the helipad has the largest footprint
    /// registered in this class.
    /// </summary>
    private static void RegisterSurface(RoomRegistry registry)
    {
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.surface.helipad",
            Name = "停机坪",
            Category = "地表设施",
            DefaultWidth = 3,
            DefaultHeight = 3,
            Cost = 45000,
            BuildDurationMinutes = 3 * 24 * 60,
            PowerDraw = 30,
            Tags = RoomTags.Helipad | RoomTags.Evacuation,
            Zone = SiteZone.Entrance,
            RequiredFloor = SiteFloor.Surface,
            ColorHex = "#2C5282",
        });

        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.surface.evacuation",
            Name = "撤离点",
            Category = "地表设施",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 12000,
            BuildDurationMinutes = 24 * 60,
            PowerDraw = 5,
            Tags = RoomTags.Evacuation,
            Zone = SiteZone.Entrance,
            RequiredFloor = SiteFloor.Surface,
            ColorHex = "#2B6CB0",
        });
    }

    /// <summary>
    /// The shelters are the only rooms here with MaintenanceCost and AllowedZones set. The standard
    /// shelter is limited to the Administrative zone on the Middle floor.
    /// </summary>
    private static void RegisterShelter(RoomRegistry registry)
    {
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.admin.shelter",
            Name = "避难所",
            Category = "管理",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 55000,
            BuildDurationMinutes = 4 * 24 * 60,
            PowerDraw = 10,
            MaintenanceCost = 500,
            Tags = RoomTags.Management | RoomTags.Shelter,
            Zone = SiteZone.Administrative,
            RequiredFloor = SiteFloor.Middle,
            AllowedZones = new[] { SiteZone.Administrative },
            ColorHex = "#22543D",
        });

        // The deep shelter's own Zone is HeavyContainment, but its AllowedZones also lists
        // Administrative. It requires the Deep floor.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.admin.shelter.deep",
            Name = "深层避难所",
            Category = "管理",
            DefaultWidth = 3,
            DefaultHeight = 2,
            Cost = 85000,
            BuildDurationMinutes = 5 * 24 * 60,
            PowerDraw = 15,
            MaintenanceCost = 750,
            Tags = RoomTags.Management | RoomTags.Shelter,
            Zone = SiteZone.HeavyContainment,
            RequiredFloor = SiteFloor.Deep,
            AllowedZones = new[] { SiteZone.HeavyContainment, SiteZone.Administrative },
            ColorHex = "#1A4332",
        });
    }
}
