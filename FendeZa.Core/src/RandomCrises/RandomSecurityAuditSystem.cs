/*
 * Runs a periodic internal security spot audit. It picks one compliance check, opens a 24-hour
 * report window, then applies an audit-rating gain or a penalty specific to that check. Update is
 * the entry point: while an audit is active it only watches the deadline and auto-submits;
 * otherwise, at each exact day boundary, it calls TryTrigger, which rolls against a scaled daily
 * chance and consults the shared crisis coordinator. All progress lives in
 * world.RandomSecurityAudit, whose Active and ReportSubmitted flags gate submission. Other systems
 * read the lingering effects through the two multiplier getters, which stay in force after the
 * audit ends.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RandomCrises;

/// <summary>
/// Routine internal security spot audit — separate from Dean CI penetration and escaped-witness MTF hazards.
/// </summary>
public static class RandomSecurityAuditSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        if (world.RandomSecurityAudit.Active)
        {
            // An active audit blocks any new trigger. Past the deadline, auto-submission runs only
            // once, because TrySubmitReport sets ReportSubmitted and clears Active.
            if (!world.RandomSecurityAudit.ReportSubmitted && world.GameMinute >= world.RandomSecurityAudit.DeadlineMinute)
                TrySubmitReport(world, auto: true);

            return;
        }

        // A trigger attempt needs GameMinute to be an exact multiple of 1440 at the moment of the
        // call. A tick that steps from 1430 to 1450 makes no attempt for that boundary.
        if (world.GameMinute % RandomCrisisBalance.MinutesPerGameDay != 0)
            return;

        TryTrigger(world);
    }

    public static bool IsActive(GameWorld world)
        => world.RandomSecurityAudit.Active;

    public static bool CanSubmitReport(GameWorld world)
        => world.RandomSecurityAudit.Active && !world.RandomSecurityAudit.ReportSubmitted;

    /// <summary>
    /// Returns 0.90 while GameDay is below the stored end day. The value −1 means no debuff has
    /// been set.
    /// </summary>
    public static float GetOperationEfficiencyMultiplier(GameWorld world)
    {
        int until = world.RandomSecurityAudit.OperationDebuffUntilDay;
        return until >= 0 && world.GameDay < until
            ? RandomCrisisBalance.SecurityAuditFailEfficiencyMultiplier
            : 1f;
    }

    /// <summary>
    /// Only the single SCP recorded by the last observation failure is affected; any other id gets
    /// 1.
    /// </summary>
    public static float GetObservationRiskMultiplier(GameWorld world, string scpId)
    {
        RandomSecurityAuditState state = world.RandomSecurityAudit;
        if (state.ObservationRiskScpId != scpId)
            return 1f;

        if (state.ObservationRiskUntilDay >= 0 && world.GameDay <= state.ObservationRiskUntilDay)
            return 1f + RandomCrisisBalance.SecurityAuditObservationRiskBonus;

        return 1f;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (!world.RandomSecurityAudit.Active)
            return "";

        // Integer division floors the hours, so 90 minutes left shows as 1h, and a deadline
        // already passed clamps to 0.
        long hoursLeft = Math.Max(0, (world.RandomSecurityAudit.DeadlineMinute - world.GameMinute) / RandomCrisisBalance.MinutesPerGameHour);
        return world.RandomSecurityAudit.ReportSubmitted
            ? "编内安保抽查 · 已提交"
            : $"编内安保抽查 · {GetCheckLabel(world.RandomSecurityAudit.CheckKind)} · 剩余 {hoursLeft}h";
    }

    public static bool IsForecastCandidate(GameWorld world)
    {
        if (world.RandomSecurityAudit.Active)
            return true;

        // This counts evacuated security staff too, while TryTrigger does not, so a site can be a
        // forecast candidate yet still fall short of the trigger headcount.
        int security = world.Personnel.Count(p => p.Type == PersonnelType.Security);
        return security >= RandomCrisisBalance.SecurityAuditMinSecurity;
    }

    /// <summary>
    /// Returns false when no audit is active or the report was already sent. The report is flagged
    /// before evaluation so effects apply only once. The auto flag only changes the failure event
    /// text. Clearing Active afterwards means the next audit must come from a later TryTrigger once
    /// the cooldown allows.
    /// </summary>
    public static bool TrySubmitReport(GameWorld world, bool auto = false)
    {
        RandomSecurityAuditState state = world.RandomSecurityAudit;
        if (!state.Active || state.ReportSubmitted)
            return false;

        state.ReportSubmitted = true;
        bool compliant = EvaluateCompliance(world, state.CheckKind);
        if (compliant)
            ApplyPass(world, state.CheckKind);
        else
            ApplyFail(world, state.CheckKind, auto);

        state.Active = false;
        CassieAlertHelper.Broadcast(
            world,
            compliant ? "SEC-AUD-CLR" : "SEC-AUD-02",
            CassiePriority.Attention,
            compliant ? "Internal security spot audit passed." : "Internal security spot audit failed. Corrective action required.",
            compliant ? "sec:aud:02" : "sec:aud:02",
            cooldownMinutes: 72 * RandomCrisisBalance.MinutesPerGameHour);
        return true;
    }

    /// <summary>
    /// Gates run in this order: minimum day, headcount, cooldown (skipped while LastCooldownDay is
    /// −1), the random roll, then the one-per-day coordinator check. A crisis already started today
    /// therefore stops this audit even after a winning roll. For example, 5 security staff give
    /// 0.016 before scaling, and a NextDouble below the scaled value starts the audit.
    /// </summary>
    private static void TryTrigger(GameWorld world)
    {
        RandomSecurityAuditState state = world.RandomSecurityAudit;
        if (world.GameDay < RandomCrisisBalance.SecurityAuditMinGameDay)
            return;

        int security = world.Personnel.Count(p => p.Type == PersonnelType.Security && !p.Evacuated);
        if (security < RandomCrisisBalance.SecurityAuditMinSecurity)
            return;

        if (world.GameDay - state.LastCooldownDay < RandomCrisisBalance.SecurityAuditCooldownDays && state.LastCooldownDay >= 0)
            return;

        var chance = RandomCrisisBalance.SecurityAuditBaseDailyChance;
        if (world.Personnel.Count(p => p.Type == PersonnelType.Security) >= RandomCrisisBalance.SecurityAuditMinSecurity + 2)
            chance += RandomCrisisBalance.SecurityAuditSecurityBonusChance;
        chance = RandomCrisisTriggerCoordinator.ScaleDailyChance(world, chance);
        if (Random.Shared.NextDouble() >= chance)
            return;

        if (!RandomCrisisTriggerCoordinator.CanTriggerNewCrisisToday(world))
            return;

        // Every check kind except None is eligible, with equal odds.
        SecurityAuditCheckKind[] eligible = Enum.GetValues<SecurityAuditCheckKind>().Where(k => k != SecurityAuditCheckKind.None).ToArray();
        SecurityAuditCheckKind kind = eligible[Random.Shared.Next(eligible.Length)];

        state.Active = true;
        state.CheckKind = kind;
        state.StartedMinute = world.GameMinute;
        state.DeadlineMinute = world.GameMinute + RandomCrisisBalance.SecurityAuditWindowHours * RandomCrisisBalance.MinutesPerGameHour;
        // The cooldown counts from the start day, not from the report day.
        state.LastCooldownDay = world.GameDay;
        state.ReportSubmitted = false;
        // Clearing this lets SendStartAlert fire for the new audit.
        state.StartAlertSent = false;
        RandomCrisisTriggerCoordinator.MarkTriggeredToday(world);

        SendStartAlert(world, kind);
    }

    /// <summary>
    /// Posts a mail, an event and a CASSIE broadcast, guarded by StartAlertSent so they go out only
    /// once per audit. The mail id embeds the start minute, so audits started on different minutes
    /// get distinct ids.
    /// </summary>
    private static void SendStartAlert(GameWorld world, SecurityAuditCheckKind kind)
    {
        RandomSecurityAuditState state = world.RandomSecurityAudit;
        if (state.StartAlertSent)
            return;

        state.StartAlertSent = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.sec.audit.{world.GameMinute}",
            Sender = "内部安保部",
            Subject = "编内安保抽查通知",
            Body = $"内部安保部将于 {RandomCrisisBalance.SecurityAuditWindowHours} 游戏小时内对以下岗位合规项进行抽查：\n\n" +
                   $"· {GetCheckLabel(kind)}\n\n" +
                   "请在简报面板提交合规报告，或于窗口结束前自动判定。\n（本审查与 CI 渗透审查无关。）",
            GameMinute = world.GameMinute
        });

        world.AddEvent(
            "编内安保抽查",
            $"安保部启动岗位抽查：{GetCheckLabel(kind)}。",
            GameEventSeverity.Warning,
            GameEventCategory.Unknown);

        CassieAlertHelper.Broadcast(
            world,
            "SEC-AUD-01",
            CassiePriority.Attention,
            "Internal security spot audit scheduled. Submit compliance report via briefing panel.",
            "sec:aud:01",
            cooldownMinutes: 24 * RandomCrisisBalance.MinutesPerGameHour);
    }

    /// <summary>
    /// Unlisted kinds, including None, count as compliant.
    /// </summary>
    private static bool EvaluateCompliance(GameWorld world, SecurityAuditCheckKind kind)
        => kind switch
        {
            SecurityAuditCheckKind.KeyPostBackup => IsKeyPostCompliant(world),
            SecurityAuditCheckKind.HczEthicsTraining => IsHczTrainingCompliant(world),
            SecurityAuditCheckKind.ObservationRotation => IsObservationCompliant(world),
            SecurityAuditCheckKind.ShiftCoverage => IsShiftCoverageCompliant(world),
            _ => true,
        };

    /// <summary>
    /// Each post passes if its room or office is absent, or if a backup is designated for it. Both
    /// posts must pass.
    /// </summary>
    private static bool IsKeyPostCompliant(GameWorld world)
    {
        bool command = world.GetAllRooms().All(r => r.DefinitionId != "room.management.control")
            || CriticalPostRedundancySystem.GetBackup(world, "room.management.control") is not null;
        bool ethics = !EthicsSystem.HasEthicsOffice(world)
            || CriticalPostRedundancySystem.GetBackup(world, CriticalPostRedundancySystem.EthicsRoomId) is not null;
        return command && ethics;
    }

    /// <summary>
    /// Covers every staff type except D-Class, MTF and MTF candidates. Any one member who is in
    /// training, has a future completion minute, or is housed in a room whose definition id
    /// contains "hcz" without HCZ clearance fails the whole check. A completion minute of 0 or less
    /// is ignored.
    /// </summary>
    private static bool IsHczTrainingCompliant(GameWorld world)
    {
        foreach (StaffMember staff in world.Personnel.Where(p =>
                     p.Type != PersonnelType.DClass && p.Type != PersonnelType.Mtf && p.Type != PersonnelType.MtfCandidate))
        {
            if (EthicsTrainingSystem.IsInTraining(staff, world))
                return false;

            if (staff.EthicsTrainingCompleteAtMinute > 0 && world.GameMinute < staff.EthicsTrainingCompleteAtMinute)
                return false;

            if (staff.HomeRoomId is not null)
            {
                var room = world.FindStructure(staff.HomeRoomId.Value);
                if (room is not null
                    && room.DefinitionId.Contains("hcz", StringComparison.OrdinalIgnoreCase)
                    && !EthicsTrainingSystem.CanEnterHcz(world, staff))
                {
                    return false;
                }
            }
        }

        return true;
    }

    private static bool IsObservationCompliant(GameWorld world)
    {
        // Rotations are created first so that contained SCPs without an entry are included. A post
        // fails only when it has no observers and a vacancy start above 0. Rotations whose room no
        // longer exists are skipped.
        ObservationRotationSystem.EnsureRotationsForContainedScps(world);

        foreach (ObservationRotationEntry entry in world.ObservationProcedure.Rotations)
        {
            var room = world.FindStructure(entry.RoomId);
            if (room is null)
                continue;

            int observers = ObservationStaffSystem.CountObserversForContainment(world, room);
            if (observers < 1 && entry.VacancySinceMinute > 0)
                return false;
        }

        return true;
    }

    /// <summary>
    /// For each shift, counts non-evacuated staff not on mandatory leave for security, scientist
    /// and engineer separately. Each type needs at least one person, and more than one empty slot
    /// fails the check.
    /// </summary>
    private static bool IsShiftCoverageCompliant(GameWorld world)
    {
        int understaffed = 0;
        foreach (WorkShift shift in Enum.GetValues<WorkShift>())
        {
            PersonnelType[] types =
            {
                PersonnelType.Security,
                PersonnelType.Scientist,
                PersonnelType.Engineer,
            };

            foreach (PersonnelType type in types)
            {
                int count = world.Personnel.Count(p =>
                    p.Type == type &&
                    p.AssignedShift == shift &&
                    !p.Evacuated &&
                    !p.OnMandatoryLeave);

                int min = type switch
                {
                    PersonnelType.Security => 1,
                    PersonnelType.Engineer => 1,
                    _ => 1,
                };

                if (count < min)
                    understaffed++;
            }
        }

        return understaffed <= RandomCrisisBalance.SecurityAuditMaxUnderstaffedSlots;
    }

    private static void ApplyPass(GameWorld world, SecurityAuditCheckKind kind)
    {
        // Maps each kind to its rating gain; any kind not listed gets the shift value.
        int auditGain = kind switch
        {
            SecurityAuditCheckKind.KeyPostBackup => RandomCrisisBalance.SecurityAuditPassAuditKeyPost,
            SecurityAuditCheckKind.ObservationRotation => RandomCrisisBalance.SecurityAuditPassAuditObservation,
            SecurityAuditCheckKind.HczEthicsTraining => RandomCrisisBalance.SecurityAuditPassAuditEthics,
            _ => RandomCrisisBalance.SecurityAuditPassAuditShift,
        };

        AuditSystem.AdjustRating(world, auditGain, "编内安保抽查通过");
        world.AddEvent(
            "编内安保抽查",
            $"{GetCheckLabel(kind)} 合规，审计 +{auditGain}。",
            GameEventSeverity.Info,
            GameEventCategory.Unknown);
    }

    /// <summary>
    /// Each kind applies its own penalty. None or an unknown kind applies nothing but still logs
    /// the failure event.
    /// </summary>
    private static void ApplyFail(GameWorld world, SecurityAuditCheckKind kind, bool auto)
    {
        switch (kind)
        {
            case SecurityAuditCheckKind.KeyPostBackup:
                AuditSystem.AdjustRating(world, -RandomCrisisBalance.SecurityAuditFailAuditKeyPost, "关键岗位 B 角缺失");
                world.RandomSecurityAudit.OperationDebuffUntilDay = world.GameDay + RandomCrisisBalance.SecurityAuditDebuffDays;
                break;

            case SecurityAuditCheckKind.HczEthicsTraining:
                AuditSystem.AdjustRating(world, -RandomCrisisBalance.SecurityAuditFailAuditEthics, "HCZ 伦理培训不合规");
                EthicsSystem.OpenResearchOversight(world, "sec.audit.ethics", "HCZ 伦理培训抽查不合格");
                break;

            case SecurityAuditCheckKind.ObservationRotation:
                AuditSystem.AdjustRating(world, -RandomCrisisBalance.SecurityAuditFailAuditObservation, "观察岗缺员");
                // Picks the first vacant rotation in list order, using the same test as
                // IsObservationCompliant. If none matches, no risk window is set, but the rating
                // penalty still stands.
                ObservationRotationEntry? riskEntry = world.ObservationProcedure.Rotations.FirstOrDefault(e =>
                {
                    var room = world.FindStructure(e.RoomId);
                    return room is not null
                        && ObservationStaffSystem.CountObserversForContainment(world, room) < 1
                        && e.VacancySinceMinute > 0;
                });
                if (riskEntry is not null)
                {
                    world.RandomSecurityAudit.ObservationRiskScpId = riskEntry.ScpId;
                    world.RandomSecurityAudit.ObservationRiskUntilDay = world.GameDay + RandomCrisisBalance.SecurityAuditObservationRiskDays;
                }
                break;

            case SecurityAuditCheckKind.ShiftCoverage:
                AuditSystem.AdjustRating(world, -RandomCrisisBalance.SecurityAuditFailAuditShift, "轮班覆盖不足");
                // Fatigue hits every non-evacuated person, not only the three counted types, and
                // is capped at 100.
                foreach (StaffMember staff in world.Personnel.Where(p => !p.Evacuated))
                    staff.Fatigue = Math.Min(100f, staff.Fatigue + RandomCrisisBalance.SecurityAuditFailFatigue);
                break;
        }

        world.AddEvent(
            "编内安保抽查",
            $"{GetCheckLabel(kind)} 不合规{(auto ? "（窗口超时自动判定）" : "")}。",
            GameEventSeverity.Warning,
            GameEventCategory.Unknown);
    }

    private static string GetCheckLabel(SecurityAuditCheckKind kind)
        => kind switch
        {
            SecurityAuditCheckKind.KeyPostBackup => "关键岗位 B 角指定",
            SecurityAuditCheckKind.HczEthicsTraining => "HCZ 伦理必修完成",
            SecurityAuditCheckKind.ObservationRotation => "观察规程空岗",
            SecurityAuditCheckKind.ShiftCoverage => "三班轮班覆盖",
            _ => "—",
        };
}

/// <summary>
/// Throughout this state, −1 marks an unset minute or day. A LastCooldownDay of −1 makes TryTrigger
/// skip the cooldown check.
/// </summary>
public sealed class RandomSecurityAuditState
{
    public bool Active { get; set; }
    public SecurityAuditCheckKind CheckKind { get; set; }
    public long StartedMinute { get; set; } = -1;
    public long DeadlineMinute { get; set; } = -1;
    public int LastCooldownDay { get; set; } = -1;
    public bool ReportSubmitted { get; set; }
    public bool StartAlertSent { get; set; }
    /// <summary>Day when operation efficiency penalty ends.</summary>
    public int OperationDebuffUntilDay { get; set; } = -1;
    /// <summary>
    /// Matched by string equality against the id passed to GetObservationRiskMultiplier.
    /// </summary>
    public string? ObservationRiskScpId { get; set; }
    public int ObservationRiskUntilDay { get; set; } = -1;

    /// <summary>
    /// Returns every field to its initial value. This drops any running audit and any lingering
    /// debuff or risk window, and the cleared LastCooldownDay stops the cooldown from blocking the
    /// next trigger.
    /// </summary>
    public void Reset()
    {
        Active = false;
        CheckKind = SecurityAuditCheckKind.None;
        StartedMinute = -1;
        DeadlineMinute = -1;
        LastCooldownDay = -1;
        ReportSubmitted = false;
        StartAlertSent = false;
        OperationDebuffUntilDay = -1;
        ObservationRiskScpId = null;
        ObservationRiskUntilDay = -1;
    }
}
