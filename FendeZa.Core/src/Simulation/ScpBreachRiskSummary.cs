/*
 * Builds an ordered list of labelled risk lines for one room holding a given SCP, each flagged as
 * met or unmet, by querying containment, zone, staffing and SCP-specific systems against the
 * current world state. GetForRoom runs its checks in a fixed sequence and passes its one list to
 * the private Append helpers, so the order of lines follows the order of those calls. A room
 * without power returns a single line and skips every other check. The class keeps no state of its
 * own: each call reads the world again and fills a new list.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class ScpBreachRiskSummary
{
    /// <summary>
    /// Satisfied is false for a condition that is not met. Some lines (base escape, the text bans,
    /// the deployed-measures line) are hard-coded to true and only inform.
    /// </summary>
    public sealed record RiskLine(string Label, string Detail, bool Satisfied);

    public static IReadOnlyList<RiskLine> GetForRoom(
        GameWorld world,
        PlacedStructure room,
        ScpDefinition scp)
    {
        var lines = new List<RiskLine>();

        // Power is checked before everything else: an unpowered room returns this single line, so
        // zone, staffing and SCP-specific lines never appear until power is restored.
        if (!room.Powered)
        {
            lines.Add(new RiskLine("电力", "断电将立即触发收容失效", false));
            return lines;
        }

        // The definition lookup may return null, and both containment-level blocks below test for
        // that. With no definition, neither the temporary-containment lines nor the level-mismatch
        // line is added.
        var roomDef = world.RoomRegistry.GetRoom(room.DefinitionId);
        // A temporary room only gets these lines once an expiry minute above zero is set; zero or
        // less skips the timer and degradation lines.
        if (roomDef is not null && TempContainmentHelper.IsTemporaryContainment(roomDef)
            && room.TempContainmentExpiresAtMinute > 0)
        {
            // Clamped at zero so an overdue room reads as time up, not a negative count. With
            // expiry 130 at minute 126, remaining is 4: the minutes text is shown but the line is
            // unmet, because only more than 5 minutes counts as met.
            var remaining = Math.Max(0, room.TempContainmentExpiresAtMinute - world.GameMinute);
            lines.Add(new RiskLine(
                "临时收容",
                remaining <= 0
                    ? "时限已到"
                    : $"剩余 {remaining} 分钟，超时将突破",
                remaining > 5));

            // An empty or null label means no degradation to report and adds no line. A non-empty
            // label is met only while TempDegradationLevel is below 60.
            var degradationLabel = TempContainmentDegradationSystem.GetDegradationLabel(room, world.GameMinute);
            if (!string.IsNullOrEmpty(degradationLabel))
            {
                lines.Add(new RiskLine(
                    "临时降级",
                    degradationLabel,
                    room.TempDegradationLevel < 60));
            }
        }

        // The level comparison applies only to permanent rooms, so a temporary room is never
        // flagged for a level below the SCP's requirement.
        if (roomDef is not null && !TempContainmentHelper.IsTemporaryContainment(roomDef)
            && roomDef.ContainmentLevel < scp.RequiredContainmentLevel)
        {
            lines.Add(new RiskLine(
                "收容等级",
                $"单元 Lv.{roomDef.ContainmentLevel}，要求 Lv.{scp.RequiredContainmentLevel}，随机突破风险",
                false));
        }

        var zone = TempContainmentHelper.GetRoomZone(world, room);
        // An unassigned zone produces no zone-mismatch line, but it is still passed to the density and
        // certification checks below.
        if (zone != SiteZone.Unassigned && zone != scp.PreferredZone)
        {
            lines.Add(new RiskLine(
                "收容区域",
                $"位于 {SiteZoneHelper.GetShortName(zone)}，首选 {SiteZoneHelper.GetShortName(scp.PreferredZone)}，风险上升",
                false));
        }

        // Thresholds are checked from the top: above 1.0 is over capacity, and 0.95 up to exactly
        // 1.0 is the near-review warning. The percentage is truncated, so 0.999 shows as 99%, and
        // anything below 0.95 adds no line.
        var occupancy = ZoneDensitySystem.GetOccupancyRatio(world, zone);
        if (occupancy > 1.0)
            lines.Add(new RiskLine("区域密度", $"占用 {(int)(occupancy * 100)}%，超容突破风险上升", false));
        else if (occupancy >= 0.95)
            lines.Add(new RiskLine("区域密度", $"占用 {(int)(occupancy * 100)}%，接近 O5 审查线", false));

        if (ZoneDensityHardCapSystem.IsUnderDensityReview(world, zone))
            lines.Add(new RiskLine("O5 密度审查", "审查期间禁止新收容分配", false));

        // The floor from the site is used by the certification check and by the bio-seal, acoustic
        // and groundwater coverage checks further down.
        var floor = world.Site.GetStructureFloor(room);
        // A line is added only when the sector is uncertified and its zone requires certification.
        // Zones without that requirement never produce one.
        if (!SectorCertificationSystem.IsCertified(world, floor, zone)
            && TopologyHelper.RequiresSectorCertification(zone))
        {
            lines.Add(new RiskLine("分区认证", "该分区未经基金会审计认证", false));
        }

        // These two room-type requirements come from the SCP definition. They are separate from
        // the NetworkIsolated behaviour flag handled in AppendBehaviorRisks, so a network-isolated
        // SCP can get both kinds of line.
        if (scp.RequiresMemeticRoom && !MemeticContainmentSystem.IsInMemeticRoom(world, room))
            lines.Add(new RiskLine("模因隔离", "须模因隔离收容单元", false));

        if (scp.RequiresNetworkIsolatedRoom && !NetworkIsolationSystem.IsInNetworkIsolatedRoom(world, room))
            lines.Add(new RiskLine("断网收容", "须物理断网收容单元", false));

        // Each incompatible neighbour gives its own line. The multiplier prints with at most one
        // decimal (2.0 as "2", 1.25 as "1.3"). It counts as met only at 1.2 or below, and the
        // bio-seal note is only appended text.
        foreach (var issue in ContainmentCrossContaminationSystem.GetIssuesForRoom(world, room, scp.Id))
        {
            // If the neighbour id is not in the registry, the raw id is shown instead of a name.
            var neighbor = world.ScpRegistry.Get(issue.NeighborScpId);
            lines.Add(new RiskLine(
                "交叉污染",
                $"相邻 {neighbor?.Name ?? issue.NeighborScpId} 不兼容，风险 ×{issue.Multiplier:0.#}"
                    + (issue.BufferedByBioSeal ? "（bio-seal 缓冲）" : ""),
                issue.Multiplier <= 1.2f));
        }

        // Dual-auth lines appear only when the room needs dual authorisation and the status label
        // is non-empty. The line is met while no dual-auth request is pending for this room
        // instance.
        if (DualAuthAccessSystem.RequiresDualAuth(world, room, scp))
        {
            var dualAuthLabel = DualAuthAccessSystem.GetDualAuthStatusLabel(world, room);
            if (!string.IsNullOrEmpty(dualAuthLabel))
            {
                lines.Add(new RiskLine(
                    "双人核验",
                    dualAuthLabel,
                    !DualAuthAccessSystem.HasPendingDualAuth(world, room.InstanceId)));
            }
        }

        if (scp.RequiresBioSealedAdjacency && !BioSealedCorridorSystem.HasBioSealCoverage(world, room, floor))
            lines.Add(new RiskLine("生物密封", "邻近走廊缺少生物密封层", false));

        if (scp.RequiresAcousticDampeningAdjacency && !AcousticDampeningSystem.HasAcousticCoverage(world, room, floor))
            lines.Add(new RiskLine("声学阻尼", "邻近走廊缺少声学阻尼层", false));

        if (scp.RequiresGroundwaterMonitoring && !GroundwaterMonitoringSystem.HasWellCoverage(world, room, floor))
            lines.Add(new RiskLine("地下水位", "未部署监测井，渗水/地基风险", false));

        // The helpers add their lines in this order after the room-level checks. The protocol and
        // per-SCP lines come last.
        AppendBehaviorRisks(world, room, scp, lines);
        AppendTestScheduleRisks(world, scp, lines);
        AppendTestIsolationRisks(world, scp, lines);
        AppendTestBackgroundRisks(world, scp, lines);
        AppendEntityKindRisks(scp, lines);

        // The generic escape line is only for Entity-kind SCPs with none of the specialised
        // behaviour flags. It is marked as met, as a standing notice, not a failure.
        if (!HasSpecializedContainmentRules(scp.BehaviorFlags) && scp.EntityKind == ScpEntityKind.Entity)
            lines.Add(new RiskLine("基础脱逃", "异常持续施压，低概率随机突破", true));

        // The multiplier is read before the unlock test but is only used once the protocol is
        // unlocked. At 1.39 or above the measures count as incomplete, at 0.36 or below as
        // deployed, and a value in between adds no measures line.
        var protocolMul = ContainmentMeasureHelper.GetProtocolRiskMultiplier(world, room, scp.Id);
        if (!ContainmentMeasureHelper.IsProtocolUnlocked(world, scp.Id))
            lines.Add(new RiskLine("收容规程", "未解锁正式规程，行为类风险显著升高", false));
        else if (protocolMul >= 1.39)
            lines.Add(new RiskLine("收容措施", "规程已解锁但措施未完全部署", false));
        else if (protocolMul <= 0.36)
            lines.Add(new RiskLine("收容措施", "正式措施已部署，突破风险降低", true));

        AppendWaveBRisks(world, room, scp, lines);

        return lines;
    }

    /// <summary>
    /// Adds status lines keyed to specific SCP ids. Each id has its own block, so most SCPs get
    /// nothing here, while scp-4000 can get both its naming-pressure line and, when the UI filter
    /// is active, the naming-rule line.
    /// </summary>
    private static void AppendWaveBRisks(
        GameWorld world,
        PlacedStructure room,
        ScpDefinition scp,
        List<RiskLine> lines)
    {
        // scp-055 gets a line only while Is055Contained is true. A clearness of 1 or less adds the
        // leak warning, and the line is met only from 2 upward.
        if (scp.Id == "scp-055" && Scp055MemorySystem.Is055Contained(world))
        {
            var clearness = world.Scp055Memory.Clearness;
            lines.Add(new RiskLine(
                "逆模因档案",
                $"清晰度 {Scp055MemorySystem.GetClearnessLabel(clearness)}"
                    + (clearness <= 1 ? " · 模因泄露风险上升" : ""),
                clearness >= 2));
        }

        if (scp.Id == "scp-035")
        {
            // For the id-specific blocks that use a breach multiplier, the line is met when the
            // multiplier stays at or under that block's limit: 1 for 035 and 053, 1.5 for 3199 and
            // 054.
            lines.Add(new RiskLine(
                "宿主轮换",
                Scp035HostRotationSystem.GetStatusLabel(world, room),
                Scp035HostRotationSystem.GetBreachRiskMultiplier(world, room) <= 1f));
        }

        if (scp.Id == "scp-178")
        {
            // Met while any goggles remain in logistics stock. A stock of zero makes it unmet.
            lines.Add(new RiskLine(
                "护目镜库存",
                Scp178GogglesSystem.GetStockLabel(world),
                world.Logistics.Scp178GogglesStock > 0));
        }

        if (scp.Id == "scp-3199")
        {
            lines.Add(new RiskLine(
                "卵活性监测",
                Scp3199EggScanSystem.GetStatusLabel(world, room),
                Scp3199EggScanSystem.GetBreachRiskMultiplier(world, room) <= 1.5f));
        }

        if (scp.Id == "scp-053")
        {
            lines.Add(new RiskLine(
                "成人暴露",
                Scp053ProximitySystem.GetStatusLabel(world),
                Scp053ProximitySystem.GetBreachRiskMultiplier(world, room) <= 1f));
        }

        if (scp.Id == "scp-054")
        {
            lines.Add(new RiskLine(
                "水文绑定",
                Scp054PlumbingSystem.GetStatusLabel(world),
                Scp054PlumbingSystem.GetBreachRiskMultiplier(world, room) <= 1.5f));
        }

        if (scp.Id == "scp-3002")
        {
            // Met only while 3002 is contained and LeftRoomSinceMinute is negative. Any value of
            // zero or more makes the line unmet, even while contained.
            lines.Add(new RiskLine(
                "使用者隔离",
                Scp3002WalkerSystem.GetStatusLabel(world),
                Scp3002WalkerSystem.Is3002Contained(world)
                    && world.Scp3002.LeftRoomSinceMinute < 0));
        }

        if (scp.Id == "scp-1425")
        {
            lines.Add(new RiskLine(
                "流通指数",
                Scp1425PublicationSystem.GetStatusLabel(world),
                world.Scp1425.CirculationIndex < 60f));
        }

        if (scp.Id == "scp-001-ex")
        {
            // Every feeding mode except Blessing counts as met.
            lines.Add(new RiskLine(
                "工厂轨道",
                Scp001ExFactorySystem.GetStatusLabel(world),
                world.Scp001ExFactory.FeedingMode != FactoryFeedingMode.Blessing));
        }

        if (scp.Id == "scp-4000")
        {
            lines.Add(new RiskLine(
                "命名危害",
                Scp4000NamingSystem.GetStatusLabel(world),
                world.Scp4000Naming.NomenclaturePressure < 40f));
        }

        if (scp.Id == "scp-966")
        {
            // Met only when every containment measure for this SCP in this room is active.
            lines.Add(new RiskLine(
                "睡眠剥夺区",
                Scp966SleepDeprivationSystem.GetStatusLabel(world, room),
                ContainmentMeasureHelper.AreAllMeasuresActive(world, room, scp.Id)));
        }

        if (scp.Id == "scp-066")
        {
            // With no active safe-distance record, the line is met whatever the headcount.
            // Otherwise it needs zero personnel in the danger zone.
            var eligible = Scp066SafeDistanceSystem.GetActive(world, room) is not null;
            var danger = Scp066SafeDistanceSystem.CountPersonnelInDangerZone(world, room);
            lines.Add(new RiskLine(
                "066 声学播放",
                Scp066SafeDistanceSystem.GetSafeDistanceStatusLabel(world, room),
                !eligible || danger == 0));
        }

        // The 914 approval line appears only while 914 is contained. It needs full approval and
        // output not suspended in logistics.
        if (scp.Id == "scp-914" && Scp914OutputSystem.Is914Contained(world))
        {
            lines.Add(new RiskLine(
                "914 双签审批",
                Scp914ApprovalSystem.GetApprovalStatusLabel(world),
                Scp914ApprovalSystem.IsFullyApproved(world)
                    && !world.Logistics.Scp914OutputSuspended));
        }

        // Both text-ban lines are informational, always met, and appear only while the matching
        // system asks for UI filtering and the room's SCP is that id.
        if (Scp2521TextBanSystem.ShouldFilterUi(world) && scp.Id == "scp-2521")
        {
            lines.Add(new RiskLine(
                "文字禁令",
                "全站 UI 须过滤编号描述",
                true));
        }

        if (Scp4000NamingSystem.ShouldFilterUi(world) && scp.Id == "scp-4000")
        {
            lines.Add(new RiskLine(
                "Eshu 命名",
                "禁止固定称谓，须轮换花式描述",
                true));
        }
    }

    /// <summary>
    /// Flags that already have dedicated handling. MoraleBoost counts only when Predatory is
    /// absent. Used by GetForRoom to decide whether the generic escape line applies.
    /// </summary>
    internal static bool HasSpecializedContainmentRules(ScpBehaviorFlags flags) =>
        flags.HasFlag(ScpBehaviorFlags.RequiresObservation)
        || flags.HasFlag(ScpBehaviorFlags.FaceSensitive)
        || flags.HasFlag(ScpBehaviorFlags.NetworkIsolated)
        || flags.HasFlag(ScpBehaviorFlags.CorrosiveHazard)
        || flags.HasFlag(ScpBehaviorFlags.IdentityTheftRisk)
        || flags.HasFlag(ScpBehaviorFlags.AggressiveEntity)
        || flags.HasFlag(ScpBehaviorFlags.FireHazard)
        || flags.HasFlag(ScpBehaviorFlags.CrystallizationRisk)
        || (flags.HasFlag(ScpBehaviorFlags.MoraleBoost)
            && !flags.HasFlag(ScpBehaviorFlags.Predatory));

    /// <summary>
    /// One block per behaviour flag, checked on their own, so an SCP with several flags gets a
    /// line, or lines, for each in the order shown.
    /// </summary>
    private static void AppendBehaviorRisks(
        GameWorld world,
        PlacedStructure room,
        ScpDefinition scp,
        List<RiskLine> lines)
    {
        var flags = scp.BehaviorFlags;

        if (flags.HasFlag(ScpBehaviorFlags.RequiresObservation))
        {
            var satisfied = ContainmentMeasureHelper.GetSatisfiedFlags(world, room, scp.Id);
            // If the observation measure already satisfies the flag, one met line replaces the
            // observation-room and rotation lines.
            if (satisfied.HasFlag(ScpBehaviorFlags.RequiresObservation))
            {
                lines.Add(new RiskLine("视线监控", "强化观察笼已启用", true));
            }
            else
            {
                var observers = ObservationStaffSystem.CountObserversForContainment(world, room);
                // A missing adjacent observation room adds an extra unmet line. The rotation line
                // after it is met with at least one counted observer, whether or not such a room
                // exists.
                if (!HasAdjacentObservationRoom(world, room))
                    lines.Add(new RiskLine("观察室", "无邻接观察室，研究员须在单元 200px 内值守", false));
                lines.Add(new RiskLine(
                    "视线轮班",
                    ObservationRotationSystem.GetRotationStatusLabel(world, scp.Id),
                    observers >= 1));
            }
        }

        if (flags.HasFlag(ScpBehaviorFlags.FaceSensitive))
        {
            var satisfied = ContainmentMeasureHelper.GetSatisfiedFlags(world, room, scp.Id)
                .HasFlag(ScpBehaviorFlags.FaceSensitive);
            lines.Add(new RiskLine(
                "面部屏蔽",
                satisfied ? "屏蔽措施已启用" : "须隔绝面部影像，观察室泄露可触发突破",
                satisfied));
        }

        if (flags.HasFlag(ScpBehaviorFlags.NetworkIsolated))
        {
            // A compliant room, or one engineer within range while it is not compliant, is enough
            // for the line to be met. The detail text says which of the two cases applies.
            var compliant = NetworkIsolationSystem.IsCompliant(world, room, scp);
            var techs = CountStaffNear(world, room, PersonnelType.Engineer);
            lines.Add(new RiskLine(
                "网络隔离",
                compliant ? "断网单元 + faraday 措施合规"
                    : techs >= 1 ? "工程师在席巡检（单元/措施不合规）"
                    : "须断网单元与 faraday 措施",
                compliant || techs >= 1));
        }

        if (flags.HasFlag(ScpBehaviorFlags.AggressiveEntity))
        {
            // Integer halving with a floor of 1: threat 5 needs 2 guards, threat 4 needs 2, and
            // threat 1 gives 0, which is raised to 1.
            var needed = Math.Max(1, scp.ThreatLevel / 2);
            var guards = CountStaffNear(world, room, PersonnelType.Security);
            lines.Add(new RiskLine(
                "武装安保",
                guards >= needed ? $"编制充足（{guards}/{needed}）" : $"不足（{guards}/{needed}）",
                guards >= needed));
        }

        if (flags.HasFlag(ScpBehaviorFlags.FireHazard))
        {
            // Both checks here are site-wide: the power balance and the burning corridor count do
            // not depend on this room. The power line is met whenever generation is at least
            // consumption.
            var poweredLow = world.PowerGenerated < world.PowerConsumed;
            var burning = world.BurningCorridorCells.Count;
            lines.Add(new RiskLine(
                "温控/电力",
                poweredLow ? "站点电力紧张，突破风险上升" : "供电正常",
                !poweredLow));
            if (burning > 0)
            {
                lines.Add(new RiskLine(
                    "火焰蔓延",
                    $"全站 {burning} 格走廊燃烧，复合通道可阻燃",
                    false));
            }
        }

        if (flags.HasFlag(ScpBehaviorFlags.CrystallizationRisk))
        {
            var satisfied = ContainmentMeasureHelper.GetSatisfiedFlags(world, room, scp.Id)
                .HasFlag(ScpBehaviorFlags.CrystallizationRisk);
            // The crystallised cell count is also site-wide. It adds an unmet line whenever any
            // cell is affected, even if this room's cabinet measure is in place.
            var affected = world.CrystallizedCells.Count;
            lines.Add(new RiskLine(
                "花岗岩封存",
                satisfied ? "花岗岩封存柜已启用" : "须花岗岩封存柜，裸手接触可触发晶体化",
                satisfied));
            if (affected > 0)
            {
                lines.Add(new RiskLine(
                    "晶体化 zone",
                    $"全站 {affected} 格污染，须工程师净化",
                    false));
            }
        }
    }

    /// <summary>
    /// True when any powered observation room on the same floor touches the containment room edge
    /// to edge. Unpowered ones and those on other floors are skipped.
    /// </summary>
    private static bool HasAdjacentObservationRoom(GameWorld world, PlacedStructure containment)
    {
        var floor = world.GetStructureFloor(containment.InstanceId);
        var map = world.Site.GetMap(floor);
        foreach (var (other, otherFloor) in world.GetAllRoomsWithFloor())
        {
            if (otherFloor != floor || other.DefinitionId != ObservationStaffSystem.ObservationRoomDefinitionId
                || !other.Powered)
            {
                continue;
            }

            if (AreAdjacent(map, other, containment))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Walks every cell of a and tests its four orthogonal neighbours against b's rectangle.
    /// Corner-only contact does not count. For example, a at x 0 with width 2 and b starting at x 2
    /// on a shared row touch through cell (1, y) and its neighbour (2, y). A zero width or height
    /// gives false.
    /// </summary>
    private static bool AreAdjacent(SiteMap map, PlacedStructure a, PlacedStructure b)
    {
        for (var dy = 0; dy < a.Height; dy++)
        {
            for (var dx = 0; dx < a.Width; dx++)
            {
                var cellX = a.GridX + dx;
                var cellY = a.GridY + dy;
                foreach (var (nx, ny) in new[]
                         {
                             (cellX - 1, cellY),
                             (cellX + 1, cellY),
                             (cellX, cellY - 1),
                             (cellX, cellY + 1)
                         })
                {
                    // The rectangle bounds are half-open, so GridX + Width is the first column
                    // past b.
                    if (nx >= b.GridX && nx < b.GridX + b.Width
                        && ny >= b.GridY && ny < b.GridY + b.Height)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Counts personnel of one type on the room's floor whose straight-line distance to the room
    /// centre is strictly under 200. Staff on other floors are never counted, however close their
    /// coordinates.
    /// </summary>
    private static int CountStaffNear(GameWorld world, PlacedStructure room, PersonnelType type)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var center = MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        return world.Personnel.Count(p =>
            p.Type == type
            && p.Floor == floor
            && Distance(p.PosX, p.PosY, center.X, center.Y) < 200f);
    }

    private static float Distance(float ax, float ay, float bx, float by)
    {
        var dx = ax - bx;
        var dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Entity-kind SCPs return at once. Every other kind gets exactly one unmet line, so the ids in
    /// the table add lines only when their kind is not Entity.
    /// </summary>
    private static void AppendEntityKindRisks(ScpDefinition scp, List<RiskLine> lines)
    {
        if (scp.EntityKind == ScpEntityKind.Entity)
            return;

        // Listed ids get their own wording. An unlisted Apparatus gets the generic device line,
        // and any other unlisted kind gets the item fallback.
        var (label, detail) = scp.Id switch
        {
            "scp-500" => ("失窃风险", "药罐遭未授权取用或库存异常"),
            "scp-294" => ("产物失控", "危险液体配方溢出或产物异常"),
            "scp-914" => ("精炼事故", "传送室异常产出或操作事故"),
            "scp-066" => ("装置失效", "断电或超距播放导致设备异常，非实体游荡"),
            "scp-178" => ("佩戴者失控", "眼镜取用者可能出现暴力失控"),
            "scp-127" => ("失窃风险", "活体枪登记借出遗失触发全站封锁"),
            "scp-140" => ("模因泄露", "阅读进度突破模因阈值"),
            "scp-1609" => ("瞬移失窃", "mulch 覆盖移除即失窃"),
            "scp-217" => ("发条传染", "接触传染与 zone 感染"),
            "scp-261" => ("产物失控", "未审查产物或不稳定出货"),
            "scp-207" => ("失窃风险", "可乐箱未授权开启"),
            "scp-572" => ("佩戴者失控", "持握者暴力 stunt 与自伤"),
            "scp-1162" => ("装置失效", "伸出物未 vault 超时"),
            "scp-198" => ("异空间泄漏", "门扇封印失效或搜救超时"),
            "scp-1875" => ("模因泄露", "棋局输局或全速运转"),
            "scp-220" => ("煤气泄漏", "结构煤气蔓延（非活体火）"),
            "scp-221" => ("缝管蔓延", "与 015 联合 seal 逾期"),
            "scp-109" => ("过度取水", "日配额超限或 D 级 dare 失控"),
            "scp-102" => ("搜救失败", "租约访问超时，入口结构失稳"),
            "scp-423" => ("Fred 失窃", "书籍未经批准离单元"),
            "scp-135" => ("zone debuff", "光频失校准，同层士气/mental 下降"),
            "scp-398" => ("微模因茶叙", "茶叙名单错配或银器失窃"),
            "scp-3002" => ("佩戴者失控", "助行器使用者离室超时"),
            "scp-1425" => ("模因泄露", "Star Signals 流通指数突破阈值"),
            "scp-4000" => ("命名危害", "Eshu 级指称违规，命名压力临界"),
            "scp-001-ex" => ("封存失效", "工厂档案库产线失控或供奉反噬"),
            "scp-008" => ("样本泄漏", "病毒样本泄漏引发区域感染"),
            "scp-409" => ("晶体化泄漏", "接触传播晶体化，须花岗岩封存与净化"),
            "scp-012" => ("模因泄露", "乐谱模因危害升级"),
            "scp-079" => ("系统渗透", "网络隔离失效，站点系统遭渗透"),
            _ when scp.EntityKind == ScpEntityKind.Apparatus => ("装置失控", "系统/装置收容失效"),
            _ => ("失效风险", "物品原位失窃/失效/泄漏"),
        };

        lines.Add(new RiskLine(label, detail, false));
    }

    private static void AppendTestScheduleRisks(
        GameWorld world,
        ScpDefinition scp,
        List<RiskLine> lines)
    {
        // Each of the three D-class test helpers returns early for SCPs that do not need periodic
        // testing.
        if (!scp.RequiresPeriodicDClassTest)
            return;

        var label = DClassTestScheduleSystem.GetStatusLabel(world, scp.Id);
        if (string.IsNullOrEmpty(label))
            return;

        // Met unless the status label contains that overdue marker. An empty or null label adds no
        // line.
        var satisfied = !label.Contains("逾期");
        lines.Add(new RiskLine("D级测试日程", label, satisfied));
    }

    private static void AppendTestIsolationRisks(
        GameWorld world,
        ScpDefinition scp,
        List<RiskLine> lines)
    {
        if (!scp.RequiresPeriodicDClassTest)
            return;

        // The isolation line needs this SCP assigned to some room anywhere on the site, not only
        // this one. Without any such assignment there is no line.
        if (!world.GetAllRooms().Any(r => r.AssignedScpId == scp.Id))
            return;

        var compliant = DClassTestIsolationSystem.IsIsolationCompliant(world, scp.Id);
        var detail = DClassTestIsolationSystem.GetIsolationStatusLabel(world, scp.Id);
        lines.Add(new RiskLine("测试间隔离", detail, compliant));
    }

    private static void AppendTestBackgroundRisks(
        GameWorld world,
        ScpDefinition scp,
        List<RiskLine> lines)
    {
        if (!scp.RequiresPeriodicDClassTest)
            return;

        // A General preference adds no line.
        if (scp.PreferredTestBackground == DClassBackground.General)
            return;

        var preferredLabel = DClassSpecializationSystem.BackgroundLabel(scp.PreferredTestBackground);
        // Met if any D-class anywhere on the site has the preferred background. Assignment and
        // location are not checked.
        var hasMatchingAsset = world.Personnel.Any(p =>
            p.Type == PersonnelType.DClass && p.Background == scp.PreferredTestBackground);

        lines.Add(new RiskLine(
            "推荐 D 级背景",
            $"优先 {preferredLabel} 背景受试者",
            hasMatchingAsset));
    }
}
