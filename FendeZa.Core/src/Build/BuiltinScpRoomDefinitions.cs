/*
 * Builds one dedicated containment room definition for each entry of a fixed spec table and hands
 * each one to a RoomRegistry. RegisterAll walks the table in declaration order. CreateRoom turns
 * each spec into a RoomDefinition, copying its size, cost and staffing numbers and deriving zone,
 * category, occupancy weight, unlock research node, tags and color from the SCP id, object class
 * and threat level. The static table is initialized before RegisterAll first reads it, even though
 * it is declared last.
 */
using FendeZa.Core.Containment;

namespace FendeZa.Core.Build
{
    public static class BuiltinScpRoomDefinitions
    {
        /// <summary>
        /// Each call builds new RoomDefinition objects, so a second call hands the registry another
        /// set with the same Ids; how duplicates are treated is left to RoomRegistry.RegisterRoom.
        /// </summary>
        public static void RegisterAll(RoomRegistry registry)
        {
            foreach (var spec in AllSpecs)
                registry.RegisterRoom(CreateRoom(spec));
        }

        /// <summary>
        /// Only RequiredFloor has a default, so table entries are positional and must follow this
        /// field order exactly. For example, the scp-173 entry reads as ObjectClass "Euclid",
        /// ThreatLevel 4, Width 2, Height 2, ContainmentLevel 2, Cost 18000, BuildDurationMinutes
        /// 2400, PowerDraw 22, StaffRequired 2 and MaintenanceCost 600.
        /// </summary>
        private sealed record ScpRoomSpec(
            string ScpId, string RoomName, string ObjectClass, int ThreatLevel,
            int Width, int Height, int ContainmentLevel,
            int Cost, int BuildDurationMinutes, int PowerDraw, int StaffRequired, int MaintenanceCost,
            SiteFloor? RequiredFloor = null);

        /// <summary>
        /// Maps one spec to a room that only the named SCP may occupy. Object class and threat
        /// level decide zone and occupancy weight, the SCP id decides Id, unlock tech and extra
        /// tags, and every other number is copied straight from the spec.
        /// </summary>
        private static RoomDefinition CreateRoom(ScpRoomSpec spec)
        {
            // Zone drives three later values: the category string, the color and the Zone field
            // itself.
            var zone = ScpZoneHelper.GetPreferredZone(spec.ObjectClass, spec.ThreatLevel);
            // Only HeavyContainment picks the first category string; any other zone returned by
            // the helper falls to the second string.
            var category = zone == SiteZone.HeavyContainment ? "重收容区" : "轻收容区";
            var occWeight = ScpZoneHelper.GetOccupancyWeight(spec.ObjectClass, spec.ThreatLevel);
            // The unlock requirement is a research node keyed by the SCP id, so each dedicated
            // room is gated by its own materials node.
            var unlockTech = Research.ResearchNodeIds.Materials(spec.ScpId);

            // Flags are added with |=, so an id could carry both extra flags. No id currently
            // appears in both checks below.
            var tags = RoomTags.Containment;
            // The match is an exact, case-sensitive string comparison, so the table id must be
            // spelled identically for the flag to apply.
            if (spec.ScpId == "scp-079") tags |= RoomTags.NetworkIsolatedContainment;
            // These seven ids get MemeticContainment. An id that is misspelled here or in the
            // table loses the flag without any error.
            if (spec.ScpId is "scp-140" or "scp-012" or "scp-055" or "scp-1981"
                or "scp-2521" or "scp-1425" or "scp-4000")
                tags |= RoomTags.MemeticContainment;

            // Capacity is fixed at 1 and AllowedScpId pins the room to the spec's SCP. The color
            // follows the same HeavyContainment test as the category, so the two always agree.
            return new RoomDefinition
            {
                Id = ScpZoneHelper.GetDedicatedRoomId(spec.ScpId),
                Name = spec.RoomName,
                Category = category,
                DefaultWidth = spec.Width,
                DefaultHeight = spec.Height,
                Cost = spec.Cost,
                BuildDurationMinutes = spec.BuildDurationMinutes,
                PowerDraw = spec.PowerDraw,
                StaffRequired = spec.StaffRequired,
                MaintenanceCost = spec.MaintenanceCost,
                Tags = tags,
                ContainmentLevel = spec.ContainmentLevel,
                Capacity = 1,
                Zone = zone,
                AllowedScpId = spec.ScpId,
                ZoneOccupancyWeight = occWeight,
                UnlockTechId = unlockTech,
                ColorHex = zone == SiteZone.HeavyContainment ? "#742A2A" : "#276749",
                RequiredFloor = spec.RequiredFloor
            };
        }

        /// <summary>
        /// Entries are registered in this order. Ids must stay unique, because each one becomes a
        /// room Id through GetDedicatedRoomId. As a second worked case, scp-106 gives Keter, threat
        /// 9, a 4 by 4 room, containment level 4, cost 85000, 7200 build minutes, power 70, staff 4
        /// and maintenance 3200. Only scp-2700 names RequiredFloor, setting it to SiteFloor.Deep;
        /// every other entry leaves it null.
        /// </summary>
        private static readonly ScpRoomSpec[] AllSpecs =
        {
            new("scp-173", "173 观察收容单元", "Euclid", 4, 2, 2, 2, 18000, 2400, 22, 2, 600),
            new("scp-096", "096 隔音收容间", "Euclid", 5, 3, 3, 3, 52000, 5040, 48, 3, 1800),
            new("scp-079", "079 断网机房", "Euclid", 4, 2, 2, 3, 38000, 3960, 35, 2, 1200),
            new("scp-049", "049 瘟疫医生隔离间", "Euclid", 4, 3, 2, 3, 42000, 4200, 40, 2, 1400),
            new("scp-008", "008 生化隔离库", "Euclid", 4, 2, 2, 2, 22000, 2640, 28, 2, 700),
            new("scp-999", "999 互动收容室", "Safe", 1, 2, 2, 1, 12000, 2160, 15, 1, 350),
            new("scp-131", "131 眼球伙伴区", "Safe", 1, 2, 1, 1, 10000, 2280, 12, 1, 280),
            new("scp-500", "500 药片保险库", "Safe", 1, 1, 2, 1, 18000, 2520, 10, 1, 500),
            new("scp-294", "294 饮品供应亭", "Euclid", 2, 2, 1, 1, 14000, 2280, 18, 1, 400),
            new("scp-914", "914 精炼车间", "Safe", 2, 3, 3, 2, 55000, 5400, 45, 3, 1600),
            new("scp-106", "106 腐蚀抑制坑", "Keter", 9, 4, 4, 4, 85000, 7200, 70, 4, 3200),
            new("scp-3114", "3114 人员隔离间", "Keter", 8, 4, 3, 4, 78000, 6840, 62, 4, 2800),
            new("scp-682", "682 超强化收容坑", "Keter", 10, 4, 4, 4, 95000, 7560, 75, 4, 3500),
            new("scp-076", "076 石棺收容室", "Keter", 9, 3, 3, 4, 72000, 6480, 58, 3, 2600),
            new("scp-035", "035 密封面具柜", "Keter", 7, 2, 2, 3, 48000, 4680, 32, 2, 1500),
            new("scp-055", "055 模因收容柜", "Keter", 6, 2, 2, 3, 45000, 4440, 30, 2, 1400),
            new("scp-2521", "2521 非文字收容间", "Keter", 8, 3, 2, 3, 50000, 4800, 38, 2, 1600),
            new("scp-012", "012 乐谱封存室", "Euclid", 5, 2, 2, 2, 20000, 2520, 20, 1, 550),
            new("scp-087", "087 楼梯间封锁区", "Euclid", 6, 3, 3, 3, 58000, 5520, 42, 3, 1700),
            new("scp-939", "939 声学隔离巢穴", "Keter", 7, 4, 3, 4, 68000, 6120, 55, 3, 2200),
            new("scp-966", "966 红外监控间", "Euclid", 5, 3, 2, 3, 46000, 4560, 36, 2, 1300),
            new("scp-3199", "3199 低温繁殖抑制室", "Keter", 8, 4, 3, 4, 75000, 6720, 60, 3, 2500),
            new("scp-457", "457 阻燃温控间", "Euclid", 6, 3, 2, 3, 44000, 4320, 50, 2, 1500),
            new("scp-610", "610 真菌检疫区", "Keter", 7, 3, 3, 3, 52000, 5040, 45, 3, 1900),
            new("scp-409", "409 花岗岩晶体封存库", "Keter", 5, 3, 3, 4, 68000, 6120, 52, 3, 2400),
            new("scp-178", "178 物品保险柜间", "Euclid", 4, 2, 1, 2, 16000, 2400, 14, 1, 420),
            new("scp-066", "066 声学缓冲室", "Euclid", 3, 2, 2, 2, 17000, 2460, 18, 1, 450),
            new("scp-1981", "1981 模因录像隔离室", "Euclid", 5, 2, 2, 3, 48000, 4560, 32, 2, 1400),
            new("scp-513", "513 隔音封存柜间", "Euclid", 4, 2, 2, 2, 22000, 2880, 20, 1, 580),
            new("scp-1048", "1048 建造者熊隔离间", "Euclid", 4, 2, 2, 2, 20000, 2640, 18, 1, 520),
            new("scp-745", "745 入口区收容单元", "Euclid", 5, 3, 2, 3, 44000, 4320, 38, 2, 1300),
            new("scp-3008", "3008 折叠侧室入口", "Euclid", 5, 3, 3, 3, 56000, 5280, 42, 3, 1600),
            new("scp-015", "015 管道迷宫封存间", "Euclid", 6, 3, 3, 3, 62000, 5760, 48, 3, 1800),
            new("scp-1171", "1171 外墙窗户隔离间", "Euclid", 4, 2, 2, 2, 24000, 3000, 22, 1, 620),
            new("scp-205", "205 光隔离投影间", "Euclid", 6, 3, 2, 3, 50000, 4800, 44, 2, 1500),
            new("scp-650", "650 监控观察收容间", "Euclid", 5, 3, 2, 3, 46000, 4560, 36, 2, 1350),
            new("scp-3001", "3001 现实研究节点", "Euclid", 4, 2, 2, 2, 28000, 3120, 28, 2, 720),
            new("scp-152", "152 年鉴阅读室", "Safe", 2, 2, 2, 1, 14000, 2280, 12, 1, 380),
            new("scp-2700", "2700 深层混凝土 vault", "Euclid", 7, 4, 3, 4, 88000, 7200, 65, 4, 3400, RequiredFloor: SiteFloor.Deep),
            new("scp-1812", "1812 异常地形收容间", "Safe", 3, 2, 2, 1, 16000, 2400, 14, 1, 420),
            new("scp-2845", "2845 STORMA 仪式间", "Keter", 8, 3, 3, 4, 76000, 6840, 58, 3, 2800),
            new("scp-127", "127 武装登记库", "Euclid", 5, 2, 2, 2, 32000, 3600, 28, 2, 900),
            new("scp-140", "140 禁触书库", "Keter", 7, 2, 2, 3, 52000, 4800, 35, 2, 1500),
            new("scp-1609", "1609 覆盖收容坑", "Keter", 8, 3, 3, 4, 68000, 6120, 42, 3, 2200),
            new("scp-217", "217 发条隔离室", "Keter", 7, 3, 3, 4, 72000, 6480, 48, 3, 2400),
            new("scp-261", "261 贩卖机 alcove", "Euclid", 4, 2, 1, 2, 24000, 3000, 22, 1, 650),
            new("scp-207", "207 防水封存库", "Euclid", 4, 2, 2, 2, 26000, 3120, 20, 1, 580),
            new("scp-572", "572 高价值刀库", "Euclid", 5, 2, 2, 2, 30000, 3360, 24, 2, 720),
            new("scp-1162", "1162 镜子 vault 间", "Euclid", 4, 2, 2, 2, 28000, 3240, 22, 1, 620),
            new("scp-198", "198 附加门结构间", "Euclid", 5, 2, 2, 2, 34000, 3600, 26, 2, 780),
            new("scp-1875", "1875 象棋机隔离室", "Euclid", 5, 3, 2, 3, 48000, 4560, 32, 2, 1200),
            new("scp-220", "220 煤气灯结构廊", "Euclid", 5, 3, 2, 2, 36000, 3840, 38, 2, 900),
            new("scp-221", "221 缝管封存间", "Euclid", 6, 3, 3, 3, 58000, 5400, 44, 3, 1500),
            new("scp-109", "109 非关键存储间", "Safe", 1, 1, 2, 1, 12000, 2160, 8, 1, 320),
            new("scp-102", "102 公寓入口门厅", "Euclid", 5, 2, 2, 2, 36000, 3480, 24, 2, 840),
            new("scp-423", "423 书库焚化 alcove", "Safe", 2, 2, 2, 1, 16000, 2400, 14, 1, 420),
            new("scp-135", "135 光频隔离间", "Safe", 2, 2, 2, 1, 15000, 2280, 12, 1, 380),
            new("scp-398", "398 银器茶室", "Safe", 2, 2, 1, 1, 14000, 2220, 10, 1, 350),
            new("scp-053", "053 幼童隔离间", "Euclid", 4, 2, 2, 2, 22000, 2880, 18, 1, 520),
            new("scp-054", "054 水密生态室", "Euclid", 5, 3, 2, 3, 48000, 4560, 40, 2, 1300),
            new("scp-3002", "3002 使用者隔离室", "Euclid", 4, 2, 2, 2, 32000, 3600, 24, 2, 780),
            new("scp-1425", "1425 禁触档案库", "Keter", 7, 2, 2, 3, 54000, 5040, 36, 2, 1600),
            new("scp-001-ex", "001-EX 工厂档案库", "Safe", 2, 3, 3, 2, 42000, 4200, 28, 2, 900),
            new("scp-4000", "4000 阈限林阈", "Keter", 8, 3, 3, 4, 72000, 6480, 52, 3, 2600),
        };
    }
}
