
/*
 * Builds the catalogue of built-in corridor and room types as object-initialiser data and hands
 * each one to a RoomRegistry supplied by the caller. RegisterAll is the only public entry; it runs
 * the corridor list first and the room list second, and neither list reads anything back from the
 * registry. Every entry is identified by a dotted string Id. Optional gates such as UnlockTechId,
 * RequiredFloor, AllowedZones and MaxPerSite are set only where an entry needs them, and other
 * properties keep the defaults of RoomDefinition or CorridorDefinition. The class keeps no state
 * of its own.
 */
namespace FendeZa.Core.Build;

/// <summary>
/// 内置走廊与房间定义。绝大多数是数据定义，不包含任何战斗逻辑。
/// </summary>
public static class BuiltinDefinitions
{
    /// <summary>
    /// Passes the same registry to the corridor list and then to the room list, so every corridor
    /// has been handed over before any room is. Nothing is returned or checked here. Calling it a
    /// second time hands every definition, with the same Ids, to the registry again.
    /// </summary>
    public static void RegisterAll(RoomRegistry registry)
    {
        RegisterCorridors(registry);
        RegisterRooms(registry);
    }

    /// <summary>
    /// Registers nine corridor types. Each one carries RoomTags.Corridor plus at most one further
    /// flag joined with |, so a test for Corridor alone matches all nine and the extra flag is what
    /// tells a variant apart. Build times are in minutes: 240 is 4 hours and 720 is 12 hours.
    /// </summary>
    private static void RegisterCorridors(RoomRegistry registry)
    {
        // The baseline corridor is the only corridor without an UnlockTechId, and at 500 it is
        // also the cheapest.
        registry.RegisterCorridor(new CorridorDefinition
        {
            Id = "corridor.standard",
            Name = "标准走廊",
            Cost = 500,
            BuildDurationMinutes = 240,
            Tags = RoomTags.Corridor,
            ColorHex = "#4A5568"
        });
        // The composite passage costs 1200 and takes 720 minutes, which ties the exterior shield
        // for the longest corridor build. It sets no Description, so that property keeps the
        // CorridorDefinition default.
        registry.RegisterCorridor(new CorridorDefinition
        {
            Id = "corridor.composite",
            Name = "复合通道",
            Cost = 1200,
            BuildDurationMinutes = 720,
            Tags = RoomTags.Corridor | RoomTags.CompositeCorridor,
            UnlockTechId = "tech.infrastructure",
            ColorHex = "#2D3748"
        });
        // The cable channel pairs Corridor with NonTraversable, so it still matches corridor
        // queries while carrying that extra flag. Its ColorHex is the same as the diesel plant's.
        registry.RegisterCorridor(new CorridorDefinition
        {
            Id = "corridor.powerline",
            Name = "电缆通道",
            Cost = 900,
            BuildDurationMinutes = 360,
            Tags = RoomTags.Corridor | RoomTags.NonTraversable,
            UnlockTechId = "tech.infrastructure",
            ColorHex = "#D69E2E"
        });
        // The Description spells C.A.S.S.I.E with dots, the same way as the Names of the two
        // Cassie-tagged rooms. Here it is display text only.
        registry.RegisterCorridor(new CorridorDefinition
        {
            Id = "corridor.evac.backup",
            Name = "冗余疏散廊",
            Description = "备用疏散通道；主廊被 C.A.S.S.I.E 封锁时人员寻路优先选用。",
            Cost = 1800,
            BuildDurationMinutes = 480,
            Tags = RoomTags.Corridor | RoomTags.EvacuationBackup,
            UnlockTechId = "tech.infrastructure",
            ColorHex = "#38A169"
        });
        // The bio-sealed corridor shares tech.containment as its unlock with the exterior shield
        // and with most of the containment rooms below, so that one tech id gates all of them.
        registry.RegisterCorridor(new CorridorDefinition
        {
            Id = "corridor.bio.sealed",
            Name = "生物密封走廊",
            Description = "正压密封与灭菌通道；生化/真菌收容单元邻近走廊须铺设以防交叉污染。",
            Cost = 2200,
            BuildDurationMinutes = 600,
            Tags = RoomTags.Corridor | RoomTags.BioSealedCorridor,
            UnlockTechId = "tech.containment",
            ColorHex = "#2F855A"
        });
        // This is the only definition in the class unlocked by tech.acoustic.protocol. Its colour
        // #553C9A is reused by the memetic containment unit.
        registry.RegisterCorridor(new CorridorDefinition
        {
            Id = "corridor.acoustic.damp",
            Name = "声学阻尼走廊",
            Description = "多层吸音与振动抑制；SCP-939/087/066 区域须铺设以降低声波触发突破风险。",
            Cost = 2000,
            BuildDurationMinutes = 540,
            Tags = RoomTags.Corridor | RoomTags.AcousticDampening,
            UnlockTechId = "tech.acoustic.protocol",
            ColorHex = "#553C9A"
        });
        // The escalation threshold of 2 appears only inside the Description string, so changing it
        // here changes text and not any check.
        registry.RegisterCorridor(new CorridorDefinition
        {
            Id = "corridor.throttle",
            Name = "交叉廊道节流阀",
            Description = "二级通道常闭设计；突破升级阶段 ≥2 时自动落锁阻断蔓延。",
            Cost = 1600,
            BuildDurationMinutes = 420,
            Tags = RoomTags.Corridor | RoomTags.ThrottleValve,
            UnlockTechId = "tech.infrastructure",
            ColorHex = "#744210"
        });
        // Reuses #4A5568 from the standard corridor, so the two look alike wherever only colour is
        // shown. The Id and the UtilityPipe flag are what tell them apart.
        registry.RegisterCorridor(new CorridorDefinition
        {
            Id = "corridor.utility.pipe",
            Name = "管道/电缆通道",
            Description = "通风与电缆管道；SCP-015 蔓延路径，须定期 seal 维护。",
            Cost = 1400,
            BuildDurationMinutes = 480,
            Tags = RoomTags.Corridor | RoomTags.UtilityPipe,
            UnlockTechId = "tech.infrastructure",
            ColorHex = "#4A5568"
        });
        // The most expensive corridor at 2800; it ties the composite passage for the longest build
        // at 720 minutes.
        registry.RegisterCorridor(new CorridorDefinition
        {
            Id = "corridor.exterior.shield",
            Name = "外墙电磁屏蔽",
            Description = "建筑外墙屏蔽层；SCP-1171 等须邻接部署以防「对面窗内」观察事件。",
            Cost = 2800,
            BuildDurationMinutes = 720,
            Tags = RoomTags.Corridor | RoomTags.ExteriorShield,
            UnlockTechId = "tech.containment",
            ColorHex = "#718096"
        });
    }

    /// <summary>
    /// Registers rooms in source order, starting with the power relay; the section comments only
    /// group entries for readers. Category is a free display string that does not have to match
    /// Zone: the groundwater well has Category 后勤 but Zone HeavyContainment. PowerDraw sign splits
    /// the list: every PowerSource entry is negative, the relay is -5, the vertical bus is 0, and
    /// every other room is positive.
    /// </summary>
    private static void RegisterRooms(RoomRegistry registry)
    {
        // ── 后勤、生产、科研、保障 ──

        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.power.relay",
            Name = "电力中继",
            Category = "基础设施",
            DefaultWidth = 1,
            DefaultHeight = 1,
            Cost = 3000,
            BuildDurationMinutes = 480,
            PowerDraw = -5,
            Tags = RoomTags.PowerRelay,
            Zone = SiteZone.Support,
            ColorHex = "#ECC94B"
        });

        // The vertical bus carries PowerRelay plus VerticalPowerLink with a PowerDraw of 0, so it
        // adds nothing to a sum of draws. At 6000 it costs twice as much as the plain relay.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.power.vertical.bus",
            Name = "输电竖井",
            Category = "基础设施",
            DefaultWidth = 1,
            DefaultHeight = 1,
            Cost = 6000,
            BuildDurationMinutes = 720,
            PowerDraw = 0,
            Tags = RoomTags.PowerRelay | RoomTags.VerticalPowerLink,
            Zone = SiteZone.Support,
            ColorHex = "#B7791F"
        });

        // ── 收容区 ──

        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.containment.light",
            Name = "轻收容室（旧版）",
            Category = "收容",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 15000,
            BuildDurationMinutes = 2160,
            PowerDraw = 20,
            StaffRequired = 1,
            MaintenanceCost = 500,
            Tags = RoomTags.Containment,
            ContainmentLevel = 1,
            Capacity = 1,
            Zone = SiteZone.LightContainment,
            HiddenFromBuildMenu = true,
            ColorHex = "#48BB78"
        });

        // The heavy legacy room is still registered but, like the light and Keter legacy rooms
        // next to it, it is flagged HiddenFromBuildMenu. Across these three rooms ContainmentLevel
        // goes 1, 3, 4 and the footprint goes 2x2, 3x3, 4x4, while Capacity stays 1.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.containment.heavy",
            Name = "重收容室（旧版）",
            Category = "收容",
            DefaultWidth = 3,
            DefaultHeight = 3,
            Cost = 45000,
            BuildDurationMinutes = 4320,
            PowerDraw = 50,
            StaffRequired = 2,
            MaintenanceCost = 1500,
            Tags = RoomTags.Containment,
            ContainmentLevel = 3,
            Capacity = 1,
            Zone = SiteZone.HeavyContainment,
            UnlockTechId = "tech.containment",
            HiddenFromBuildMenu = true,
            ColorHex = "#276749"
        });

        // The Keter legacy room's 5760 minutes is four days, the same as the memetic unit. Of the
        // three legacy rooms, only the light one has no UnlockTechId.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.containment.keter",
            Name = "Keter 收容室（旧版）",
            Category = "收容",
            DefaultWidth = 4,
            DefaultHeight = 4,
            Cost = 65000,
            BuildDurationMinutes = 5760,
            PowerDraw = 65,
            StaffRequired = 3,
            MaintenanceCost = 2200,
            Tags = RoomTags.Containment,
            ContainmentLevel = 4,
            Capacity = 1,
            Zone = SiteZone.HeavyContainment,
            UnlockTechId = "tech.containment",
            HiddenFromBuildMenu = true,
            ColorHex = "#22543D"
        });

        // The memetic unit is the first room with AllowedZones. Wherever AllowedZones is set in
        // this class, Zone is one of its members; here Zone is HeavyContainment out of Heavy and
        // Light.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.containment.memetic",
            Name = "模因隔离收容单元",
            Category = "重收容区",
            DefaultWidth = 3,
            DefaultHeight = 3,
            Cost = 72000,
            BuildDurationMinutes = 5760,
            PowerDraw = 55,
            StaffRequired = 2,
            MaintenanceCost = 2400,
            Tags = RoomTags.Containment | RoomTags.MemeticContainment,
            ContainmentLevel = 3,
            Capacity = 1,
            Zone = SiteZone.HeavyContainment,
            AllowedZones = new[] { SiteZone.HeavyContainment, SiteZone.LightContainment },
            UnlockTechId = "tech.containment",
            ColorHex = "#553C9A"
        });

        // The two temporary rooms share the Name 临时收容间 and differ by Id, Category and zone. The
        // LCZ room allows only LightContainment, costs 12000 and builds in 2160 minutes (1.5
        // days). The HCZ room below costs 15000 and takes 2880 minutes (2 days). Name alone cannot
        // identify either room.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.containment.temp.lcz",
            Name = "临时收容间",
            Category = "轻收容区",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 12000,
            BuildDurationMinutes = 2160,
            PowerDraw = 25,
            StaffRequired = 1,
            MaintenanceCost = 350,
            Tags = RoomTags.Containment | RoomTags.TemporaryContainment,
            ContainmentLevel = 1,
            Capacity = 1,
            Zone = SiteZone.LightContainment,
            AllowedZones = new[] { SiteZone.LightContainment },
            UnlockTechId = "tech.containment",
            ColorHex = "#D69E2E"
        });

        // A heavy-zone twin of the room above: its single-element AllowedZones confines it to
        // HeavyContainment. It draws 30 against 25 and costs 450 in maintenance against 350.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.containment.temp.hcz",
            Name = "临时收容间",
            Category = "重收容区",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 15000,
            BuildDurationMinutes = 2880,
            PowerDraw = 30,
            StaffRequired = 1,
            MaintenanceCost = 450,
            Tags = RoomTags.Containment | RoomTags.TemporaryContainment,
            ContainmentLevel = 1,
            Capacity = 1,
            Zone = SiteZone.HeavyContainment,
            AllowedZones = new[] { SiteZone.HeavyContainment },
            UnlockTechId = "tech.containment",
            ColorHex = "#C05621"
        });

        // The Id sits under room.containment, but the only tag is Research, so queries on the
        // Containment tag do not return this room. It is 2 wide by 1 high.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.containment.observation",
            Name = "观察室",
            Category = "科研",
            DefaultWidth = 2,
            DefaultHeight = 1,
            Cost = 8000,
            BuildDurationMinutes = 1440,
            PowerDraw = 15,
            StaffRequired = 1,
            MaintenanceCost = 300,
            Tags = RoomTags.Research,
            Zone = SiteZone.LightContainment,
            ColorHex = "#68D391"
        });

        // The cheapest room in the class at 1200, with the smallest positive draw of 2 and no
        // StaffRequired set.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.construction.shed",
            Name = "施工隔离工棚",
            Category = "后勤",
            DefaultWidth = 1,
            DefaultHeight = 1,
            Cost = 1200,
            BuildDurationMinutes = 360,
            PowerDraw = 2,
            MaintenanceCost = 50,
            Tags = RoomTags.ConstructionShed,
            Zone = SiteZone.Support,
            UnlockTechId = "tech.infrastructure",
            ColorHex = "#DD6B20"
        });

        // The only definition unlocked by tech.groundwater.monitoring.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.utility.monitoring.well",
            Name = "地下水位监测井",
            Category = "后勤",
            DefaultWidth = 1,
            DefaultHeight = 1,
            Cost = 8000,
            BuildDurationMinutes = 480,
            PowerDraw = 5,
            StaffRequired = 1,
            MaintenanceCost = 120,
            Tags = RoomTags.GroundwaterMonitoring,
            Zone = SiteZone.HeavyContainment,
            UnlockTechId = "tech.groundwater.monitoring",
            ColorHex = "#3182CE"
        });

        // The staff dormitory holds Capacity 4 on a 2x2 footprint; the D-class dormitory below
        // holds 8 on 3x2.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.housing.dorm",
            Name = "员工宿舍",
            Category = "后勤",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 6000,
            BuildDurationMinutes = 720,
            PowerDraw = 10,
            MaintenanceCost = 200,
            Tags = RoomTags.Housing,
            Capacity = 4,
            Zone = SiteZone.Support,
            ColorHex = "#63B3ED"
        });

        // Cheaper than the staff dormitory to build (4000 against 6000) and to maintain (100
        // against 200), while holding twice the Capacity.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.housing.dclass",
            Name = "D级人员宿舍",
            Category = "后勤",
            DefaultWidth = 3,
            DefaultHeight = 2,
            Cost = 4000,
            BuildDurationMinutes = 720,
            PowerDraw = 8,
            MaintenanceCost = 100,
            Tags = RoomTags.Housing,
            Capacity = 8,
            Zone = SiteZone.Support,
            ColorHex = "#FC8181"
        });

        // At 20, the canteen has the largest Capacity in the class.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.food.canteen",
            Name = "食堂",
            Category = "后勤",
            DefaultWidth = 3,
            DefaultHeight = 2,
            Cost = 10000,
            BuildDurationMinutes = 1440,
            PowerDraw = 25,
            StaffRequired = 2,
            MaintenanceCost = 400,
            Tags = RoomTags.Food,
            Capacity = 20,
            Zone = SiteZone.Support,
            ColorHex = "#F6AD55"
        });

        // The clinic is the first room with UpgradeTiers. RoomUpgradeTier takes positional
        // arguments, so each number's meaning follows that constructor's parameter order, and
        // reordering them changes which value lands where.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.medical.clinic",
            Name = "医务室",
            Category = "后勤",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 12000,
            BuildDurationMinutes = 1440,
            PowerDraw = 20,
            StaffRequired = 2,
            MaintenanceCost = 500,
            Tags = RoomTags.Medical,
            Capacity = 6,
            Zone = SiteZone.Support,
            UnlockTechId = "tech.medical",
            ColorHex = "#F687B3",
            UpgradeTiers = new[]
            {
                new RoomUpgradeTier(3, 2, 15000, 4320, 10, 200, 1)
            }
        });

        // The warehouse's tier passes 0 in the fifth and seventh positions, where the clinic's
        // tier has 10 and 1.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.storage.warehouse",
            Name = "仓储室",
            Category = "后勤",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 7000,
            BuildDurationMinutes = 720,
            PowerDraw = 5,
            MaintenanceCost = 150,
            Tags = RoomTags.Storage,
            Zone = SiteZone.Support,
            ColorHex = "#A0AEC0",
            UpgradeTiers = new[]
            {
                new RoomUpgradeTier(3, 3, 8000, 2880, 0, 100, 0)
            }
        });

        // Shares the Storage tag with the warehouse, but it is 1x1 and has no upgrade tier. Its
        // colour is not reused by any other entry.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.storage.hazard",
            Name = "有害废物存储间",
            Category = "后勤",
            DefaultWidth = 1,
            DefaultHeight = 1,
            Cost = 12000,
            BuildDurationMinutes = 1440,
            PowerDraw = 8,
            MaintenanceCost = 200,
            Tags = RoomTags.Storage,
            Zone = SiteZone.Support,
            ColorHex = "#9B2C2C"
        });

        // The diesel plant is the only PowerSource with no UnlockTechId, MaxPerSite, RequiredFloor
        // or placement rule. Its tier passes -30 in the fifth position, where the tiers of
        // consuming rooms pass zero or positive numbers.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.power.diesel",
            Name = "柴油发电站",
            Category = "生产",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 20000,
            BuildDurationMinutes = 2880,
            PowerDraw = -80,
            StaffRequired = 1,
            MaintenanceCost = 800,
            Tags = RoomTags.PowerSource,
            Zone = SiteZone.Administrative,
            ColorHex = "#D69E2E",
            UpgradeTiers = new[]
            {
                new RoomUpgradeTier(3, 3, 18000, 5760, -30, 200, 0)
            }
        });

        // The only entry with a PowerPlacementRule. With PowerDraw -45 and a cap of 2 per site,
        // two hydro plants give 90, and the tier puts -20 in the same slot as the diesel tier's
        // -30.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.power.hydro",
            Name = "水力发电站",
            Category = "生产",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 22000,
            BuildDurationMinutes = 2880,
            PowerDraw = -45,
            StaffRequired = 1,
            MaintenanceCost = 500,
            Tags = RoomTags.PowerSource,
            Zone = SiteZone.Support,
            PowerPlacementRule = PowerPlacementRule.AdjacentWaterOrRiver,
            UnlockTechId = "tech.power.hydro",
            MaxPerSite = 2,
            ColorHex = "#4299E1",
            UpgradeTiers = new[]
            {
                new RoomUpgradeTier(3, 2, 16000, 5760, -20, 200, 1)
            }
        });

        // Needs SiteFloor.Deep, as does the Cassie backup node. At -55 with a cap of 2, two
        // geothermal plants give 110, against 1200 for the single nuclear plant.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.power.geothermal",
            Name = "地热发电站",
            Category = "生产",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 25000,
            BuildDurationMinutes = 3600,
            PowerDraw = -55,
            StaffRequired = 1,
            MaintenanceCost = 600,
            Tags = RoomTags.PowerSource,
            Zone = SiteZone.Support,
            RequiredFloor = SiteFloor.Deep,
            UnlockTechId = "tech.power.geothermal",
            MaxPerSite = 2,
            ColorHex = "#E53E3E"
        });

        // A PowerDraw of -1200 is fifteen times the diesel plant's -80. The cost of 280000, the
        // 12960 minutes (nine days), the staff of 6 and the maintenance of 8000 are each the
        // highest in the class. AllowedZones also admits Support besides the default
        // Administrative.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.power.nuclear",
            Name = "核电站",
            Category = "生产",
            DefaultWidth = 4,
            DefaultHeight = 4,
            Cost = 280000,
            BuildDurationMinutes = 12960,
            PowerDraw = -1200,
            StaffRequired = 6,
            MaintenanceCost = 8000,
            Tags = RoomTags.PowerSource,
            Zone = SiteZone.Administrative,
            RequiredFloor = SiteFloor.Middle,
            AllowedZones = new[] { SiteZone.Administrative, SiteZone.Support },
            UnlockTechId = "tech.power.nuclear",
            MaxPerSite = 1,
            ColorHex = "#9F7AEA"
        });

        // The only room tagged IndependentPowerSource. It sets no StaffRequired, and its cap of 3
        // means at most 75 from micro reactors.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.power.micro",
            Name = "实验性微堆",
            Category = "生产",
            DefaultWidth = 1,
            DefaultHeight = 1,
            Cost = 15000,
            BuildDurationMinutes = 1440,
            PowerDraw = -25,
            MaintenanceCost = 400,
            Tags = RoomTags.PowerSource | RoomTags.IndependentPowerSource,
            Zone = SiteZone.Support,
            UnlockTechId = "tech.power.micro",
            MaxPerSite = 3,
            ColorHex = "#48BB78"
        });

        // Tagged Production and drawing 30. Its unlock, tech.infrastructure, is shared with most
        // corridors and with the construction shed.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.utility.water",
            Name = "水处理厂",
            Category = "生产",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 15000,
            BuildDurationMinutes = 2160,
            PowerDraw = 30,
            StaffRequired = 1,
            MaintenanceCost = 400,
            Tags = RoomTags.Production,
            Zone = SiteZone.Support,
            UnlockTechId = "tech.infrastructure",
            ColorHex = "#4299E1",
            UpgradeTiers = new[]
            {
                new RoomUpgradeTier(3, 2, 12000, 4320, 10, 150, 1)
            }
        });

        // Capped at 1. Its tier is the only one that names a parameter, ResearchSpeedBonus: 0.5f,
        // after seven positional ones, so every other tier leaves that optional parameter at its
        // default.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.research.center",
            Name = "科研中心",
            Category = "科研",
            DefaultWidth = 3,
            DefaultHeight = 2,
            Cost = 45000,
            BuildDurationMinutes = 4320,
            PowerDraw = 55,
            StaffRequired = 4,
            MaintenanceCost = 1400,
            Tags = RoomTags.Research,
            Zone = SiteZone.LightContainment,
            ColorHex = "#805AD5",
            MaxPerSite = 1,
            UpgradeTiers = new[]
            {
                new RoomUpgradeTier(4, 3, 30000, 8640, 15, 400, 1, ResearchSpeedBonus: 0.5f)
            }
        });

        // Capped at 2 and without UpgradeTiers. Like the research centre it has no UnlockTechId
        // and uses Zone LightContainment.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.research.lab",
            Name = "科研实验室",
            Category = "科研",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 25000,
            BuildDurationMinutes = 2880,
            PowerDraw = 40,
            StaffRequired = 3,
            MaintenanceCost = 1000,
            Tags = RoomTags.Research,
            Zone = SiteZone.LightContainment,
            ColorHex = "#9F7AEA",
            MaxPerSite = 2
        });

        // The only room placed in the Entrance zone.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.security.post",
            Name = "安保站",
            Category = "管理",
            DefaultWidth = 2,
            DefaultHeight = 1,
            Cost = 9000,
            BuildDurationMinutes = 1440,
            PowerDraw = 15,
            StaffRequired = 2,
            MaintenanceCost = 350,
            Tags = RoomTags.Security,
            Zone = SiteZone.Entrance,
            ColorHex = "#E53E3E",
            UpgradeTiers = new[]
            {
                new RoomUpgradeTier(3, 2, 10000, 4320, 5, 150, 1)
            }
        });

        // The only room with Zone Unassigned. It adds the Checkpoint flag to Security.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.security.checkpoint",
            Name = "检查点",
            Category = "管理",
            DefaultWidth = 3,
            DefaultHeight = 1,
            Cost = 12000,
            BuildDurationMinutes = 1440,
            PowerDraw = 10,
            StaffRequired = 1,
            MaintenanceCost = 400,
            Tags = RoomTags.Security | RoomTags.Checkpoint,
            Zone = SiteZone.Unassigned,
            ColorHex = "#718096"
        });

        // Capped at 1. Its tier starts with 4 and 3, the same leading pair as the research
        // centre's tier on the same 3x2 default footprint.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.management.control",
            Name = "控制室",
            Category = "管理",
            DefaultWidth = 3,
            DefaultHeight = 2,
            Cost = 30000,
            BuildDurationMinutes = 4320,
            PowerDraw = 35,
            StaffRequired = 2,
            MaintenanceCost = 600,
            Tags = RoomTags.Management,
            Zone = SiteZone.Administrative,
            ColorHex = "#667EEA",
            MaxPerSite = 1,
            UpgradeTiers = new[]
            {
                new RoomUpgradeTier(4, 3, 20000, 5760, 10, 200, 1)
            }
        });

        // The main Cassie hub is capped at 1. Its tier's 7200 minutes is five days.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.system.cassie",
            Name = "C.A.S.S.I.E 中枢",
            Category = "管理",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 40000,
            BuildDurationMinutes = 5760,
            PowerDraw = 30,
            StaffRequired = 1,
            MaintenanceCost = 900,
            Tags = RoomTags.Management | RoomTags.Cassie,
            Zone = SiteZone.Administrative,
            ColorHex = "#38B2AC",
            MaxPerSite = 1,
            UpgradeTiers = new[]
            {
                new RoomUpgradeTier(3, 3, 25000, 7200, 15, 400, 0)
            }
        });

        // Shares both tags with the hub, so a query on the Cassie tag returns both rooms. It sets
        // StaffRequired to 0 explicitly, needs SiteFloor.Deep and tech.cassie.redundancy, and has
        // no tiers.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.system.cassie.backup",
            Name = "C.A.S.S.I.E 冗余节点",
            Category = "管理",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 28000,
            BuildDurationMinutes = 4320,
            PowerDraw = 20,
            StaffRequired = 0,
            MaintenanceCost = 600,
            Tags = RoomTags.Management | RoomTags.Cassie,
            Zone = SiteZone.Administrative,
            ColorHex = "#319795",
            MaxPerSite = 1,
            UnlockTechId = "tech.cassie.redundancy",
            RequiredFloor = SiteFloor.Deep
        });

        // The smallest and cheapest Administrative room at 2x1 and 5000, with no cap and no
        // unlock.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.management.hr",
            Name = "人事办公室",
            Category = "管理",
            DefaultWidth = 2,
            DefaultHeight = 1,
            Cost = 5000,
            BuildDurationMinutes = 720,
            PowerDraw = 10,
            StaffRequired = 1,
            MaintenanceCost = 200,
            Tags = RoomTags.Management,
            Zone = SiteZone.Administrative,
            ColorHex = "#B794F4"
        });

        // Carries both Containment and Research, so it appears in queries for either tag. Its
        // Category 研究 is a different string from the 科研 used by the other research rooms.
        // MaxPerSite 4 is the highest cap in the class.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.test.chamber",
            Name = "D 级测试间",
            Category = "研究",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 16000,
            BuildDurationMinutes = 2160,
            PowerDraw = 20,
            StaffRequired = 1,
            MaintenanceCost = 300,
            Tags = RoomTags.Containment | RoomTags.Research,
            Zone = SiteZone.HeavyContainment,
            UnlockTechId = "tech.dclass.test.protocol",
            ColorHex = "#805AD5",
            MaxPerSite = 4
        });

        // The only room tagged EthicsOffice; capped at 1.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.admin.ethics",
            Name = "伦理审查办公室",
            Category = "管理",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 18000,
            BuildDurationMinutes = 2160,
            PowerDraw = 15,
            StaffRequired = 1,
            MaintenanceCost = 350,
            Tags = RoomTags.Management | RoomTags.EthicsOffice,
            Zone = SiteZone.Administrative,
            ColorHex = "#9F7AEA",
            MaxPerSite = 1
        });

        // Combines Production with RequiresStorageAdjacency; the Storage-tagged rooms in this
        // method are the warehouse and the hazard store. A PowerDraw of 60 is second only to the
        // Keter legacy room's 65.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.production.workshop",
            Name = "生产车间",
            Category = "生产",
            DefaultWidth = 3,
            DefaultHeight = 2,
            Cost = 35000,
            BuildDurationMinutes = 2880,
            PowerDraw = 60,
            StaffRequired = 3,
            MaintenanceCost = 1200,
            Tags = RoomTags.Production | RoomTags.RequiresStorageAdjacency,
            Zone = SiteZone.Support,
            UnlockTechId = "tech.production",
            ColorHex = "#DD6B20"
        });

        // ── 机动特遣队（MTF）设施 ──

        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.mtf.barracks",
            Name = "MTF 营房",
            Category = "特遣队",
            DefaultWidth = 3,
            DefaultHeight = 2,
            Cost = 28000,
            BuildDurationMinutes = 2880,
            PowerDraw = 25,
            StaffRequired = 1,
            MaintenanceCost = 600,
            Capacity = 8,
            Tags = RoomTags.Housing | RoomTags.MtfBarracks,
            Zone = SiteZone.Support,
            UnlockTechId = "tech.mtf.program",
            ColorHex = "#2C5282",
            MaxPerSite = 2
        });

        // The training ground and the barracks above share tech.mtf.program and a cap of 2. The
        // barracks adds MtfBarracks to Housing with Capacity 8, the same as the D-class dormitory.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.mtf.training",
            Name = "训练场",
            Category = "特遣队",
            DefaultWidth = 3,
            DefaultHeight = 2,
            Cost = 32000,
            BuildDurationMinutes = 2880,
            PowerDraw = 30,
            StaffRequired = 2,
            MaintenanceCost = 700,
            Tags = RoomTags.MtfTraining,
            Zone = SiteZone.Support,
            UnlockTechId = "tech.mtf.program",
            ColorHex = "#2B6CB0",
            MaxPerSite = 2
        });

        // At 2 wide by 3 high, the range is the only room taller than it is wide. It is unlocked
        // by tech.mtf.tactics, like the command room.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.mtf.range",
            Name = "靶场",
            Category = "特遣队",
            DefaultWidth = 2,
            DefaultHeight = 3,
            Cost = 26000,
            BuildDurationMinutes = 2160,
            PowerDraw = 20,
            StaffRequired = 1,
            MaintenanceCost = 500,
            Tags = RoomTags.MtfRange,
            Zone = SiteZone.Support,
            UnlockTechId = "tech.mtf.tactics",
            ColorHex = "#3182CE",
            MaxPerSite = 2
        });

        // The last entry and the only MtfCommand room. Pairing that flag with Management puts it
        // in Management queries alongside the control room, HR, the ethics office and both Cassie
        // rooms.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.mtf.command",
            Name = "特遣队指挥室",
            Category = "特遣队",
            DefaultWidth = 2,
            DefaultHeight = 2,
            Cost = 35000,
            BuildDurationMinutes = 4320,
            PowerDraw = 35,
            StaffRequired = 2,
            MaintenanceCost = 900,
            Tags = RoomTags.Management | RoomTags.MtfCommand,
            Zone = SiteZone.Administrative,
            UnlockTechId = "tech.mtf.tactics",
            ColorHex = "#1A365D",
            MaxPerSite = 1
        });
    }
}
