/*
 * Registers the rooms in the warhead category: one research institute, one silo for each built-in
 * warhead type and one chemical sealing array. Each silo is derived from the matching built-in
 * warhead definition. Its room id, unlock tech and color come from that definition, and its cost,
 * size and staffing are the same for every type.
 */
using FendeZa.Core.Warhead;

namespace FendeZa.Core.Build;

public static class BuiltinWarheadRoomDefinitions
{
    public static void RegisterAll(RoomRegistry registry)
    {
        // The institute is limited to one per site. Its single upgrade tier grows it from 3x2 to
        // 4x3 for 35000 over 6 * 1440 = 8640 minutes. That tier adds 15 power draw, 400
        // maintenance, one staff member and 0.25 research speed.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.warhead.institute",
            Name = "核弹研究所",
            Category = "核弹",
            DefaultWidth = 3,
            DefaultHeight = 2,
            Cost = 85000,
            BuildDurationMinutes = 5 * 24 * 60,
            PowerDraw = 45,
            StaffRequired = 3,
            MaintenanceCost = 1200,
            Tags = RoomTags.Research | RoomTags.WarheadResearch,
            Zone = SiteZone.HeavyContainment,
            RequiredFloor = SiteFloor.Middle,
            UnlockTechId = "tech.warhead.intro",
            ColorHex = "#718096",
            MaxPerSite = 1,
            UpgradeTiers = new[]
            {
                new RoomUpgradeTier(4, 3, 35000, 6 * 24 * 60, PowerDrawBonus: 15, MaintenanceBonus: 400, StaffRequiredBonus: 1, ResearchSpeedBonus: 0.25f),
            },
        });

        foreach (var type in BuiltinWarheadDefinitions.AllTypes)
        {
            // WarheadRegistry.CreateBuiltin() is called again on every pass of the loop, and its
            // result is used only to read this one type.
            var def = WarheadRegistry.CreateBuiltin().Get(type);
            var key = BuiltinWarheadDefinitions.TypeToKey(type);
            // Builds "#RRGGBB" from the theme color with two uppercase hex digits per channel, and
            // drops any alpha. For example, R=255, G=0, B=16 gives "#FF0010".
            var hex = $"#{def.ThemeColor.R:X2}{def.ThemeColor.G:X2}{def.ThemeColor.B:X2}";
            // The room name is the enum name in upper case followed by the silo suffix. Silos set
            // no MaxPerSite, unlike the institute and the array.
            registry.RegisterRoom(new RoomDefinition
            {
                Id = def.SiloRoomId,
                Name = $"{type.ToString().ToUpperInvariant()} 核弹井",
                Category = "核弹",
                DefaultWidth = 2,
                DefaultHeight = 2,
                Cost = 120000,
                BuildDurationMinutes = 6 * 24 * 60,
                PowerDraw = 25,
                StaffRequired = 1,
                MaintenanceCost = 800,
                Tags = RoomTags.WarheadSilo,
                Zone = SiteZone.HeavyContainment,
                RequiredFloor = SiteFloor.Middle,
                UnlockTechId = def.SiloTechId,
                ColorHex = hex,
                HiddenFromBuildMenu = false,
            });
        }

        // Unlike the institute, the array needs the Deep floor and carries only the
        // WarheadResearch tag, without Research. It is limited to one per site.
        registry.RegisterRoom(new RoomDefinition
        {
            Id = "room.warhead.chem_array",
            Name = "化学封存阵列",
            Category = "核弹",
            DefaultWidth = 3,
            DefaultHeight = 2,
            Cost = 65000,
            BuildDurationMinutes = 4 * 24 * 60,
            PowerDraw = 35,
            StaffRequired = 2,
            MaintenanceCost = 900,
            Tags = RoomTags.WarheadResearch,
            Zone = SiteZone.HeavyContainment,
            RequiredFloor = SiteFloor.Deep,
            UnlockTechId = "tech.warhead.chemical_seal",
            ColorHex = "#68A357",
            MaxPerSite = 1,
        });
    }
}
