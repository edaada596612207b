/*
 * Four static systems drive D-class logistics and testing on the shared GameWorld. The source
 * system tracks which supply channel has been declared. While none is declared after ethics
 * approval, it opens an ethics case. It also prices replenishment per channel and rolls monthly
 * side effects such as transfer delays. The specialization system gives each hired D-class a
 * background and prefers a matching subject when an SCP asks for one. Isolation checks decide
 * whether an SCP has a powered test chamber nearby, and the survivor-anomaly roll takes a
 * compliance flag that scales its chance; its threat bonus and security response are wound down by
 * Update on later ticks.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public static class DClassSourceSystem
{
    /// <summary>
    /// Chance on each monthly tick that a transfer channel with no delay pending starts a 30-day
    /// delay.
    /// </summary>
    private const float TransferDelayChance = 0.20f;

    /// <summary>
    /// True only after ethics approval while no channel has been picked; once any real channel is
    /// applied this stays false.
    /// </summary>
    public static bool NeedsSourceDeclaration(GameWorld world) =>
        world.DClassEthicsApproved && world.Logistics.DClassSource == DClassSourceKind.Unspecified;

    /// <summary>
    /// Returns false both when no declaration is needed and when one is already pending, so
    /// repeated calls do not stack a second pending case.
    /// </summary>
    public static bool TryOpenSourceDeclarationCase(GameWorld world)
    {
        if (!NeedsSourceDeclaration(world))
            return false;
        if (EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.DClassSourceDeclaration))
            return false;

        EthicsSystem.OpenDClassSourceDeclaration(world);
        return true;
    }

    /// <summary>
    /// Factor on the per-unit replenish cost; an undeclared source costs more than every channel
    /// except Synthetic, e.g. a base of 100 becomes 120 undeclared, 110 procurement, 85 transfer,
    /// 135 synthetic.
    /// </summary>
    public static decimal GetReplenishUnitCostMultiplier(GameWorld world) =>
        world.Logistics.DClassSource switch
        {
            DClassSourceKind.Procurement => 1.10m,
            DClassSourceKind.Transfer => 0.85m,
            DClassSourceKind.Synthetic => 1.35m,
            _ => 1.20m
        };

    /// <summary>
    /// Gate for offering the synthetic channel; ApplySource itself does not check it.
    /// </summary>
    public static bool CanSelectSynthetic(GameWorld world) => world.SiteAuditRating >= 55;

    public static void ApplySource(GameWorld world, DClassSourceKind source)
    {
        // The source is stored before the per-channel effects, and every call reapplies them, so
        // re-declaring the same channel adjusts the audit rating again.
        world.Logistics.DClassSource = source;
        // Unspecified and any other value fall through with no side effect.
        switch (source)
        {
            case DClassSourceKind.Procurement:
                AuditSystem.AdjustRating(world, -1, reason: "D级采购来源声明");
                break;
            case DClassSourceKind.Transfer:
                AuditSystem.AdjustRating(world, +3, reason: "D级转籍来源声明");
                break;
            case DClassSourceKind.Synthetic:
                // Unrest pressure is capped at 100, so from 97 it rises only to 100.
                world.Logistics.DClassUnrestPressure = Math.Min(100f, world.Logistics.DClassUnrestPressure + 5f);
                AuditSystem.AdjustRating(world, -2, reason: "D级合成来源声明");
                break;
        }
    }

    public static void OnMonthlyTick(GameWorld world)
    {
        // Procurement raises satellite attention by a small fixed step every tick, capped at 100.
        if (world.Logistics.DClassSource == DClassSourceKind.Procurement)
            world.SatelliteAttention = Math.Min(100f, world.SatelliteAttention + 0.02f);

        // A new transfer delay is rolled only while the day field holds the -1 sentinel; a
        // finished delay blocks further rolls until ClearReplenishDelayIfExpired resets it.
        if (world.Logistics.DClassSource == DClassSourceKind.Transfer
            && world.Logistics.DClassReplenishDelayedUntilDay < 0
            && Random.Shared.NextDouble() < TransferDelayChance)
        {
            // Example: on day 12 the delay runs until day 42.
            world.Logistics.DClassReplenishDelayedUntilDay = world.GameDay + 30;
            world.AddEvent("D级供应", "转籍渠道运输延迟，下月 D 级补充可能推迟。", GameEventSeverity.Warning);
        }
    }

    /// <summary>
    /// Negative means no delay; with an end day of 42 this is true through day 41 and false from
    /// day 42.
    /// </summary>
    public static bool IsReplenishDelayed(GameWorld world) =>
        world.Logistics.DClassReplenishDelayedUntilDay >= 0
        && world.GameDay < world.Logistics.DClassReplenishDelayedUntilDay;

    /// <summary>
    /// Restores the -1 sentinel once the end day is reached, which is what lets OnMonthlyTick roll
    /// a fresh transfer delay.
    /// </summary>
    public static void ClearReplenishDelayIfExpired(GameWorld world)
    {
        if (world.Logistics.DClassReplenishDelayedUntilDay >= 0
            && world.GameDay >= world.Logistics.DClassReplenishDelayedUntilDay)
        {
            world.Logistics.DClassReplenishDelayedUntilDay = -1;
        }
    }

    public static string GetSourceLabel(DClassSourceKind source) => source switch
    {
        DClassSourceKind.Procurement => "采购渠道",
        DClassSourceKind.Transfer => "转籍渠道",
        DClassSourceKind.Synthetic => "合成培育",
        _ => "未声明"
    };

    public static string GetSourceDetail(GameWorld world) => world.Logistics.DClassSource switch
    {
        DClassSourceKind.Procurement => "稳定供应 · 卫星关注度上升",
        DClassSourceKind.Transfer => "费用较低 · 供应可能波动",
        DClassSourceKind.Synthetic => "供应最稳 · 伦理压力与动荡基线上升",
        _ => NeedsSourceDeclaration(world) ? "须伦理声明 · 补充费用 ×1.2" : "—"
    };
}

public static class DClassSpecializationSystem
{
    /// <summary>
    /// Both multipliers apply only when IsSkillMatched is true; otherwise callers get 1.
    /// </summary>
    public const float SkillResearchMultiplier = 1.20f;
    public const float SkillCasualtyMultiplier = 0.75f;

    public static void RollOnHire(StaffMember person)
    {
        // Only D-class get a background; other staff keep whatever Background already holds.
        if (person.Type != PersonnelType.DClass)
            return;

        person.Background = RollBackground();
    }

    public static string BackgroundLabel(DClassBackground background) => background switch
    {
        DClassBackground.Mechanical => "机械",
        DClassBackground.Medical => "医疗",
        _ => "通用"
    };

    /// <summary>
    /// Returns null only when there are no D-class at all; otherwise it takes the first D-class in
    /// Personnel order whose background matches the SCP's preference, falling back to the first
    /// D-class. Evacuation and state are not checked.
    /// </summary>
    public static StaffMember? PickBestForTest(GameWorld world, string scpId)
    {
        var dClass = world.Personnel.Where(p => p.Type == PersonnelType.DClass).ToList();
        if (dClass.Count == 0)
            return null;

        var scp = world.ScpRegistry.Get(scpId);
        // An unknown SCP id or a General preference means any subject will do.
        if (scp is null || scp.PreferredTestBackground == DClassBackground.General)
            return dClass[0];

        return dClass.FirstOrDefault(p => p.Background == scp.PreferredTestBackground) ?? dClass[0];
    }

    /// <summary>
    /// A General preference never matches, even for a General subject, so such SCPs give no bonus.
    /// </summary>
    public static bool IsSkillMatched(ScpDefinition scp, DClassBackground background) =>
        scp is not null
        && scp.PreferredTestBackground != DClassBackground.General
        && scp.PreferredTestBackground == background;

    public static float GetResearchMultiplier(ScpDefinition scp, DClassBackground background) =>
        IsSkillMatched(scp, background) ? SkillResearchMultiplier : 1f;

    public static float GetCasualtyMultiplier(ScpDefinition scp, DClassBackground background) =>
        IsSkillMatched(scp, background) ? SkillCasualtyMultiplier : 1f;

    public static string GetBackgroundSummary(GameWorld world)
    {
        var dClass = world.Personnel.Where(p => p.Type == PersonnelType.DClass).ToList();
        if (dClass.Count == 0)
            return "D 级背景：无";

        var mech = dClass.Count(p => p.Background == DClassBackground.Mechanical);
        var med = dClass.Count(p => p.Background == DClassBackground.Medical);
        // General is the remainder, so any background other than Mechanical or Medical is counted
        // here.
        var general = dClass.Count - mech - med;
        return $"D 级背景：通用 {general} · 机械 {mech} · 医疗 {med}";
    }

    private static DClassBackground RollBackground()
    {
        // One roll split into bands: below 0.25 Mechanical, 0.25 to 0.50 Medical, the rest
        // General, giving 25/25/50 odds.
        var roll = Random.Shared.NextDouble();
        if (roll < 0.25)
            return DClassBackground.Mechanical;
        if (roll < 0.50)
            return DClassBackground.Medical;
        return DClassBackground.General;
    }
}

public static class DClassSurvivorAnomalySystem
{
    /// <summary>
    /// Trigger chance per survivor before scaling, which becomes 0.4% when isolation was compliant
    /// and 1.2% when not.
    /// </summary>
    private const float BaseAnomalyChance = 0.008f;
    private const float CompliantMultiplier = 0.5f;
    private const float NonCompliantMultiplier = 1.5f;
    private const int ThreatBonusDays = 3;
    private const int MentalDebuffHours = 48;
    private const float MentalLoss = 8f;
    /// <summary>
    /// 4320 minutes, three 24-hour days between TST-04 announcements.
    /// </summary>
    private const int AnnouncementCooldownMinutes = 4320;

    public static bool TryTriggerOnSurvivor(
        GameWorld world,
        string scpId,
        bool isolationCompliant,
        Random? rng = null)
    {
        // An injected Random makes the trigger, branch and oversight rolls reproducible; the same
        // generator serves all three in that order.
        rng ??= Random.Shared;
        var chance = BaseAnomalyChance;
        if (isolationCompliant)
            chance *= CompliantMultiplier;
        else
            chance *= NonCompliantMultiplier;

        // Example: non-compliant gives chance 0.012, so a roll of 0.011 triggers and a roll of
        // 0.02 returns false with no effects.
        if (rng.NextDouble() >= chance)
            return false;

        var scp = world.ScpRegistry.Get(scpId);
        // Falls back to the raw id for the event text when the registry has no definition.
        var name = scp?.Name ?? scpId;
        // Three equally likely outcomes: mental debuff, temporary threat bonus, or security
        // response.
        var branch = rng.Next(3);
        switch (branch)
        {
            case 0:
                ApplyMentalDebuff(world, scpId);
                world.AddEvent("次级异常", $"{name} 测试幸存者出现可控异常反应，邻近编内人员 mental 下降。", GameEventSeverity.Warning);
                break;
            case 1:
                // The threat bonus lasts 3 days. A second trigger before it expires only extends
                // the end day, and Update removes the single bonus when that day comes.
                if (world.DClassTest.SurvivorAnomalyThreatUntilDay <= 0)
                    world.SiteThreatBonus += 1;
                world.DClassTest.SurvivorAnomalyThreatUntilDay = world.GameDay + ThreatBonusDays;
                world.AddEvent("次级异常", $"{name} 测试幸存者引发局部现实扰动，站点威胁基线临时上升。", GameEventSeverity.Warning);
                break;
            default:
                StartSecurityResponse(world);
                world.AddEvent("次级异常", $"{name} 测试幸存者异常化，安保部已部署临时隔离响应。", GameEventSeverity.Warning);
                break;
        }

        // While on cooldown the call still reports a trigger but skips the announcement and the
        // 15% oversight roll below, so oversight cases only open alongside an announcement.
        if (world.Cassie.IsOnResponseCooldown("tst:04", world.GameMinute, AnnouncementCooldownMinutes))
            return true;

        world.Cassie.MarkResponseCooldown("tst:04", world.GameMinute);
        world.Cassie.Enqueue(new Cassie.CassieAnnouncement
        {
            Code = "TST-04",
            Headline = "注意。",
            Message = $"检测到 {name} 测试幸存者次级异常化事件。请维持测试间隔离并加强安保巡查。",
            Priority = Cassie.CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 7f
        }, "tst:04", AnnouncementCooldownMinutes);

        if (rng.NextDouble() < 0.15)
            EthicsSystem.OpenResearchOversight(world, scpId, $"{name} 幸存者异常化");

        return true;
    }

    /// <summary>
    /// Takes the elapsed minutes; removes the threat bonus on its end day and advances any running
    /// security response.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (world.DClassTest.SurvivorAnomalyThreatUntilDay > 0
            && world.GameDay >= world.DClassTest.SurvivorAnomalyThreatUntilDay)
        {
            // Clamped so the bonus never drops below 0; resetting the end day to 0 keeps the
            // removal from repeating on later ticks.
            world.SiteThreatBonus = Math.Max(0, world.SiteThreatBonus - 1);
            world.DClassTest.SurvivorAnomalyThreatUntilDay = 0;
        }

        if (!world.DClassTest.AnomalyResponseActive)
            return;

        // Only working, non-evacuated security staff count toward the response.
        var guards = world.Personnel.Count(p =>
            p.Type == PersonnelType.Security && !p.Evacuated && p.State == PersonnelState.Working);
        // Fewer than two guards make no progress; each pair adds one minute of progress per
        // elapsed minute, e.g. 3 guards over 10 minutes add 15, and 4 guards meet the 240-minute
        // requirement in 120 minutes.
        if (guards >= 2)
            world.DClassTest.AnomalyResponseProgress += deltaMinutes * (guards / 2f);

        if (world.DClassTest.AnomalyResponseProgress < world.DClassTest.AnomalyResponseRequiredMinutes)
            return;

        // Deactivation and the progress reset happen together, so a later StartSecurityResponse
        // begins from zero either way.
        world.DClassTest.AnomalyResponseActive = false;
        world.DClassTest.AnomalyResponseProgress = 0f;
        world.AddEvent("次级异常", "安保部已完成测试幸存者异常事件的临时隔离响应。", GameEventSeverity.Info);
    }

    private static void ApplyMentalDebuff(GameWorld world, string scpId)
    {
        // Uses the first room holding the SCP; if none exists nothing changes, including the
        // debuff end time, though the caller still logs the event.
        var room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == scpId);
        if (room is null)
            return;

        var floor = world.GetStructureFloor(room.InstanceId);
        // 48 hours ahead, i.e. 2880 minutes past the current game minute.
        world.DClassTest.MentalDebuffUntilMinute = world.GameMinute + MentalDebuffHours * 60L;
        foreach (var p in world.Personnel.Where(p => p.Type != PersonnelType.DClass && !p.Evacuated))
        {
            // Only non-D-class, non-evacuated staff on the room's floor lose 8 mental, floored at
            // 0.
            if (p.Floor == floor)
                p.MentalState = Math.Max(0f, p.MentalState - MentalLoss);
        }
    }

    private static void StartSecurityResponse(GameWorld world)
    {
        // Calling this while a response is running restarts its progress from zero.
        world.DClassTest.AnomalyResponseActive = true;
        world.DClassTest.AnomalyResponseProgress = 0f;
        world.DClassTest.AnomalyResponseRequiredMinutes = 240f;
    }
}

public static class DClassTestIsolationSystem
{
    /// <summary>
    /// Outer ring distance for corridor contamination; since the ring loop starts at 2, only the
    /// single ring at Manhattan distance 2 is scanned.
    /// </summary>
    private const int AdjacencyRadius = 2;
    private const long LightPurgeMinutes = 240L;
    private const string TestChamberDefinitionId = "room.test.chamber";
    /// <summary>
    /// Maximum distance between room centers, in the units RoomCenter returns, for a test chamber
    /// to count as adjacent.
    /// </summary>
    private const float AdjacencyDistance = 96f;

    public static bool HasAdjacentTestChamber(GameWorld world, string scpId)
    {
        // False when the SCP is not placed in any room.
        var room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == scpId);
        if (room is null)
            return false;

        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.GetMapForFloor(floor);
        var center = World.MapEntityHelper.RoomCenter(map, room);
        foreach (var (candidate, candidateFloor) in world.GetAllRoomsWithFloor())
        {
            // Only powered test chambers on the same floor qualify; an unpowered chamber does not
            // make the SCP compliant.
            if (candidateFloor != floor || candidate.DefinitionId != TestChamberDefinitionId || !candidate.Powered)
                continue;

            var otherCenter = World.MapEntityHelper.RoomCenter(map, candidate);
            var dx = center.X - otherCenter.X;
            var dy = center.Y - otherCenter.Y;
            if (MathF.Sqrt(dx * dx + dy * dy) <= AdjacencyDistance)
                return true;
        }

        return false;
    }

    public static bool IsIsolationCompliant(GameWorld world, string scpId) =>
        HasAdjacentTestChamber(world, scpId);

    /// <summary>
    /// Each call lowers the audit rating by 3 and contaminates corridors; only the announcement is
    /// throttled, to once per 1440 minutes.
    /// </summary>
    public static void ApplyNonCompliantPenalty(GameWorld world, string scpId, ScpDefinition scp)
    {
        AuditSystem.AdjustRating(world, -3, reason: "D级测试间不合规");
        ContaminateAdjacentCorridors(world, scpId);
        world.AddEvent("测试污染", $"{scp.Name} D 级测试未在专用测试间进行，相邻走廊出现生物/化学残留。", GameEventSeverity.Warning);

        if (world.Cassie.IsOnResponseCooldown("tst:03", world.GameMinute, 1440))
            return;

        world.Cassie.MarkResponseCooldown("tst:03", world.GameMinute);
        world.Cassie.Enqueue(new Cassie.CassieAnnouncement
        {
            Code = "TST-03",
            Headline = "警告。",
            Message = "检测到 D 级测试未在专用测试间执行。相邻走廊已标记污染，请部署工程师净化。",
            Priority = Cassie.CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 6f
        }, "tst:03", 1440);
    }

    public static string GetIsolationStatusLabel(GameWorld world, string scpId) =>
        IsIsolationCompliant(world, scpId)
            ? "测试间隔离合规"
            : "缺少相邻 D 级测试间 — 测试将污染走廊";

    private static void ContaminateAdjacentCorridors(GameWorld world, string scpId)
    {
        var room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == scpId);
        if (room is null)
            return;

        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        var registry = world.RoomRegistry;
        foreach (var (cx, cy) in GetAdjacentCorridorCells(map, registry, room))
        {
            var key = TopologyHelper.BuildPollutionCellKey(floor, cx, cy);
            // Existing pollution is left as is, so repeated penalties neither raise intensity nor
            // reset cleanup progress.
            if (world.PollutedCells.ContainsKey(key))
                continue;

            // New cells are light contamination: intensity 1 needing 240 minutes of purge work.
            world.PollutedCells[key] = new PollutionCellState
            {
                Intensity = 1,
                WorkRequiredMinutes = LightPurgeMinutes,
                WorkDoneMinutes = 0,
                Source = PollutionSource.DClassTest
            };
        }
    }

    /// <summary>
    /// Yields corridor cells touching the room's footprint on any side, then corridor cells on the
    /// ring around the room's center cell; cells that IsNonTraversableCorridor rejects are skipped,
    /// and the seen set drops duplicates within one enumeration.
    /// </summary>
    private static IEnumerable<(int X, int Y)> GetAdjacentCorridorCells(
        SiteMap map,
        RoomRegistry registry,
        PlacedStructure room)
    {
        var seen = new HashSet<(int, int)>();
        for (var dy = 0; dy < room.Height; dy++)
        {
            for (var dx = 0; dx < room.Width; dx++)
            {
                var cx = room.GridX + dx;
                var cy = room.GridY + dy;
                foreach (var (nx, ny) in Neighbors4(cx, cy))
                {
                    if (!map.IsCorridorAt(nx, ny))
                        continue;
                    if (Build.PowerLineHelper.IsNonTraversableCorridor(map, registry, nx, ny))
                        continue;
                    if (!seen.Add((nx, ny)))
                        continue;
                    yield return (nx, ny);
                }
            }
        }

        for (var radius = 2; radius <= AdjacencyRadius; radius++)
        {
            for (var dy = -radius; dy <= radius; dy++)
            {
                for (var dx = -radius; dx <= radius; dx++)
                {
                    if (Math.Abs(dx) + Math.Abs(dy) != radius)
                        continue;
                    // The center uses integer division: a 3x3 room at (10,10) centers on (11,11),
                    // so the ring covers 8 cells such as (13,11), (12,12) and (11,9).
                    var nx = room.GridX + room.Width / 2 + dx;
                    var ny = room.GridY + room.Height / 2 + dy;
                    if (!map.IsCorridorAt(nx, ny))
                        continue;
                    if (Build.PowerLineHelper.IsNonTraversableCorridor(map, registry, nx, ny))
                        continue;
                    if (!seen.Add((nx, ny)))
                        continue;
                    yield return (nx, ny);
                }
            }
        }
    }

    /// <summary>
    /// Orthogonal neighbours only, so the first pass never yields cells diagonal to the room's
    /// corners.
    /// </summary>
    private static IEnumerable<(int X, int Y)> Neighbors4(int x, int y)
    {
        yield return (x + 1, y);
        yield return (x - 1, y);
        yield return (x, y + 1);
        yield return (x, y - 1);
    }
}
