/*
 * Drives construction and upgrade progress for placed structures. Each Update walks the structures
 * with pending work and sums the weights of qualifying engineers near each one's center. It scales
 * that sum by many site-wide multipliers and adds whole minutes to WorkDoneMinutes, keeping the
 * fraction in a static per-structure carry table. When the work reaches the requirement, new
 * builds finish through CompleteNewBuild, which fires the connector, gate, power and notice hooks,
 * and upgrades finish through UpgradeSystem. BeginNewBuild or BeginUpgrade must first set the kind
 * and required minutes. PickConstructionTarget chooses where an engineer goes, and on positive
 * multiples of 48 game hours a stall warning fires if no engineer is working.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.RandomCrises;
using FendeZa.Core.RegionalNetwork;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 施工：<see cref="PlacedStructure.WorkRequiredMinutes"/> 为所需人工分钟
/// （取自 <see cref="RoomDefinition.BuildDurationMinutes"/> 或走廊 BuildDurationMinutes），
/// 站点半径内在岗工程师按各自权重累加贡献工作量。
/// </summary>
public static class ConstructionSystem
{
    /// <summary>
    /// Radius in map position units around the room center; an engineer counts only when on the
    /// same floor and strictly closer than this.
    /// </summary>
    private const float EngineerProximity = 200f;
    /// <summary>
    /// Fallback of 720 work minutes, used when a definition is missing or gives a non-positive
    /// duration.
    /// </summary>
    private const int DefaultBuildDurationMinutes = 12 * 60;
    /// <summary>
    /// Tested as GameMinute modulo 2880, so the notice fires only when an Update ends exactly on
    /// such a minute.
    /// </summary>
    private const int StallCheckIntervalMinutes = 48 * 60; // 每 2 日一次
    private const int RetryDelayMinutes = 24 * 60;
    /// <summary>
    /// Leftover fractional work per structure InstanceId, carried between ticks; being static it is
    /// shared by every GameWorld in the process, and entries are removed only when a structure
    /// completes in Update.
    /// </summary>
    private static readonly Dictionary<Guid, float> WorkCarry = new();

    public static int GetRequiredWorkMinutes(GameWorld world, string definitionId, bool isCorridor)
    {
        if (isCorridor)
        {
            var c = world.RoomRegistry.GetCorridor(definitionId);
            // The pattern `is > 0` is also false for a null definition, so a missing corridor or a
            // duration of 0 both yield 720.
            return c?.BuildDurationMinutes is > 0 ? c.BuildDurationMinutes : DefaultBuildDurationMinutes;
        }

        var room = world.RoomRegistry.GetRoom(definitionId);
        return room?.BuildDurationMinutes is > 0 ? room.BuildDurationMinutes : DefaultBuildDurationMinutes;
    }

    public static IEnumerable<(PlacedStructure Structure, SiteFloor Floor)> GetPendingSites(GameWorld world)
        => world.Site.AllStructures().Where(p => p.Structure.HasPendingWork);

    /// <summary>当前站点内参与施工的工程师人数（向上取整，兼容旧显示）。</summary>
    public static int CountActiveEngineersAtSite(GameWorld world, PlacedStructure structure)
    {
        // Rounds up so any fractional weight shows as at least one engineer; weights summing to
        // 1.2 display as 2.
        return (int)Math.Ceiling(GetWeightedEngineersAtSite(world, structure));
    }

    /// <summary>
    /// 当前站点内参与施工的工程师「等价人数」= Σ ContractorLaborSystem.GetEngineerWeight。
    /// 用于工作量累加与进度预览估算。
    /// </summary>
    public static float GetWeightedEngineersAtSite(GameWorld world, PlacedStructure structure)
    {
        var floor = world.GetStructureFloor(structure.InstanceId);
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, structure);
        float sum = 0f;
        foreach (var p in world.Personnel)
        {
            // The same filter is repeated in GetSiteConstructionMultiplier, so changing one
            // without the other makes the speed sum and the efficiency average disagree about who
            // is present.
            if (p.Type != PersonnelType.Engineer || p.State != PersonnelState.Working || p.Evacuated ||
                p.CassieDirective == CassieDirective.RepairPower || p.Floor != floor ||
                Distance(p.PosX, p.PosY, center.X, center.Y) >= EngineerProximity)
                continue;
            // Weights need not be 1, so the sum is a fractional equivalent head count that
            // directly scales work per minute.
            sum += ContractorLaborSystem.GetEngineerWeight(p);
        }

        return sum;
    }

    private static float GetSiteConstructionMultiplier(GameWorld world, PlacedStructure structure)
    {
        var floor = world.GetStructureFloor(structure.InstanceId);
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, structure);
        var engineers = world.Personnel.Where(p =>
            p.Type == PersonnelType.Engineer &&
            p.State == PersonnelState.Working &&
            !p.Evacuated &&
            p.CassieDirective != CassieDirective.RepairPower &&
            p.Floor == floor &&
            Distance(p.PosX, p.PosY, center.X, center.Y) < EngineerProximity).ToList();
        // The neutral 1 leaves the work product unchanged when nobody qualifies.
        if (engineers.Count == 0)
            return 1f;
        // Plain average of each engineer's cross-floor efficiency, not weighted by
        // GetEngineerWeight.
        return engineers.Average(p => CrossFloorDeploymentSystem.GetEfficiencyMultiplier(world, p));
    }

    /// <summary>工程组（不含执行抢修电力指令者）在岗人数。</summary>
    public static int CountWorkingEngineers(GameWorld world) =>
        world.Personnel.Count(p => p.Type == PersonnelType.Engineer &&
                                   p.State == PersonnelState.Working &&
                                   !p.Evacuated &&
                                   p.CassieDirective != CassieDirective.RepairPower);

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // Snapshot with ToList because completing a structure inside the loop changes what
        // GetPendingSites would yield.
        foreach (var pending in GetPendingSites(world).ToList())
        {
            // A blocked site skips the tick entirely, so neither its progress nor its carry
            // changes.
            if (SectorFallenSystem.BlocksConstructionWork(world, pending.Structure, pending.Floor))
                continue;

            var activeEngineersForSpeed = GetWeightedEngineersAtSite(world, pending.Structure);
            if (activeEngineersForSpeed <= 0f)
                continue; // 无人施工，进度停滞

            // Fractional progress is carried over between ticks, so very small weights or steps
            // still accumulate into whole minutes while engineers are present.
            WorkCarry.TryGetValue(pending.Structure.InstanceId, out var carry);
            // Example: weight 1.5, deltaMinutes 1, all multipliers 1 and carry 0 gives 1.5, adding
            // 1 minute and carrying 0.5; the next tick gives 2.0, adding 2 and carrying 0.
            var work = carry +
                (activeEngineersForSpeed
                      * deltaMinutes
                      * ShiftScheduleSystem.GetConstructionSpeedMultiplier(world)
                      * SisterSitePersonnelLoanSystem.GetConstructionSpeedMultiplier(world)
                      * StaffSpecializationSystem.GetConstructionBonusAtSite(world, pending.Structure)
                      * SiteMoraleSystem.GetConstructionMultiplier(world)
                      * Scp135MusicLightSystem.GetConstructionMultiplier(world)
                      * DreamMemeticOutbreakSystem.GetEfficiencyMultiplier(world)
                      * PayrollStrikeSystem.GetConstructionEfficiencyMultiplier(world)
                      * RandomSecurityAuditSystem.GetOperationEfficiencyMultiplier(world)
                      * CassieLockdownFatigueSystem.GetEfficiencyMultiplier(world)
                      * GetSiteConstructionMultiplier(world, pending.Structure));
            // The cast truncates, and the remainder goes back into the carry table instead of
            // being lost.
            var wholeMinutes = (int)work;
            WorkCarry[pending.Structure.InstanceId] = (float)(work - wholeMinutes);
            pending.Structure.WorkDoneMinutes += wholeMinutes;

            if (pending.Structure.WorkDoneMinutes >= pending.Structure.WorkRequiredMinutes)
            {
                // Clamps overshoot so the progress ratio reads exactly 1; surplus work is
                // discarded rather than carried to another job.
                pending.Structure.WorkDoneMinutes = pending.Structure.WorkRequiredMinutes;
                WorkCarry.Remove(pending.Structure.InstanceId);
                // Only NewBuild and Upgrade trigger a completion call; any other kind keeps the
                // clamped counters.
                if (pending.Structure.ConstructionKind == ConstructionKind.NewBuild)
                    CompleteNewBuild(world, pending.Structure);
                else if (pending.Structure.ConstructionKind == ConstructionKind.Upgrade)
                    UpgradeSystem.CompletePendingUpgrade(world, pending.Structure);
            }
        }

        // Runs once per Update after all sites are processed, whatever deltaMinutes is.
        MaybeNotifyStalledConstruction(world);
    }

    public static void BeginNewBuild(PlacedStructure structure, int workRequiredMinutes)
    {
        structure.ConstructionKind = ConstructionKind.NewBuild;
        structure.WorkRequiredMinutes = workRequiredMinutes;
        structure.WorkDoneMinutes = 0;
        // Marks the new structure unpowered; CompleteNewBuild later calls PowerSystem.Update.
        structure.Powered = false;
    }

    public static void BeginUpgrade(PlacedStructure structure, int workRequiredMinutes)
    {
        structure.ConstructionKind = ConstructionKind.Upgrade;
        structure.WorkRequiredMinutes = workRequiredMinutes;
        structure.WorkDoneMinutes = 0;
        // Upgrade completion in Update comes from WorkDoneMinutes reaching WorkRequiredMinutes,
        // not from this timestamp.
        structure.UpgradeCompleteAtMinute = 0;
    }

    public static int GetRemainingWorkMinutes(PlacedStructure structure)
    {
        if (!structure.HasPendingWork)
            return 0;
        // Max keeps the result non-negative if done exceeds required; 720 required and 300 done
        // give 420.
        return Math.Max(0, (int)(structure.WorkRequiredMinutes - structure.WorkDoneMinutes));
    }

    /// <summary>按当前工程师数量估算剩余分钟（实际随速度变化）。</summary>
    public static int EstimateRemainingMinutes(GameWorld world, PlacedStructure structure)
    {
        var remaining = GetRemainingWorkMinutes(structure);
        if (remaining <= 0)
            return 0;
        // Ignores every speed multiplier and divides by the rounded head count, with a minimum of
        // one; 420 remaining with weights summing to 1.2 counts as 2 engineers and gives 210.
        var engineers = Math.Max(1, CountActiveEngineersAtSite(world, structure));
        return (int)Math.Ceiling(remaining / (double)engineers);
    }

    public static float GetProgressRatio(PlacedStructure structure)
    {
        // A non-positive requirement reads as finished, which also avoids dividing by zero.
        if (structure.WorkRequiredMinutes <= 0)
            return 1f;
        return Math.Clamp((float)structure.WorkDoneMinutes / structure.WorkRequiredMinutes, 0f, 1f);
    }

    public static string FormatDuration(int minutes) => UpgradeSystem.FormatDuration(minutes);

    /// <summary>
    /// 优先继续当前已分配的施工点；否则按
    /// 「同楼层优先 → 距离 → 剩余工作量 → 已派工程师数」择优分配。
    /// </summary>
    public static PlacedStructure? PickConstructionTarget(GameWorld world, StaffMember person)
    {
        var pending = GetPendingSites(world).ToList();
        if (pending.Count == 0)
            return null;

        // Keeps the current assignment while it is still pending; when no entry matches,
        // FirstOrDefault returns a default tuple whose Structure is null.
        if (person.AssignedRoomId is { } currentId)
        {
            var current = pending.FirstOrDefault(p => p.Structure.InstanceId == currentId).Structure;
            if (current != null)
                return current;
        }

        // Descending on a bool puts same-floor sites first; other-floor sites all get MaxValue
        // distance, so ties among them fall to remaining work and then committed engineers.
        return pending
            .OrderByDescending(p => p.Floor == person.Floor)
            .ThenBy(p => DistanceToSite(world, person, p.Structure))
            .ThenBy(p => GetRemainingWorkMinutes(p.Structure))
            .ThenBy(p => CountEngineersCommittedToSite(world, p.Structure.InstanceId))
            .Select(p => p.Structure)
            .FirstOrDefault();
    }

    public static void CompleteNewBuild(GameWorld world, PlacedStructure structure)
    {
        // With WorkRequiredMinutes back at 0, GetProgressRatio reports 1 for the finished
        // structure.
        structure.ConstructionKind = ConstructionKind.None;
        structure.WorkRequiredMinutes = 0;
        structure.WorkDoneMinutes = 0;
        AssetDepreciationSystem.OnStructureCompleted(world, structure);
        var floor = world.GetStructureFloor(structure.InstanceId);
        var zoneMap = world.Site.GetZoneMap(floor);
        // Corridors get no room definition, so room stays null and every room-based hook below is
        // skipped.
        var room = structure.IsCorridor ? null : world.RoomRegistry.GetRoom(structure.DefinitionId);
        var displayName = structure.IsCorridor
            ? world.RoomRegistry.GetCorridor(structure.DefinitionId)?.Name
            : room?.Name;

        // ── 升降井/大厅连通检测 ──
        if (!structure.IsCorridor && VerticalConnectorSystem.IsVerticalLink(room))
        {
            // A group is assigned only when none exists, so an existing LinkGroupId is kept.
            if (structure.LinkGroupId == null)
                structure.LinkGroupId = VerticalConnectorSystem.AssignLinkGroup(world, structure, floor);
        }

        // ── 配电竖井连通检测：类似电梯井，跨层供电的纽带 ──
        if (!structure.IsCorridor && room != null && VerticalConnectorSystem.IsPowerBus(room))
        {
            // Integer center cell; GridX 10 with Width 3 gives 11.
            var centerX = structure.GridX + structure.Width / 2;
            var centerY = structure.GridY + structure.Height / 2;
            VerticalConnectorSystem.SyncPowerBusLinkGroup(world, centerX, centerY);
        }

        // ── 重门系统：新完工的是闸门时同步 ──
        if (!structure.IsCorridor && structure.DefinitionId.StartsWith("room.gate.", StringComparison.Ordinal))
            GateDoorSystem.SyncFromWorld(world);

        // ── 检查站系统：新完工的是检查站时同步 ──
        if (!structure.IsCorridor && (FendeZa.Core.Build.CheckpointPlacementHelper.IsCheckpoint(structure)))
            CheckpointDoorSystem.SyncFromWorld(world);

        // ── Gate-D 楼梯井：完成后自动与上下层连通 ──
        if (!structure.IsCorridor && structure.DefinitionId == "room.gate.d")
            VerticalConnectorSystem.TryAutoLinkGateD(world, structure, floor);

        // ── 垂直连接设施的联动提醒 ──
        if (!structure.IsCorridor && room != null && room.Tags.HasFlag(RoomTags.VerticalConnector))
            VerticalLinkAnnounceSystem.OnConnectorPlaced(world, structure);

        // Raised for every completed structure, corridors included; displayName is null if the
        // definition lookup fails.
        world.AddEvent(
            "建造完成",
            $"已在{SiteFloorHelper.GetDisplayName(floor)}建成 {displayName}",
            GameEventSeverity.Info,
            GameEventCategory.Unknown);

        // Corridors never enter this block.
        if (!structure.IsCorridor && room != null)
        {
            var structureWidth = structure.Width;
            var structureHeight = structure.Height;
            // The zone is sampled only at the structure's center cell.
            var zone = zoneMap.GetZone(structure.GridX + structureWidth / 2, structure.GridY + structureHeight / 2);
            // The else-if chain emits at most one hint, and the first match wins; a containment
            // room in a disallowed zone gets only the allowed-zones hint.
            if (room.AllowedZones is { Length: > 0 } && zone != SiteZone.Unassigned && !room.AllowedZones.Contains(zone))
                world.AddEvent("建造提示", $"建议建造在 {string.Join("/", room.AllowedZones.Select(SiteZoneHelper.GetShortName))}（当前：{SiteZoneHelper.GetDisplayName(zone)}）。",
                    GameEventSeverity.Warning, GameEventCategory.Unknown);
            else if (room.Tags.HasFlag(RoomTags.Containment) && room.Zone != SiteZone.Unassigned && zone != room.Zone && zone != SiteZone.Unassigned)
                world.AddEvent("建造提示", "非首选区域建造，突破风险上升。", GameEventSeverity.Warning, GameEventCategory.Unknown);
            else if (!room.Tags.HasFlag(RoomTags.Containment) &&
                     (zone == SiteZone.LightContainment || zone == SiteZone.HeavyContainment))
                world.AddEvent("建造提示", "在收容区内建造后勤/行政设施，可能影响分区合规。",
                    GameEventSeverity.Warning, GameEventCategory.Unknown);
            else if (zone == SiteZone.Unassigned)
                world.AddEvent("建造提示", "未划分区域，建议在建造页使用「区域划分」标注分区。",
                    GameEventSeverity.Warning, GameEventCategory.Unknown);
            else if (VerticalConnectorSystem.IsPowerBus(room))
            {
                // Reached only when none of the zoning hints above applied.
                var floorsLinked = VerticalConnectorSystem.CountLinkedFloors(world, structure.LinkGroupId);
                world.AddEvent("建造提示", floorsLinked >= 2
                    ? $"输电竖井已贯通 {floorsLinked} 层（耗电 8×{floorsLinked}）。"
                    : "需在其它楼层相同坐标建造配对节点后才能跨层输电（单层耗电 8）。",
                    GameEventSeverity.Info, GameEventCategory.Unknown);
            }

            // Sits outside the hint chain, so it runs whichever hint was shown.
            if (TempContainmentHelper.IsDedicatedContainment(room) && !string.IsNullOrEmpty(room.AllowedScpId))
                ScpTransferSystem.TryAutoTransferFromTempToDedicated(world, structure, room.AllowedScpId);

            if (structure.DefinitionId == "room.power.nuclear")
                NuclearMaintenanceSystem.RegisterNewNuclear(world, structure.InstanceId);
            if (WarheadSiloMaintenanceSystem.IsWarheadSilo(structure.DefinitionId))
                WarheadSiloMaintenanceSystem.RegisterNewSilo(world, structure.InstanceId);

            if (structure.DefinitionId == "room.power.geothermal")
                world.PowerNetwork.GeothermalEfficiency[structure.InstanceId] = 1f;
            if (structure.DefinitionId == "room.power.diesel")
                world.PowerNetwork.InitializeDieselReserve(world);
        }

        if (structure.IsCorridor && structure.DefinitionId == "corridor.powerline")
            PowerlineAgingSystem.RegisterSegment(world, structure.InstanceId);

        // Power and projected income are recomputed after every completion so the new structure
        // counts immediately.
        PowerSystem.Update(world);
        IncomeBreakdownSystem.UpdateProjectedIncome(world);
    }

    private static void MaybeNotifyStalledConstruction(GameWorld world)
    {
        // Minute 0 is excluded, and any minute that is not an exact multiple of the interval
        // returns early.
        if (world.GameMinute <= 0 || world.GameMinute % StallCheckIntervalMinutes != 0)
            return;

        var pending = GetPendingSites(world).ToList();
        if (pending.Count == 0)
            return;

        // A working engineer anywhere suppresses the notice, even one who is not at any
        // construction site.
        if (CountWorkingEngineers(world) > 0)
            return;

        world.AddEvent("工地停工", "多处设施施工停滞：当前无工程师处于工作中。请检查工程组状态或增聘工程师。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
        // The Id embeds the game minute, so each stall check time produces a distinct mail.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.construction.stall.{world.GameMinute}",
            Sender = "设施工程部",
            Subject = "施工进度停滞跟进",
            Body = "主管：\n\n监测到站点内存在未完工施工点，但工程组当前无人处于作业状态。\n请安排工程师返回工作岗位，或考虑增聘工程人员以推进施工进度。\n\n设施工程部",
            GameMinute = world.GameMinute,
        });
    }

    private static int CountEngineersCommittedToSite(GameWorld world, Guid siteId)
    {
        // Counts engineers by assignment rather than by proximity, unlike
        // GetWeightedEngineersAtSite.
        return world.Personnel.Count(p =>
            p.Type == PersonnelType.Engineer &&
            p.State == PersonnelState.Working &&
            !p.Evacuated &&
            p.CassieDirective != CassieDirective.RepairPower &&
            p.AssignedRoomId == siteId);
    }

    private static float DistanceToSite(GameWorld world, StaffMember person, PlacedStructure structure)
    {
        var floor = world.GetStructureFloor(structure.InstanceId);
        var center = MapEntityHelper.RoomCenter(world.Site.GetMap(floor), structure);
        // Another floor returns MaxValue so such sites sort after every same-floor distance; the
        // map lookup above still runs first.
        if (person.Floor != floor)
            return float.MaxValue;

        return Distance(person.PosX, person.PosY, center.X, center.Y);
    }

    private static float Distance(float x1, float y1, float x2, float y2)
    {
        var dx = x1 - x2;
        var dy = y1 - y2;
        // Straight-line Euclidean distance in map position units.
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
