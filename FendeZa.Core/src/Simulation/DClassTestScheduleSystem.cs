/*
 * Tracks a periodic test schedule for each contained anomaly that needs one, and runs those tests.
 * Schedules are created when an anomaly is assigned to a room, or by a sweep over all rooms.
 * Update processes them once per new game day: it drops schedules whose room is breached or
 * unpowered, recomputes overdue days, raises due alerts, applies audit penalties and opens neglect
 * oversight cases. When D-class labor is enabled, it also attempts an automatic test.
 * TryExecuteTest picks the test method (volunteer staff, remote proxy or live D-class) from shared
 * world settings and consumes the subject, then CompleteTest reschedules, archives, awards
 * research points and announces.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>D 级定期测试日程：到期预警、逾期机制与定期执行（设计书 15.6）。</summary>
public static class DClassTestScheduleSystem
{
    /// <summary>测试室房间标识。</summary>
    public const string TestChamberRoomId = "room.test.chamber";

    /// <summary>逾期不罚拘留期（游戏日）。</summary>
    private const int GraceDays = 3;

    /// <summary>逾期超过该天数触发伦理委员会监督案件。</summary>
    private const int OverdueEthicsDays = 7;

    /// <summary>执行 D 级活体测试时的伤亡概率。</summary>
    private const float LiveCasualtyChance = 0.15f;

    /// <summary>远程替身测试伤亡概率——低于活体测试。</summary>
    private const float ProxyCasualtyChance = 0.08f;

    /// <summary>完成测试获得的研究加成（点数）。</summary>
    public const int ResearchBonusOnComplete = 120;

    /// <summary>远程替身测试材料损耗（建筑材料）。</summary>
    private const int RemoteProxyMaterialCost = 2;

    /// <summary>远程替身测试执行费用（材料不足时扣除）。</summary>
    private static readonly decimal RemoteProxyCost = 7000m;

    /// <summary>房间放置收容物后创建测试日程。</summary>
    public static void OnScpAssigned(GameWorld world, string scpId)
    {
        var definition = world.ScpRegistry.Get(scpId);
        // Anomalies unknown to the registry, or not needing periodic tests, get no schedule.
        if (definition == null || !definition.RequiresPeriodicDClassTest)
        {
            return;
        }

        // EnsureSchedule ignores a repeated assignment of the same anomaly, so the first due day
        // is kept.
        EnsureSchedule(world, scpId, definition.DClassTestIntervalDays);
    }

    /// <summary>确保所有已收容设施的测试日程存在（建档前放置的收容物）。</summary>
    public static void EnsureSchedulesForContainedScps(GameWorld world)
    {
        // Rescans every room so that two kinds of anomaly get a fresh schedule due one interval
        // after today: those placed before schedules existed, and those whose schedule Update
        // dropped after a breach or power loss.
        foreach (var room in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId))
            {
                continue;
            }

            var definition = world.ScpRegistry.Get(room.AssignedScpId);
            if (definition == null || !definition.RequiresPeriodicDClassTest)
            {
                continue;
            }

            if (!world.DClassTest.Schedules.Any(s => s.ScpId == definition.Id))
            {
                EnsureSchedule(world, definition.Id, definition.DClassTestIntervalDays);
            }
        }
    }

    /// <summary>每日结算逾期惩罚与到期预警。</summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        // Only processes when game time has moved; the day gate below then limits the work to once
        // per new game day, whatever the tick size.
        if (deltaMinutes <= 0)
        {
            return;
        }

        var today = world.GameDay;
        // Only the current day is processed, so if days are skipped between calls, e.g. day 5 then
        // day 8, one overdue penalty is applied rather than three.
        if (today <= world.DClassTest.LastProcessedDay)
        {
            return;
        }

        world.DClassTest.LastProcessedDay = today;

        // Iterates a copy because schedules may be removed from the list inside the loop.
        foreach (var schedule in world.DClassTest.Schedules.ToList())
        {
            // IsScpContained also fails for an unpowered room, so a power loss drops the schedule
            // too, along with its overdue count.
            if (!IsScpContained(world, schedule.ScpId))
            {
                // 收容物脱离收容（转移/死亡）后清理日程
                world.DClassTest.Schedules.Remove(schedule);
                continue;
            }

            if (today < schedule.NextDueDay)
            {
                schedule.OverdueDays = 0;
                continue;
            }

            // Overdue days count from the due day itself: with due day 10, day 14 gives 4, which
            // is past the 3-day grace, so penalties start on day 14.
            schedule.OverdueDays = today - schedule.NextDueDay;
            TryDueAlert(world, schedule, today);

            if (schedule.OverdueDays > GraceDays)
            {
                // Costs 2 audit points on each processed day while the test is overdue beyond the
                // grace period.
                ApplyOverduePenalty(world, schedule, today);
            }

            // 逾期恰好达到 7 天的倍数时打开监督案件（每次逾期周期一次）。
            if (schedule.OverdueDays >= OverdueEthicsDays
                && schedule.OverdueDays % OverdueEthicsDays == 0
                && schedule.OverdueDays == today - schedule.NextDueDay)
            {
                // Opens oversight at overdue days 7, 14, 21 and so on; with due day 10 that means
                // days 17, 24 and onward, provided Update processes those exact days.
                OpenTestNeglectCase(world, schedule.ScpId);
            }

            if (world.DClassLaborEnabled)
            {
                // Auto-execution runs after alerts and penalties, so a test completed here still
                // leaves today's penalty in place.
                TryAutoExecute(world, schedule, today);
            }
        }
    }

    /// <summary>判断某收容物的测试当前能否执行。</summary>
    public static bool CanExecuteTest(GameWorld world, string scpId)
    {
        // Gates automatic runs: labor must be enabled, a schedule must exist, the day must be at
        // most one before the due day, and HasExecutionConditions must pass.
        if (!world.DClassLaborEnabled)
        {
            return false;
        }

        var schedule = GetSchedule(world, scpId);
        if (schedule == null)
        {
            return false;
        }

        // With NextDueDay 20, day 19 is allowed and day 18 is not.
        if (world.GameDay < schedule.NextDueDay - 1) // 允许提前一天手动执行
        {
            return false;
        }

        return HasExecutionConditions(world, scpId);
    }

    /// <summary>执行该收容物的一次定期 D 级测试。</summary>
    public static bool TryExecuteTest(GameWorld world, string scpId, bool manual)
    {
        // A manual call ignores CanExecuteTest's result, so its checks are repeated below for
        // manual runs, apart from the DClassLaborEnabled gate.
        if (!CanExecuteTest(world, scpId) && !manual)
        {
            return false;
        }

        if (manual && !HasExecutionConditions(world, scpId))
        {
            return false;
        }

        var schedule = GetSchedule(world, scpId);
        if (schedule == null)
        {
            return false;
        }

        if (manual && world.GameDay < schedule.NextDueDay - 1)
        {
            return false;
        }

        var definition = world.ScpRegistry.Get(scpId);
        if (definition == null)
        {
            return false;
        }

        // SCP-178 测试暂停时一律中止；否则需消耗护目镜单元。
        if (scpId == "scp-178" && world.Logistics.Scp178TestsSuspended)
        {
            // Checked before goggle consumption, so a suspended test never reaches
            // TryConsumeForTest.
            return false;
        }

        // Called for every anomaly; a false result stops the test.
        if (!Scp178GogglesSystem.TryConsumeForTest(world, scpId))
        {
            return false;
        }

        // 远程替身与编内自愿都不需要 D 级人员。
        if (UsesRemoteProxy(world)
            && world.Balance < RemoteProxyCost
            && world.Logistics.BuildingMaterials < RemoteProxyMaterialCost)
        {
            // Either 7,000 of balance or 2 building materials pays for a proxy run, so it is
            // refused only when both are short.
            return false;
        }

        if (DClassVolunteerTestSystem.UsesVolunteer(world)
            && DClassVolunteerTestSystem.PickVolunteer(world) == null)
        {
            return false;
        }

        // 根据隔离状态决定受试主体
        var result = ConsumeTestSubject(world, scpId);
        // Null when no live D-class or volunteer can be picked.
        if (result == null)
        {
            return false;
        }

        CompleteTest(world, schedule, definition, manual, result);
        return true;
    }

    /// <summary>一次测试的结局明细。</summary>
    private sealed class TestExecutionResult
    {
        /// <summary>
        /// Decides the archived outcome and whether the survivor anomaly roll happens.
        /// </summary>
        public required bool Casualty { get; init; }
        public string? SubjectName { get; init; }
        public required string TestMethod { get; init; }  // "LiveDClass" / "RemoteProxy" / "VolunteerStaff"
        public required bool IsolationCompliant { get; init; }
        /// <summary>
        /// Settable rather than init-only because CompleteTest fills it in after the subject has
        /// been consumed.
        /// </summary>
        public bool AnomalyTriggered { get; set; }
        /// <summary>
        /// Only set for live D-class tests; it raises the research bonus by 20%.
        /// </summary>
        public bool SkillMatched { get; init; }
    }

    /// <summary>获取当前可用测试方式的显示文本。</summary>
    public static string GetActiveTestMethodLabel(GameWorld world)
    {
        if (DClassVolunteerTestSystem.UsesVolunteer(world))
        {
            return $"编内自愿（研究点 ×{DClassVolunteerTestSystem.VolunteerResearchMultiplier:0.#}）";
        }
        if (UsesRemoteProxy(world))
        {
            return "远程替身（¥7,000/次）";
        }
        return "D 级活体";
    }

    /// <summary>计算该收容物的预估研究加成。</summary>
    public static int GetEstimatedResearchBonus(GameWorld world, string scpId)
    {
        // Mirrors the bonus rules in CompleteTest: 192 for volunteers, 102 for a remote proxy, 144
        // for a skill-matched live subject, and 120 otherwise.
        var def = world.ScpRegistry.Get(scpId);
        if (DClassVolunteerTestSystem.UsesVolunteer(world))
        {
            return DClassVolunteerTestSystem.GetEstimatedResearchBonus();
        }
        if (UsesRemoteProxy(world))
        {
            return (int)(ResearchBonusOnComplete * 0.85f);
        }
        var best = DClassSpecializationSystem.PickBestForTest(world, scpId);
        if (best != null && DClassSpecializationSystem.IsSkillMatched(def, best.Background))
        {
            return (int)(ResearchBonusOnComplete * 1.2f);
        }
        return ResearchBonusOnComplete;
    }

    /// <summary>未采用编内自愿、科技「替代测试」已解锁且已启用时，使用远程替身而非 D 级直接测试。</summary>
    public static bool UsesRemoteProxy(GameWorld world)
    {
        // Volunteer testing takes precedence: when it applies, remote proxy is off even if the
        // tech is unlocked and enabled.
        return !DClassVolunteerTestSystem.UsesVolunteer(world)
               && world.UnlockedTechs.Contains("tech.dclass.alternative.testing")
               && world.DClassTest.AlternativeTestingEnabled;
    }

    /// <summary>逾期超过 3 日未测试，收容物突破风险提高至原本的 1.5 倍。</summary>
    public static float GetBreachRiskMultiplier(GameWorld world, string scpId)
    {
        var schedule = GetSchedule(world, scpId);
        if (schedule == null)
        {
            return 1f;
        }

        // Uses the overdue count from the last Update, so the multiplier changes at most once per
        // processed day.
        return schedule.OverdueDays > GraceDays ? 1.5f : 1f;
    }

    /// <summary>日程状态展示文本。</summary>
    public static string GetStatusLabel(GameWorld world, string scpId)
    {
        var schedule = GetSchedule(world, scpId);
        if (schedule == null)
        {
            return "";
        }

        var def = world.ScpRegistry.Get(scpId);
        if (def == null || !def.RequiresPeriodicDClassTest)
        {
            return "";
        }

        // Same threshold as GetBreachRiskMultiplier, so the ×1.5 shown matches the multiplier
        // applied.
        if (schedule.OverdueDays > GraceDays)
        {
            return $"测试逾期 {schedule.OverdueDays} 日 — 突破风险 ×1.5";
        }

        // The test is due but not yet past the grace period.
        if (world.GameDay >= schedule.NextDueDay)
        {
            return $"测试到期（逾期 {schedule.OverdueDays} 日）";
        }

        // Due day 20 seen on day 17 shows 3 days.
        var daysUntil = schedule.NextDueDay - world.GameDay;
        return $"下次测试 {daysUntil} 日后";
    }

    /// <summary>供管理面板列出待测对象。</summary>
    public static IEnumerable<(string ScpId, string Name, string Status)> GetPendingTests(GameWorld world)
    {
        // Sorted by due day so the most urgent come first; uncontained schedules are skipped here
        // but only removed by Update.
        foreach (var schedule in world.DClassTest.Schedules.OrderBy(s => s.NextDueDay))
        {
            if (!IsScpContained(world, schedule.ScpId))
            {
                continue;
            }

            // 列出已到期或 3 日内将到期的项目
            if (world.GameDay >= schedule.NextDueDay - 3 || schedule.OverdueDays != 0)
            {
                var name = world.ScpRegistry.Get(schedule.ScpId)?.Name ?? schedule.ScpId;
                yield return (schedule.ScpId, name, GetStatusLabel(world, schedule.ScpId));
            }
        }
    }

    private static void EnsureSchedule(GameWorld world, string scpId, int intervalDays)
    {
        // Never replaces an existing schedule, so a reassignment keeps the current due day.
        if (world.DClassTest.Schedules.Any(s => s.ScpId == scpId))
        {
            return;
        }

        // Intervals are at least 7 days: a definition interval of 3 becomes 7, while 10 stays 10.
        var interval = Math.Max(7, intervalDays);
        world.DClassTest.Schedules.Add(new ScpTestScheduleEntry
        {
            ScpId = scpId,
            LastTestDay = world.GameDay,
            NextDueDay = world.GameDay + interval
        });
    }

    private static ScpTestScheduleEntry? GetSchedule(GameWorld world, string scpId)
    {
        // Returns the first match; EnsureSchedule keeps one entry per anomaly.
        return world.DClassTest.Schedules.FirstOrDefault(s => s.ScpId == scpId);
    }

    private static bool IsScpContained(GameWorld world, string scpId)
    {
        // Contained means some room holds the anomaly, is powered and is not in Breach; any other
        // containment status counts.
        return world.GetAllRooms().Any(r =>
            r.AssignedScpId == scpId
            && r.ContainmentStatus != ContainmentStatus.Breach
            && r.Powered);
    }

    private static bool HasExecutionConditions(GameWorld world, string scpId)
    {
        // 自愿测试玩法或远程替身测试不需要 D 级人员。
        if (DClassVolunteerTestSystem.UsesVolunteer(world))
        {
            if (DClassVolunteerTestSystem.PickVolunteer(world) == null)
            {
                return false;
            }
        }
        else if (UsesRemoteProxy(world))
        {
            // Either resource pays for the proxy, so this fails only when both are short.
            if (world.Balance < RemoteProxyCost && world.Logistics.BuildingMaterials < RemoteProxyMaterialCost)
            {
                return false;
            }
        }
        else if (world.Personnel.All(p => p.Type != PersonnelType.DClass))
        {
            // Live testing needs at least one D-class on the roster.
            return false;
        }

        // Stricter than IsScpContained: the first room holding the anomaly must be powered and
        // Secure, not merely out of breach.
        var room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == scpId);
        return room != null
               && room.Powered
               && room.ContainmentStatus == ContainmentStatus.Secure;
    }

    /// <summary>消耗测试受试主体（真实 D 级人员或远程替身）。</summary>
    private static TestExecutionResult? ConsumeTestSubject(GameWorld world, string scpId)
    {
        // Isolation compliance cuts each method's casualty chance to 70% of its base value.
        var isolationCompliant = DClassTestIsolationSystem.IsIsolationCompliant(world, scpId);
        var scpDef = world.ScpRegistry.Get(scpId);

        // 编内自愿测试
        if (DClassVolunteerTestSystem.UsesVolunteer(world))
        {
            return ConsumeVolunteerSubject(world, scpId, scpDef, isolationCompliant);
        }

        // 远程替身测试
        if (UsesRemoteProxy(world))
        {
            // Materials are spent first; the 7,000 balance is charged only when fewer than 2
            // materials remain.
            if (world.Logistics.BuildingMaterials >= RemoteProxyMaterialCost)
            {
                world.Logistics.BuildingMaterials -= RemoteProxyMaterialCost;
            }
            else
            {
                world.Balance -= RemoteProxyCost;
            }

            // Compliant gives 0.08 × 0.7 = 0.056; otherwise the chance is 0.08.
            var casualtyChance = isolationCompliant ? 0.08f * 0.7f : ProxyCasualtyChance;
            var casualty = Random.Shared.NextDouble() < casualtyChance;
            if (casualty)
            {
                world.AddEvent("D级测试损耗", "远程替身测试单元在测试中损毁。",
                    GameEventSeverity.Warning, GameEventCategory.Unknown);
                // A proxy loss costs 2 audit points, against 6 for a live casualty, and opens no
                // ethics report.
                AuditSystem.AdjustRating(world, -2, "D级替身测试损毁");
                DClassMonthlyReportSystem.RecordCasualty(world);
            }

            return new TestExecutionResult
            {
                Casualty = casualty,
                SubjectName = "远程替身单元",
                TestMethod = "RemoteProxy",
                IsolationCompliant = isolationCompliant
            };
        }

        // 真实 D 级人员测试（技能匹配）
        var best = DClassSpecializationSystem.PickBestForTest(world, scpId);
        if (best == null)
        {
            // Returns null when no D-class is suitable, which makes TryExecuteTest return false.
            return null;
        }

        var skillMatched = DClassSpecializationSystem.IsSkillMatched(scpDef, best.Background);
        // The live chance is 0.15, or 0.105 when compliant, and is then scaled by the background's
        // multiplier; a multiplier of 2 would give 0.21.
        var isolationCasualty = isolationCompliant ? 0.15f * 0.7f : LiveCasualtyChance;
        isolationCasualty *= DClassSpecializationSystem.GetCasualtyMultiplier(scpDef, best.Background);

        // The subject leaves the roster and its route is cleared whether or not the roll is a
        // casualty.
        world.Personnel.Remove(best);
        EntityPositionSystem.ClearStaffRoute(best.Id);
        var liveCasualty = Random.Shared.NextDouble() < isolationCasualty;
        if (liveCasualty)
        {
            world.AddEvent("D级测试损耗", $"{best.Name} 在 {scpDef?.Name ?? scpId} 测试中损耗。",
                GameEventSeverity.Warning, GameEventCategory.Unknown);
            AuditSystem.AdjustRating(world, -6, "D级测试损耗");
            EthicsSystem.OpenCasualtyReport(world, best.Name);
            DClassMonthlyReportSystem.RecordCasualty(world);
        }

        return new TestExecutionResult
        {
            Casualty = liveCasualty,
            SubjectName = best.Name,
            TestMethod = "LiveDClass",
            IsolationCompliant = isolationCompliant,
            SkillMatched = skillMatched
        };
    }

    /// <summary>消耗编内自愿受试者（高研究产出但高伤亡风险）。</summary>
    private static TestExecutionResult? ConsumeVolunteerSubject(GameWorld world, string scpId, ScpDefinition? scpDef, bool isolationCompliant)
    {
        // Picked again with the same ranking that HasExecutionConditions and TryExecuteTest used.
        var volunteer = DClassVolunteerTestSystem.PickVolunteer(world);
        if (volunteer == null)
        {
            return null;
        }

        // The chance is 0.35, or 0.245 when compliant.
        var casualtyChance = isolationCompliant
            ? DClassVolunteerTestSystem.VolunteerCasualtyChance * 0.7f
            : DClassVolunteerTestSystem.VolunteerCasualtyChance;

        // As with live subjects, the volunteer leaves the roster whatever the roll.
        world.Personnel.Remove(volunteer);
        EntityPositionSystem.ClearStaffRoute(volunteer.Id);
        var casualty = Random.Shared.NextDouble() < casualtyChance;
        if (casualty)
        {
            var targetName = scpDef?.Name ?? scpId;
            world.AddEvent("编内受试伤亡", $"{volunteer.Name} 在 {targetName} 编内自愿测试中伤亡。",
                GameEventSeverity.Critical, GameEventCategory.Unknown);
            AuditSystem.AdjustRating(world, -15, "编内自愿测试伤亡");
            EthicsSystem.OpenVolunteerCasualtyCase(world, volunteer.Name, targetName);
            DClassMonthlyReportSystem.RecordCasualty(world);

            // The announcement is limited to once per 12 × 60 game minutes; the event, the
            // 15-point audit loss and the ethics case happen on every casualty.
            if (!world.Cassie.IsOnResponseCooldown("tst:05", world.GameMinute, 12 * 60))
            {
                world.Cassie.MarkResponseCooldown("tst:05", world.GameMinute);
                world.Cassie.Enqueue(new CassieAnnouncement
                {
                    Code = "TST-05",
                    Headline = "严重事故。",
                    Message = $"编内自愿受试者 {volunteer.Name} 在 {targetName} 测试中伤亡。伦理委员会已启动重案调查。",
                    Priority = CassiePriority.Critical,
                    GameMinute = world.GameMinute,
                    HoldSeconds = 8f
                }, "tst:05", 12 * 60);
            }
        }

        return new TestExecutionResult
        {
            Casualty = casualty,
            SubjectName = volunteer.Name,
            TestMethod = "VolunteerStaff",
            IsolationCompliant = isolationCompliant
        };
    }

    private static void CompleteTest(GameWorld world, ScpTestScheduleEntry entry, ScpDefinition scp, bool manual, TestExecutionResult result)
    {
        var day = world.GameDay;

        // Non-compliant isolation draws its penalty even when the test otherwise succeeds.
        if (!result.IsolationCompliant)
        {
            DClassTestIsolationSystem.ApplyNonCompliantPenalty(world, entry.ScpId, scp);
        }

        if (!result.Casualty)
        {
            // Only survivors can trigger an anomaly; casualties leave AnomalyTriggered false.
            result.AnomalyTriggered = DClassSurvivorAnomalySystem.TryTriggerOnSurvivor(
                world, entry.ScpId, result.IsolationCompliant);
        }

        entry.LastTestDay = day;
        // Rescheduled from the completion day, not the old due day: due on day 10, done on day 14
        // with interval 7 gives a next due day of 21.
        entry.NextDueDay = day + Math.Max(7, scp.DClassTestIntervalDays);
        entry.OverdueDays = 0;
        // Resetting to -1 lets a later overdue period be penalized from its first eligible day.
        entry.LastOverduePenaltyDay = -1;

        world.DClassTest.Archive.Add(new DClassTestRecord
        {
            Day = day,
            ScpId = scp.Id,
            Outcome = result.Casualty ? "Casualty" : "Completed",
            Manual = manual,
            SubjectName = result.SubjectName,
            TestMethod = result.TestMethod,
            IsolationCompliant = result.IsolationCompliant,
            AnomalyTriggered = result.AnomalyTriggered,
            SkillMatched = result.SkillMatched
        });
        // The archive keeps the newest 50 records by dropping the oldest.
        if (world.DClassTest.Archive.Count > 50)
        {
            world.DClassTest.Archive.RemoveAt(0);
        }

        // Methods are matched by their exact strings: 120 becomes 102 for a proxy, 192 for a
        // volunteer or 144 for a skill-matched live subject.
        var researchBonus = ResearchBonusOnComplete;
        if (result.TestMethod == "RemoteProxy")
        {
            researchBonus = (int)(researchBonus * 0.85f);
        }
        else if (result.TestMethod == "VolunteerStaff")
        {
            researchBonus = (int)(researchBonus * DClassVolunteerTestSystem.VolunteerResearchMultiplier);
        }
        else if (result.SkillMatched)
        {
            researchBonus = (int)(researchBonus * 1.2f);
        }
        world.ResearchPoints += researchBonus;

        var methodLabel = result.TestMethod == "RemoteProxy" ? "（远程替身）" : result.TestMethod == "VolunteerStaff" ? "（编内自愿）" : result.SkillMatched ? "（技能匹配）" : "";
        world.AddEvent(
            "D级测试完成",
            $"{scp.Name} 定期 D 级测试已完成{(manual ? "（手动调度）" : "")}{methodLabel}。研究点 +{researchBonus}。",
            GameEventSeverity.Info,
            GameEventCategory.Unknown);

        // SCP-066 安全距离达标计数。
        Scp066SafeDistanceSystem.OnTestComplete(world, scp.Id);

        // The archive notice plays at most once per 24 × 60 game minutes across all anomalies.
        if (world.Cassie.IsOnResponseCooldown("tst:02", world.GameMinute, 24 * 60))
        {
            return;
        }
        world.Cassie.MarkResponseCooldown("tst:02", world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "TST-02",
            Headline = "通知。",
            Message = $"{scp.Name} 定期测试记录已归档。请维持测试日程合规。",
            Priority = CassiePriority.Routine,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f
        }, "tst:02", 24 * 60);
    }

    private static void TryDueAlert(GameWorld world, ScpTestScheduleEntry entry, int day)
    {
        // No due alerts while labor is disabled, although Update still applies overdue penalties.
        if (!world.DClassLaborEnabled)
        {
            return;
        }

        if (day < entry.NextDueDay)
        {
            return;
        }

        // Per-schedule cooldown: the same schedule alerts at most every 3 days.
        if (day - entry.LastDueAlertDay < 3)
        {
            return;
        }

        // Shared cooldown: at most one due alert for any schedule every 3 days, so other due
        // schedules wait their turn.
        if (day - world.DClassTest.LastTst01AlertDay < 3)
        {
            return;
        }

        entry.LastDueAlertDay = day;
        world.DClassTest.LastTst01AlertDay = day;
        var name = world.ScpRegistry.Get(entry.ScpId)?.Name ?? entry.ScpId;
        world.AddEvent(
            "测试日程",
            $"{name} 定期 D 级测试已到期，请调度受试人员。",
            GameEventSeverity.Warning,
            GameEventCategory.Unknown);

        // The spoken announcement has its own 3-day cooldown under the tst:01 key.
        if (world.Cassie.IsOnResponseCooldown("tst:01", world.GameMinute, 3 * 24 * 60))
        {
            return;
        }
        world.Cassie.MarkResponseCooldown("tst:01", world.GameMinute);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "TST-01",
            Headline = "注意。",
            Message = $"{name} 测试日程到期。未执行测试将扣审计分并提高收容突破风险。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 6f
        }, "tst:01", 3 * 24 * 60);
    }

    private static void ApplyOverduePenalty(GameWorld world, ScpTestScheduleEntry entry, int day)
    {
        // Guards against a second deduction on the same day.
        if (entry.LastOverduePenaltyDay == day)
        {
            return;
        }

        entry.LastOverduePenaltyDay = day;
        AuditSystem.AdjustRating(world, -2, "D级测试缺席");
    }

    private static void TryAutoExecute(GameWorld world, ScpTestScheduleEntry entry, int day)
    {
        // At most one automatic attempt per schedule per day, successful or not.
        if (entry.LastAutoAttemptDay == day)
        {
            return;
        }

        if (day < entry.NextDueDay)
        {
            return;
        }

        // Recorded before the attempt, so a failed attempt is not retried the same day.
        entry.LastAutoAttemptDay = day;
        TryExecuteTest(world, entry.ScpId, manual: false);
    }

    private static void OpenTestNeglectCase(GameWorld world, string scpId)
    {
        var name = world.ScpRegistry.Get(scpId)?.Name ?? scpId;
        // Skips while an unresolved ResearchOversight case with this anomaly's test.neglect source
        // is open, so later multiples of 7 do not stack cases.
        var hasOpen = world.EthicsCases.Any(c =>
            !c.IsResolved
            && c.Type == EthicsCaseType.ResearchOversight
            && c.SourceEvent == $"test.neglect.{scpId}");
        if (hasOpen)
        {
            return;
        }

        EthicsSystem.OpenTestNeglectOversight(world, scpId, name);
    }
}
