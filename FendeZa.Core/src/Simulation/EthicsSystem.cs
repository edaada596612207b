/*
 * Runs the ethics committee as a queue of EthicsCase records whose answers move the audit rating,
 * censure level, a research-slowing investigation window, D-class caps and research approvals.
 * Open* methods fill an EthicsCaseOpenRequest and pass it to OpenCase, which sets the id, deadline
 * and hearing requirement and posts a mail and an event. Update expires overdue cases, opens
 * routine audits and cap hearings, and escalates to a Foundation review. ResolveCase demands a
 * statement for hearing cases, then ApplyResolution dispatches to per-type handlers that route
 * audit and censure changes through statement-aware helpers. Static counters and day markers are
 * shared by all worlds, so Reset or RestoreState must run on start or load.
 */
using FendeZa.Core.Build;
using FendeZa.Core.ChaosInsurgency;
using FendeZa.Core.Containment;
using FendeZa.Core.Mtf;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

public static class EthicsSystem {
    /// <summary>
    /// Matched against room definition ids by HasEthicsOffice. Only a powered room with this id
    /// grants the office bonuses: two extra deadline days, one extra censure level before the cap,
    /// a milder ChallengeAuthority penalty and a longer DClassActivation deadline.
    /// </summary>
    public const string EthicsOfficeRoomId = "room.admin.ethics";
    public const int EthicsDClassCapInitial = 12;
    /// <summary>
    /// JustifyExpansion adds this step to the approved cap and clamps the result at
    /// EthicsDClassCapMax. For example, a cap of 24 becomes 28, and a cap of 28 stays 28.
    /// </summary>
    public const int EthicsDClassCapStep = 4;
    public const int EthicsDClassCapMax = 28;
    /// <summary>
    /// Starts 60 days in the past so that the periodic audit can fire at once. With GameDay 0 and a
    /// frequency multiplier of 1, daysSince is 60, which meets the 60-day base cooldown.
    /// </summary>
    private static int _lastRoutineAuditDay = -60;
    /// <summary>
    /// Set to -1 so that the first Update on any non-negative game day runs the proactive cap
    /// check. After that it holds the last checked day, which limits the check to once per day.
    /// </summary>
    private static int _lastDClassCapCheckDay = -1;
    /// <summary>
    /// Incremented before each case is built and combined with GameMinute in the case id. This
    /// keeps ids distinct for cases opened in the same minute.
    /// </summary>
    private static int _caseCounter;
    /// <summary>
    /// Used to turn day counts into minutes for deadlines, freezes and investigations. For example,
    /// a 7-day investigation lasts 7 × 1440 = 10080 minutes.
    /// </summary>
    private const long MinutesPerDay = 1440L;
    /// <summary>
    /// Research multiplier applied during an investigation, unless the advisor system supplies a
    /// value below 1.
    /// </summary>
    private const float InvestigationResearchMultiplier = 0.85f;
    private const int InvestigationDays = 7;
    /// <summary>
    /// Serves as the 30-day D-class replenish freeze and as the number of days passed to
    /// HaltResearch. Update also compares it with SiteAuditRating, so an audit rating under 30 is
    /// one of the escalation conditions.
    /// </summary>
    private const int DClassReplenishFreezeDays = 30;

    /// <summary>
    /// Static state survives between worlds. Call this for a new game, or the case numbering and
    /// audit timing will carry over from the previous session. It also resets the anonymous-tip
    /// subsystem.
    /// </summary>
    public static void Reset() {
        _caseCounter = 0;
        _lastRoutineAuditDay = -60;
        _lastDClassCapCheckDay = -1;
        EthicsAnonymousTipSystem.Reset();
    }

    /// <summary>
    /// Restores the case counter, clamped to at least 0, and the last routine-audit day from saved
    /// data. The cap-check day is not included, so it keeps its current in-memory value.
    /// </summary>
    public static void RestoreState(int caseCounter, int lastRoutineAuditDay) {
        _caseCounter = Math.Max(0, caseCounter);
        _lastRoutineAuditDay = lastRoutineAuditDay;
    }

    public static int GetCaseCounter() => _caseCounter;

    public static int GetLastRoutineAuditDay() => _lastRoutineAuditDay;

    /// <summary>
    /// Any matching room counts, and the room must be powered. Losing power removes every office
    /// bonus at the next check.
    /// </summary>
    public static bool HasEthicsOffice(GameWorld world) {
        return world.GetAllRooms().Any(r => r.DefinitionId == EthicsOfficeRoomId && r.Powered);
    }

    /// <summary>
    /// The comparison is strict, so the investigation ends exactly at
    /// EthicsInvestigationUntilMinute. Setting that minute to the current minute or earlier ends it
    /// at once.
    /// </summary>
    public static bool IsUnderInvestigation(GameWorld world) {
        return world.EthicsInvestigationUntilMinute > world.GameMinute;
    }

    /// <summary>
    /// Outside an investigation the result is 1. Inside one, an advisor multiplier below 1 replaces
    /// the flat 0.85. For example, an advisor value of 0.9 gives 0.9, and an advisor value of 1.0
    /// gives 0.85.
    /// </summary>
    public static float GetResearchMultiplier(GameWorld world) {
        if (!IsUnderInvestigation(world)) {
            return 1f;
        }

        var advisorMultiplier = EthicsAdvisorSystem.GetResearchMultiplier(world);
        return advisorMultiplier < 1f ? advisorMultiplier : InvestigationResearchMultiplier;
    }

    /// <summary>
    /// Both queries are lazy LINQ over the live list, so they reflect cases added or resolved after
    /// the call. Resolved cases are ordered by opening minute, newest first.
    /// </summary>
    public static IEnumerable<EthicsCase> GetPendingCases(GameWorld world) {
        return world.EthicsCases.Where(c => !c.IsResolved);
    }

    public static IEnumerable<EthicsCase> GetResolvedCases(GameWorld world) {
        return world.EthicsCases.Where(c => c.IsResolved).OrderByDescending(c => c.OpenedAtMinute);
    }

    /// <summary>
    /// Most Open* methods use this as a duplicate guard, which allows at most one unresolved case
    /// of a given type. Types shared by several openers, such as ResearchOversight or RoutineAudit,
    /// block each other through this check.
    /// </summary>
    public static bool HasPendingCaseOfType(GameWorld world, EthicsCaseType type) {
        return world.EthicsCases.Any(c => !c.IsResolved && c.Type == type);
    }

    /// <summary>
    /// Expiry runs first, so a routine audit that just timed out no longer counts as pending when
    /// TryRoutineAudit checks for one in the same tick.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes) {
        ExpireOverdueCases(world);
        TryRoutineAudit(world);
        TryProactiveDClassCapHearing(world);
        EthicsCommitteeSchismSystem.TryTrigger(world);

        // Escalation needs three things: censure of at least 3, an audit rating below 30, and no
        // Foundation review already running.
        if (world.EthicsCensureLevel >= 3 &&
            world.SiteAuditRating < DClassReplenishFreezeDays &&
            !AuditSystem.IsUnderFoundationReview(world)) {
            AuditSystem.StartFoundationReview(world, 5);
            world.AddEvent("基金会审查", "伦理训诫已达上限且审计评级过低，O5 议会启动专项审查。", GameEventSeverity.Critical, GameEventCategory.Unknown);
            // Censure drops back to 0 once the review starts, so the condition cannot fire again
            // on the next tick.
            world.EthicsCensureLevel = 0;
        }
    }

    /// <summary>
    /// The D-class count comes from StaffQuotaSystem's housed count for the flagged staff group,
    /// not from the ethics case data.
    /// </summary>
    public static int GetDClassCount(GameWorld world) =>
        StaffQuotaSystem.GetHousedCount(world, true);

    /// <summary>
    /// Three gates are checked in order: an active replenish freeze, the count reaching the
    /// approved cap, and a pending cap hearing. Any one of them refuses the addition.
    /// </summary>
    public static bool CanAddDClass(GameWorld world) {
        if (world.GameMinute < world.DClassReplenishFrozenUntilMinute) {
            return false;
        }

        if (GetDClassCount(world) >= world.EthicsApprovedDClassCap) {
            return false;
        }

        if (HasPendingCaseOfType(world, EthicsCaseType.DClassCapHearing)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The freeze message takes priority over the hearing-needed message. The housing capacity is
    /// shown beside the ethics cap, but it does not affect either gate.
    /// </summary>
    public static string GetDClassEthicsCapStatus(GameWorld world) {
        var count = GetDClassCount(world);
        var housing = StaffQuotaSystem.GetHousingCapacity(world, true);
        if (world.GameMinute < world.DClassReplenishFrozenUntilMinute) {
            return $"伦理编制 {count}/{world.EthicsApprovedDClassCap}（宿舍 {housing}）· 补充冻结中";
        }

        if (count >= world.EthicsApprovedDClassCap) {
            return $"伦理编制 {count}/{world.EthicsApprovedDClassCap}（宿舍 {housing}）· 须听证";
        }

        return $"伦理编制 {count}/{world.EthicsApprovedDClassCap}（宿舍 {housing}）";
    }

    /// <summary>
    /// Opens a hearing only when none is pending and the count has reached the cap. The tier in
    /// SourceEvent increases with each granted expansion, so successive hearings carry different
    /// keys.
    /// </summary>
    public static bool TryOpenDClassCapHearing(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.DClassCapHearing)) {
            return false;
        }

        var count = GetDClassCount(world);
        if (count < world.EthicsApprovedDClassCap) {
            return false;
        }

        var housing = StaffQuotaSystem.GetHousingCapacity(world, true);
        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.DClassCapHearing,
            Title = "D 级编制伦理听证",
            Description = NarrativeCatalog.FormatDClassCapHearingDescription(
                count, world.EthicsApprovedDClassCap, housing),
            Severity = GameEventSeverity.Warning,
            SourceEvent = $"dclass.cap.{world.EthicsDClassCapHearingTier}",
            ContextValue = count,
        });
        return true;
    }

    /// <summary>
    /// Returns true only when CanAddDClass passes. A refusal caused by a freeze or a pending
    /// hearing returns false without opening a new hearing. A refusal caused by the cap tries to
    /// open one.
    /// </summary>
    public static bool RequestDClassExpansionCheck(GameWorld world) {
        if (CanAddDClass(world)) {
            return true;
        }

        if (GetDClassCount(world) >= world.EthicsApprovedDClassCap) {
            TryOpenDClassCapHearing(world);
        }

        return false;
    }

    /// <summary>
    /// Only unresolved cases that require a hearing accept a statement. A later call overwrites the
    /// earlier statement, and the last statement stored before ResolveCase is the one that counts.
    /// </summary>
    public static bool SetHearingStatement(GameWorld world, string caseId, EthicsHearingStatement statement) {
        var ethicsCase = world.EthicsCases.FirstOrDefault(c => c.Id == caseId && !c.IsResolved);
        if (ethicsCase == null || !ethicsCase.RequiresHearing) {
            return false;
        }

        ethicsCase.SelectedStatement = statement;
        world.AddEvent("听证陈述", $"已记录听证陈述：{GetStatementLabel(statement)}。", GameEventSeverity.Info, GameEventCategory.Unknown);
        return true;
    }

    /// <summary>
    /// Hearing cases get all four statements, and other cases get an empty array. The same
    /// statement set is offered regardless of case type.
    /// </summary>
    public static EthicsHearingStatement[] GetAvailableStatements(EthicsCase ethicsCase) {
        if (!ethicsCase.RequiresHearing) {
            return Array.Empty<EthicsHearingStatement>();
        }

        return new[] {
            EthicsHearingStatement.FullCooperation,
            EthicsHearingStatement.ProceduralDefense,
            EthicsHearingStatement.NecessityDefense,
            EthicsHearingStatement.ChallengeAuthority,
        };
    }

    public static string GetStatementLabel(EthicsHearingStatement statement) => statement switch {
        EthicsHearingStatement.FullCooperation => "全面配合调查",
        EthicsHearingStatement.ProceduralDefense => "援引现有规程",
        EthicsHearingStatement.NecessityDefense => "必要性抗辩",
        EthicsHearingStatement.ChallengeAuthority => "质疑委员会权限",
        _ => "—",
    };

    /// <summary>
    /// Formats the pair from PreviewOutcome. A positive audit change gets a plus sign, a negative
    /// one keeps its minus, and zero reads as unchanged. Censure values of 2 or more use the
    /// numeric form.
    /// </summary>
    public static string GetOutcomePreview(GameWorld world, EthicsCase ethicsCase,
        EthicsHearingStatement? statement, EthicsResolution resolution) {
        var (audit, censure) = PreviewOutcome(world, ethicsCase, statement, resolution);
        var auditText = audit > 0 ? $"审计 +{audit}" : audit < 0 ? $"审计 {audit}" : "审计 不变";
        var censureText = censure switch {
            0 => "无训诫",
            1 => "训诫 +1",
            _ => $"训诫 +{censure}",
        };
        return $"{auditText} · {censureText}";
    }

    public static string GetOutcomePreviewWithPrecedent(GameWorld world, EthicsCase ethicsCase,
        EthicsHearingStatement? statement, EthicsResolution resolution) {
        var preview = GetOutcomePreview(world, ethicsCase, statement, resolution);
        // The precedent hint comes from EthicsPrecedentCatalog and is appended only when it is
        // non-null. The numeric preview does not include the +1 precedent audit bonus.
        var hint = EthicsPrecedentCatalog.GetPrecedentHint(ethicsCase, statement, resolution);
        return hint == null ? preview : $"{preview} · {hint}";
    }

    /// <summary>
    /// Research vetoes are deduplicated per technology, not per type, so several techs can have
    /// open vetoes at once.
    /// </summary>
    public static bool HasPendingResearchVeto(GameWorld world, string techId) =>
        world.EthicsCases.Any(c => !c.IsResolved && c.Type == EthicsCaseType.ResearchVeto && c.RelatedTechId == techId);

    /// <summary>
    /// Records the interrogation depth before opening the case. Wrongful-accusation cases share
    /// this case type, so a pending one also blocks this method.
    /// </summary>
    public static void OpenCiInfiltrationReview(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.CiInfiltrationReview)) {
            return;
        }

        world.CiInsurgency.LastCompletedReviewDepth = CiReviewDepth.Interrogation;
        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.CiInfiltrationReview,
            Title = "CI 渗透隔离审讯",
            Description = "内部审查升级至隔离审讯。请在人员列表指认嫌疑人后，选择「确认指认」提交伦理复核。误指认编内人员将引发重大伦理问责。",
            Severity = GameEventSeverity.Critical,
            SourceEvent = $"ci.review.{world.GameMinute}",
        });
    }

    /// <summary>
    /// This method has no duplicate guard, so each call opens a new accountability case. It reuses
    /// the CiInfiltrationReview type, so it resolves through the infiltration-review handler and
    /// its pending accusation.
    /// </summary>
    public static void OpenCiWrongfulAccusation(GameWorld world, string personName) {
        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.CiInfiltrationReview,
            Title = "误指认问责 — 内部审查",
            Description = $"对 {personName} 的 CI 指认经复核不成立。伦理委员会要求提交说明并评估处分等级。",
            Severity = GameEventSeverity.Critical,
            RelatedPersonName = personName,
            SourceEvent = $"ci.wrongful.{world.GameMinute}",
        });
    }

    /// <summary>
    /// If the registry returns null for the id, the raw scpId is used in the title and description.
    /// SourceEvent includes both the SCP and the minute, but duplicates are still blocked by type.
    /// </summary>
    public static void OpenCiTheftAccountability(GameWorld world, string scpId) {
        if (HasPendingCaseOfType(world, EthicsCaseType.CiTheftAccountability)) {
            return;
        }

        var scp = world.ScpRegistry.Get(scpId);
        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.CiTheftAccountability,
            Title = $"CI 失窃问责 — {scp?.Name ?? scpId}",
            Description = $"混沌分裂者已成功窃取 {scp?.Name ?? scpId}。须向 O5 提交安保失效说明并修订收容规程。",
            Severity = GameEventSeverity.Critical,
            RelatedScpId = scpId,
            SourceEvent = $"ci.theft.{scpId}.{world.GameMinute}",
        });
    }

    /// <summary>
    /// Follows the same pattern as the CI theft case, with a separate case type. A pending
    /// Serpent's Hand case does not block a CI theft case, and the reverse is also true.
    /// </summary>
    public static void OpenSerpentHandTheftAccountability(GameWorld world, string scpId) {
        if (HasPendingCaseOfType(world, EthicsCaseType.SerpentHandTheftAccountability)) {
            return;
        }

        var scp = world.ScpRegistry.Get(scpId);
        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.SerpentHandTheftAccountability,
            Title = $"蛇之手失窃问责 — {scp?.Name ?? scpId}",
            Description = $"蛇之手已成功窃取 {scp?.Name ?? scpId}。须说明门禁与 MTF 拦截失效原因，并修订收容规程。",
            Severity = GameEventSeverity.Critical,
            RelatedScpId = scpId,
            SourceEvent = $"sh.theft.{scpId}.{world.GameMinute}",
        });
    }

    public static void OpenMarshallCarterTrade(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.MarshallCarterTrade)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.MarshallCarterTrade,
            Title = "MC&D 违禁品交易问责",
            Description = "伦理委员会收到 Marshall Carter & Dark 账外交易线索。须说明采购来源、用途与保密帷幕风险。",
            Severity = GameEventSeverity.Critical,
            SourceEvent = $"mcd.trade.{world.GameMinute}",
        });
    }

    public static void OpenCogInfiltrationAccountability(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.CogInfiltrationAccountability)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.CogInfiltrationAccountability,
            Title = "破碎之神渗透调查",
            Description = "工程师区发现齿轮教派意识形态活动迹象。须说明调查范围与编内人员接触记录。",
            Severity = GameEventSeverity.Warning,
            SourceEvent = $"cog.infiltration.{world.GameMinute}",
        });
    }

    /// <summary>
    /// The related SCP is fixed to scp-610 rather than passed in.
    /// </summary>
    public static void OpenFleshCultInquiry(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.FleshCultInquiry)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.FleshCultInquiry,
            Title = "欲肉教派接触审查",
            Description = "安保截获欲肉教派（Sarkicism）与 SCP-610 邻域的异常接触。须说明是否扩大生物检疫。",
            Severity = GameEventSeverity.Critical,
            RelatedScpId = "scp-610",
            SourceEvent = $"flesh.contact.{world.GameMinute}",
        });
    }

    /// <summary>
    /// Hearing is always required for this type. At most one review is open at a time, even if
    /// several SCPs are involved.
    /// </summary>
    public static void OpenGocJointOpLethalForceReview(GameWorld world, string scpId) {
        if (HasPendingCaseOfType(world, EthicsCaseType.GocJointOpLethalForceReview)) {
            return;
        }

        var scp = world.ScpRegistry.Get(scpId);
        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.GocJointOpLethalForceReview,
            Title = $"GOC 联合作战武力审查 — {scp?.Name ?? scpId}",
            Description = $"GOC PHYSICS QRF 参与 {scp?.Name ?? scpId} 重收容行动。该异常须活体回收，须说明 GOC 武力使用授权。",
            Severity = GameEventSeverity.Critical,
            RelatedScpId = scpId,
            SourceEvent = $"goc.joint.{scpId}.{world.GameMinute}",
        });
    }

    /// <summary>
    /// The injury count is stored in ContextValue and shown in the description. It does not affect
    /// the deadline, the hearing requirement or the resolution effects.
    /// </summary>
    public static void OpenCiSupplyPoisonInquiry(GameWorld world, int injuryCount) {
        if (HasPendingCaseOfType(world, EthicsCaseType.CiSupplyPoisonInquiry)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.CiSupplyPoisonInquiry,
            Title = "CI 供应链投毒问责",
            Description = $"后勤供应链遭 CI 渗透污染，已造成 {injuryCount} 起编内人员伤病。须说明溯源措施与后续防护方案。",
            Severity = GameEventSeverity.Critical,
            ContextValue = injuryCount,
            SourceEvent = $"ci.poison.{world.GameMinute}",
        });
    }

    public static void OpenCiDoubleAgentInquiry(GameWorld world, string personName) {
        if (HasPendingCaseOfType(world, EthicsCaseType.CiDoubleAgentInquiry)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.CiDoubleAgentInquiry,
            Title = "双面间谍误杀问责",
            Description = $"人事复核发现被清除人员 {personName} 无 CI 关联记录。内部审查可能误杀忠诚编内人员，伦理委员会启动重案调查。",
            Severity = GameEventSeverity.Critical,
            RelatedPersonName = personName,
            SourceEvent = $"ci.double.{world.GameMinute}",
        });
    }

    public static void OpenCiDefectionInquiry(GameWorld world, string personName) {
        if (HasPendingCaseOfType(world, EthicsCaseType.CiDefectionInquiry)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.CiDefectionInquiry,
            Title = "CI 策反处置问责",
            Description = $"安保 {personName} 策反窗口结束仍未清除。须说明内部审查延误原因与后续编制管控措施。",
            Severity = GameEventSeverity.Warning,
            RelatedPersonName = personName,
            SourceEvent = $"ci.defect.{world.GameMinute}",
        });
    }

    public static void OpenAnonymousTipCase(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.AnonymousTip)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.AnonymousTip,
            Title = "内部匿名举报",
            Description = "员工匿名渠道举报站点存在规程违规或安全隐患。须决定深入调查、搁置处理或驳回为恶意举报。",
            Severity = GameEventSeverity.Warning,
            SourceEvent = $"anonymous.tip.{world.GameMinute}",
        });
    }

    /// <summary>
    /// Guarded per technology through HasPendingResearchVeto. SourceEvent contains no minute, so
    /// repeated vetoes of the same tech share one key.
    /// </summary>
    public static void OpenResearchVetoCase(GameWorld world, string techId) {
        if (HasPendingResearchVeto(world, techId)) {
            return;
        }

        var tech = world.TechRegistry.Get(techId);
        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.ResearchVeto,
            Title = $"研究伦理否决审查 — {tech?.Name ?? techId}",
            Description = $"伦理委员会对进行中的「{tech?.Name ?? techId}」启动一票否决程序。可选择立即 halt、继续监督或暂停审查。",
            Severity = GameEventSeverity.Warning,
            RelatedTechId = techId,
            SourceEvent = $"research.veto.{techId}",
        });
    }

    /// <summary>
    /// Once EthicsSchismResolved is set, the case is never reopened. This class only reads that
    /// flag.
    /// </summary>
    public static void OpenCommitteeSchismCase(GameWorld world) {
        if (world.EthicsSchismResolved) {
            return;
        }

        if (HasPendingCaseOfType(world, EthicsCaseType.CommitteeSchism)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.CommitteeSchism,
            Title = "伦理委员会内部分歧",
            Description = "伦理委员就近期重案处理方式出现严重分歧。站点主管须选择支持务实派、人道派，或拒绝介入。",
            Severity = GameEventSeverity.Critical,
            SourceEvent = "committee.schism",
        });
    }

    public static void OpenO5SalvoVetoReview(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.O5SalvoVetoReview)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.O5SalvoVetoReview,
            Title = "O5-7 齐射否决 — 事后评估",
            Description = "O5-7 中止了全面毁灭齐射。伦理委员会须评估主管是否过度依赖核选项预备。",
            Severity = GameEventSeverity.Warning,
            SourceEvent = "o5.veto.review",
        });
    }

    public static void OpenChemicalSealReview(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.ChemicalSealReview)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.ChemicalSealReview,
            Title = "全站化学封存 — 伦理审查",
            Description = "站点执行了全站化学封存协议。须评估化学静滞对人员与 loose 异常处置的合规性。",
            Severity = GameEventSeverity.Warning,
            SourceEvent = "chem.seal.review",
        });
    }

    /// <summary>
    /// Unlike StartInvestigation, this overwrites the end minute unconditionally. A call for 3 days
    /// during an investigation with 10 days left ends it after 3 days.
    /// </summary>
    public static void StartInvestigationPublic(GameWorld world, int days) {
        world.EthicsInvestigationUntilMinute = world.GameMinute + days * MinutesPerDay;
        world.AddEvent("伦理调查", $"伦理委员会启动站点调查，持续 {days} 天。研究产出临时下调。", GameEventSeverity.Warning);
    }

    /// <summary>
    /// Refuses when approval is already granted or a request is pending. Otherwise it opens the
    /// case and marks the approval as pending. The deadline is 16 days with a powered office (14
    /// plus the 2-day bonus) and 7 days without one, before any redundancy reduction.
    /// </summary>
    public static bool RequestDClassApproval(GameWorld world) {
        if (world.DClassEthicsApproved) {
            return false;
        }

        if (HasPendingCaseOfType(world, EthicsCaseType.DClassActivation)) {
            return false;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.DClassActivation,
            Title = "D 级测试劳务伦理申请",
            Description = NarrativeCatalog.FormatDClassActivationCaseDescription(),
            Severity = GameEventSeverity.Warning,
        });
        world.DClassApprovalPending = true;
        return true;
    }

    public static bool NeedsResearchApproval(GameWorld world, TechDefinition tech) {
        return tech.RequiresEthicsApproval && !IsResearchApproved(world, tech.Id);
    }

    /// <summary>
    /// A null or exempt technology counts as approved. For a tech that requires approval, only
    /// membership in EthicsApprovedResearchIds returns true. Any other case returns false, whether
    /// or not a denial window is running.
    /// </summary>
    public static bool IsResearchApproved(GameWorld world, string techId) {
        var tech = world.TechRegistry.Get(techId);
        if (tech == null || !tech.RequiresEthicsApproval) {
            return true;
        }

        if (world.EthicsApprovedResearchIds.Contains(techId)) {
            return true;
        }

        if (world.ResearchEthicsDeniedUntil.TryGetValue(techId, out var deniedUntil) &&
            world.GameMinute < deniedUntil) {
            return false;
        }

        return false;
    }

    public static bool HasPendingResearchApproval(GameWorld world, string techId) {
        return world.EthicsCases.Any(c =>
            !c.IsResolved && c.Type == EthicsCaseType.ResearchApproval && c.RelatedTechId == techId);
    }

    /// <summary>
    /// Unlike IsResearchApproved, an unknown tech returns false here. A new request is also refused
    /// during a denial window set by DenyResearch, which lasts 20160 minutes, or 14 days.
    /// </summary>
    public static bool RequestResearchApproval(GameWorld world, string techId) {
        var tech = world.TechRegistry.Get(techId);
        if (tech == null || !tech.RequiresEthicsApproval) {
            return false;
        }

        if (IsResearchApproved(world, techId)) {
            return false;
        }

        if (HasPendingResearchApproval(world, techId)) {
            return false;
        }

        if (world.ResearchEthicsDeniedUntil.TryGetValue(techId, out var deniedUntil) &&
            world.GameMinute < deniedUntil) {
            return false;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.ResearchApproval,
            Title = $"研究立项审查 — {tech.Name}",
            Description = $"伦理委员会须审查「{tech.Name}」的立项申请。{tech.Description}",
            Severity = GameEventSeverity.Warning,
            RelatedTechId = techId,
        });
        return true;
    }

    /// <summary>
    /// Opens at most one pending casualty report. The follow-up mail is added only when the audit
    /// rating is below 50. The mail id uses the minute, so two reports in the same minute share a
    /// mail id.
    /// </summary>
    public static void OpenCasualtyReport(GameWorld world, string victimName) {
        if (HasPendingCaseOfType(world, EthicsCaseType.CasualtyReport)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.CasualtyReport,
            Title = "D 级损耗报告",
            Description = NarrativeCatalog.FormatCasualtyReportCaseDescription(victimName),
            Severity = GameEventSeverity.Warning,
            RelatedPersonName = victimName,
        });

        if (world.SiteAuditRating < 50) {
            world.Mails.Add(new MailMessage {
                Id = $"mail.ethics.dclass.casualty.{world.GameMinute}",
                Sender = "伦理委员会",
                Subject = "D 级损耗伦理跟进",
                Body = NarrativeCatalog.FormatDClassCasualtyAuditMail(victimName),
                GameMinute = world.GameMinute,
            });
        }
    }

    /// <summary>
    /// Censure is raised as soon as the case opens, before any resolution. Resolving with
    /// CooperateInvestigation or DisputeLiability can raise it again. The SCP name is passed into
    /// RelatedScpId.
    /// </summary>
    public static void OpenVolunteerCasualtyCase(GameWorld world, string victimName, string scpName) {
        if (HasPendingCaseOfType(world, EthicsCaseType.VolunteerCasualty)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.VolunteerCasualty,
            Title = $"编内自愿测试伤亡 — {victimName}",
            Description = NarrativeCatalog.FormatVolunteerCasualtyCaseDescription(victimName, scpName),
            Severity = GameEventSeverity.Critical,
            RelatedPersonName = victimName,
            RelatedScpId = scpName,
        });

        RaiseCensure(world, $"编内自愿测试伤亡：{victimName}");
        world.Mails.Add(new MailMessage {
            Id = $"mail.ethics.volunteer.casualty.{world.GameMinute}",
            Sender = "伦理委员会",
            Subject = "编内自愿测试伦理重案",
            Body = NarrativeCatalog.FormatVolunteerCasualtyAuditMail(victimName, scpName),
            GameMinute = world.GameMinute,
        });
    }

    /// <summary>
    /// Work-injury cases have no duplicate guard. ExpireOverdueCases skips them, so they stay open
    /// past their deadline until they are resolved.
    /// </summary>
    public static void OpenWorkInjuryCase(GameWorld world, string title, string description, string personName,
        string sourceEvent) {
        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.WorkInjuryDetermination,
            Title = title,
            Description = description,
            Severity = GameEventSeverity.Warning,
            RelatedPersonName = personName,
            SourceEvent = sourceEvent,
        });
    }

    /// <summary>
    /// Raises censure with no case attached, so hearing statements can neither suppress it nor add
    /// to it.
    /// </summary>
    public static void ApplyExternalCensure(GameWorld world, string reason) {
        RaiseCensure(world, reason);
    }

    /// <summary>
    /// The key is per SCP, so breaches of different SCPs each get their own accountability case. A
    /// second breach of the same SCP is ignored while its case is open.
    /// </summary>
    public static void OpenBreachAccountability(GameWorld world, string scpName, string scpId, int daysLoose) {
        var key = $"breach.{scpId}";
        if (world.EthicsCases.Any(c => !c.IsResolved && c.Type == EthicsCaseType.BreachAccountability && c.SourceEvent == key)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.BreachAccountability,
            Title = $"突破问责 — {scpName}",
            Description = NarrativeCatalog.FormatBreachAccountabilityCaseDescription(scpName, daysLoose),
            Severity = GameEventSeverity.Warning,
            RelatedScpId = scpId,
            SourceEvent = key,
        });
    }

    /// <summary>
    /// Uses the BreachAccountability type with a per-incident key. The duplicate check matches the
    /// key across all types, so it coexists with an open accountability case for the same SCP.
    /// </summary>
    public static void OpenPostBreachReviewCase(GameWorld world, BreachIncidentRecord record) {
        var key = $"postmortem.{record.ScpId}.{record.IncidentId}";
        if (world.EthicsCases.Any(c => !c.IsResolved && c.SourceEvent == key)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.BreachAccountability,
            Title = $"突破复盘 — {record.ScpName}",
            Description = NarrativeCatalog.FormatPostBreachReviewCaseDescription(record),
            Severity = GameEventSeverity.Warning,
            RelatedScpId = record.ScpId,
            SourceEvent = key,
        });
    }

    public static void OpenDeceptionContradictionCase(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.DeceptionProtocolIncident)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.DeceptionProtocolIncident,
            Title = "通讯欺骗协议矛盾",
            Description = "欺骗协议生效期间发生真实危机响应，对外广播与站内处置不一致。伦理委员会须审查此次误导性通讯是否造成渗透风险或人员混乱。",
            Severity = GameEventSeverity.Warning,
            SourceEvent = $"deception.contradiction.{world.GameMinute}",
        });
    }

    public static void OpenBlackMarketProcurement(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.BlackMarketProcurement)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.BlackMarketProcurement,
            Title = "违禁收容材料采购调查",
            Description = "审计线索显示站点通过非官方渠道采购违禁收容材料。伦理委员会要求说明资金来源与用途。",
            Severity = GameEventSeverity.Warning,
            SourceEvent = "blackmarket",
        });
    }

    public static void OpenGocIntelSharingReview(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.GocIntelSharingReview)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.GocIntelSharingReview,
            Title = "情报外泄审查 — GOC 共享协议",
            Description = "深度情报共享后，内部安全部发现编内收容布局摘要可能经 GOC 渠道外泄。伦理委员会要求说明共享范围、O5 授权链与补救措施。",
            Severity = GameEventSeverity.Warning,
            SourceEvent = "goc.intel.share",
        });
    }

    public static void OpenEpidemicO5BioTeamCase(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.EpidemicO5BioTeam)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.EpidemicO5BioTeam,
            Title = "O5 生物特遣队进驻",
            Description = "主管申请 O5 生物特遣队紧急接管检疫区。编内医护与工程师须配合移交，并说明疫情来源与初期处置延误。",
            Severity = GameEventSeverity.Warning,
            SourceEvent = "epidemic.o5.bio",
        });
    }

    public static void OpenEpidemicQuarantineFailureCase(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.EpidemicQuarantineFailure)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.EpidemicQuarantineFailure,
            Title = "疫情隔离超时问责",
            Description = "分区检疫封锁超过 7 游戏日仍未解除。编内人员 hygiene 全面恶化，伦理委员会要求提交感染控制失败说明与伤亡预估。",
            Severity = GameEventSeverity.Critical,
            SourceEvent = "epidemic.timeout",
        });
    }

    public static void OpenDreamMemeticRestCase(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.DreamMemeticMandatoryRest)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.DreamMemeticMandatoryRest,
            Title = "梦境模因 — 强制休息令",
            Description = "主管发布强制休息令，约 10% 编内人员进入轮换休整。伦理委员会要求说明排班影响评估。",
            Severity = GameEventSeverity.Info,
            SourceEvent = "dream.memetic.rest",
        });
    }

    public static void OpenDreamMemeticNeglectCase(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.DreamMemeticNeglect)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.DreamMemeticNeglect,
            Title = "梦境模因忽视问责",
            Description = "全站梦境模因爆发超过 3 日未采取有效处置，编内 mental 持续恶化。",
            Severity = GameEventSeverity.Warning,
            SourceEvent = "dream.memetic.neglect",
        });
    }

    public static void OpenForcedLaborResumeCase(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.ForcedLaborResume)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.ForcedLaborResume,
            Title = "强制复工令审查",
            Description = "主管发布强制复工令以结束编内罢工。人事与伦理委员会要求说明处置依据与后续补偿方案。",
            Severity = GameEventSeverity.Warning,
            SourceEvent = "strike.forced.resume",
        });
    }

    public static void OpenPersonnelFileLeakCase(GameWorld world, string personName, PersonnelFileClearance clearance) {
        if (HasPendingCaseOfType(world, EthicsCaseType.PersonnelFileLeak)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.PersonnelFileLeak,
            Title = "人员档案泄密 — 内部审查",
            Description =
                $"{personName} 的 {PersonnelFileClassificationSystem.ClearanceLabel(clearance)} 级档案在突破/低审计环境下疑似泄露。内部安保部要求配合调查。",
            Severity = GameEventSeverity.Warning,
            RelatedPersonName = personName,
            SourceEvent = "personnel.file.leak",
        });
    }

    /// <summary>
    /// This shares the ResearchOversight type with OpenResearchOversight and
    /// OpenTestNeglectOversight, so a pending case of any of the three blocks both guarded openers.
    /// It carries no tech id, so the RequestDelay resolution has nothing to pause.
    /// </summary>
    public static void OpenScp500MisuseCase(GameWorld world, string personName) {
        if (HasPendingCaseOfType(world, EthicsCaseType.ResearchOversight)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.ResearchOversight,
            Title = "SCP-500 取用合规审查",
            Description =
                $"SCP-500 药片在 O5 未批准情况下用于 {personName}。伦理委员会要求提交取用登记。",
            Severity = GameEventSeverity.Warning,
            RelatedPersonName = personName,
            SourceEvent = "scp500.misuse",
        });
    }

    public static void OpenResearchOversight(GameWorld world, string techId, string techName) {
        if (HasPendingCaseOfType(world, EthicsCaseType.ResearchOversight)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.ResearchOversight,
            Title = $"研究监督 — {techName}",
            Description = NarrativeCatalog.FormatResearchOversightCaseDescription(techName),
            Severity = GameEventSeverity.Info,
            RelatedTechId = techId,
        });
    }

    public static void OpenTestNeglectOversight(GameWorld world, string scpId, string scpName) {
        // The duplicate check uses a per-SCP key instead of the type, so this can open while
        // another ResearchOversight case is pending.
        if (world.EthicsCases.Any(c =>
                !c.IsResolved &&
                c.Type == EthicsCaseType.ResearchOversight &&
                c.SourceEvent == $"test.neglect.{scpId}")) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.ResearchOversight,
            Title = $"测试规程监督 — {scpName}",
            Description = NarrativeCatalog.FormatTestNeglectCaseDescription(scpName),
            Severity = GameEventSeverity.Warning,
            RelatedScpId = scpId,
            SourceEvent = $"test.neglect.{scpId}",
        });
    }

    /// <summary>
    /// Opens without a duplicate check, so any guard against repeated declarations must come from
    /// the caller.
    /// </summary>
    public static void OpenDClassSourceDeclaration(GameWorld world) {
        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.DClassSourceDeclaration,
            Title = "D 级人员来源声明",
            Description = NarrativeCatalog.FormatDClassSourceCaseDescription(),
            Severity = GameEventSeverity.Warning,
        });
    }

    public static void OpenTestArchiveSpotCheck(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.TestArchiveAudit)) {
            return;
        }

        // Takes the five archive records with the highest Day values, or fewer if the archive is
        // shorter. Missing registry entries fall back to the raw SCP id.
        var sample = world.DClassTest.Archive
            .OrderByDescending(r => r.Day)
            .Take(5)
            .Select(r => {
                var name = world.ScpRegistry.Get(r.ScpId)?.Name ?? r.ScpId;
                var iso = r.IsolationCompliant ? "合规" : "不合规";
                return $"第 {r.Day} 日 · {name} · {r.Outcome} · {iso}";
            })
            .ToList();

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.TestArchiveAudit,
            Title = "D 级测试档案抽查",
            Description = NarrativeCatalog.FormatTestArchiveSpotCheckDescription(sample),
            Severity = GameEventSeverity.Info,
            SourceEvent = "test.archive.spotcheck",
        });
    }

    /// <summary>
    /// ContextValue carries the casualty count, and ComputeRequiresHearing requires a hearing when
    /// it is 2 or more. SourceEvent is keyed by day.
    /// </summary>
    public static void OpenMonthlyCasualtyReport(GameWorld world, int casualtyCount) {
        if (HasPendingCaseOfType(world, EthicsCaseType.MonthlyCasualtyReport)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.MonthlyCasualtyReport,
            Title = "D 级月度损耗报表",
            Description = NarrativeCatalog.FormatMonthlyCasualtyReportCaseDescription(casualtyCount),
            Severity = GameEventSeverity.Warning,
            SourceEvent = $"monthly.casualty.{world.GameDay}",
            ContextValue = casualtyCount,
        });
    }

    public static void OpenFriendlyFireCase(GameWorld world, StaffMember victim, ScpDefinition scp, MtfSquad squad,
        bool fatal) {
        // Deduplicated per victim name, so separate victims each get a case. A fatal incident is
        // marked Critical and a non-fatal one Warning.
        if (world.EthicsCases.Any(c =>
                !c.IsResolved && c.Type == EthicsCaseType.FriendlyFireIncident &&
                c.RelatedPersonName == victim.Name)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.FriendlyFireIncident,
            Title = "MTF 友军误伤调查",
            Description = fatal
                ? $"{squad.Designation} 在 {scp.Name} 召回行动中误击 {victim.Name}，造成阵亡。伦理委员会要求提交火力管制报告。"
                : $"{squad.Designation} 在 {scp.Name} 召回行动中误伤 {victim.Name}。须确认火力授权与现场指挥规程。",
            Severity = fatal ? GameEventSeverity.Critical : GameEventSeverity.Warning,
            SourceEvent = "MTF 友军误伤",
            RelatedScpId = scp.Id,
            RelatedPersonName = victim.Name,
        });
    }

    /// <summary>
    /// This opens as a RoutineAudit, so while it is pending TryRoutineAudit will not schedule a
    /// periodic audit. It resolves with Cooperate or Delay like any routine audit.
    /// </summary>
    public static void OpenMemeticComplianceCase(GameWorld world, string scpName) {
        var key = $"memetic.{scpName}";
        if (world.EthicsCases.Any(c => !c.IsResolved && c.SourceEvent == key)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.RoutineAudit,
            Title = $"模因合规 — {scpName}",
            Description =
                $"{scpName} 连续发生模因泄露事件。伦理委员会要求限期迁入模因隔离收容单元并完成整改。",
            Severity = GameEventSeverity.Warning,
            SourceEvent = key,
        });
    }

    /// <summary>
    /// Opens at most one pending merge review. This case type has no branch in ApplyResolution or
    /// GetAvailableResolutions.
    /// </summary>
    public static void OnSiteMergeOversight(GameWorld world) {
        if (world.EthicsCases.Any(c => !c.IsResolved && c.Type == EthicsCaseType.SiteMergeOversight)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.SiteMergeOversight,
            Title = "站点编制合并伦理审查",
            Description =
                "与 Site-19 编制合并已生效。伦理委员会要求提交合并后编制与收容职责划分说明。",
            Severity = GameEventSeverity.Info,
            SourceEvent = "site.merge.oversight",
        });
    }

    /// <summary>
    /// The caller supplies the duplicate key. Like the memetic case, it uses the RoutineAudit type
    /// and so holds back periodic audits while it is open.
    /// </summary>
    public static void OpenTraumaNeglectCase(GameWorld world, string staffName, string sourceKey) {
        if (world.EthicsCases.Any(c => !c.IsResolved && c.SourceEvent == sourceKey)) {
            return;
        }

        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.RoutineAudit,
            Title = $"工伤处置延误 — {staffName}",
            Description =
                $"{staffName} 的慢性创伤长期未获有效处置。伦理委员会要求人事与医疗部门联合说明并限期整改。",
            Severity = GameEventSeverity.Warning,
            SourceEvent = sourceKey,
        });
    }

    /// <summary>
    /// The resolution is not checked against GetAvailableResolutions. A value the type's handler
    /// has no branch for still closes the case and posts only the closing event.
    /// </summary>
    public static bool ResolveCase(GameWorld world, string caseId, EthicsResolution resolution) {
        var ethicsCase = world.EthicsCases.FirstOrDefault(c => c.Id == caseId && !c.IsResolved);
        if (ethicsCase == null) {
            return false;
        }

        // A hearing case without a recorded statement cannot be resolved. SetHearingStatement must
        // run first.
        if (ethicsCase.RequiresHearing && ethicsCase.SelectedStatement == null) {
            return false;
        }

        // The case is marked resolved before the handlers run. Any HasPendingCaseOfType check
        // inside a handler therefore no longer sees this case, and a new one of the same type can
        // open.
        ethicsCase.IsResolved = true;
        ethicsCase.Resolution = resolution;
        ApplyResolution(world, ethicsCase, resolution);
        // This hook runs for every resolved case, not only work-injury cases. The leak hook runs
        // only for PersonnelFileLeak cases.
        WorkInjuryDeterminationSystem.OnCaseResolved(world, ethicsCase, resolution);
        if (ethicsCase.Type == EthicsCaseType.PersonnelFileLeak) {
            PersonnelFileClassificationSystem.OnLeakCaseResolved(world, resolution);
        }
        return true;
    }

    /// <summary>
    /// Disabling always succeeds. Enabling requires D-class approval and a completed source
    /// declaration.
    /// </summary>
    public static bool SetDClassLaborEnabled(GameWorld world, bool enabled) {
        if (enabled && !world.DClassEthicsApproved) {
            return false;
        }

        if (enabled && DClassSourceSystem.NeedsSourceDeclaration(world)) {
            // Opening the declaration case does not satisfy the requirement by itself. The check
            // is repeated afterwards, and enabling is refused while it still fails.
            DClassSourceSystem.TryOpenSourceDeclarationCase(world);
            if (DClassSourceSystem.NeedsSourceDeclaration(world)) {
                world.AddEvent("D 级来源", "启用 D 级劳务前须向伦理委员会声明人员来源。", GameEventSeverity.Warning);
                return false;
            }
        }

        world.DClassLaborEnabled = enabled;
        if (!enabled) {
            world.AddEvent("D 级劳务", "D 级测试劳务已关闭。", GameEventSeverity.Info);
        } else {
            world.AddEvent("D 级劳务", "D 级测试劳务已启用。", GameEventSeverity.Info);
        }

        return true;
    }

    /// <summary>
    /// Carries what OpenCase needs to build an EthicsCase. Type, Title and Description are
    /// required. ContextValue defaults to 0, which leaves a MonthlyCasualtyReport without a
    /// hearing.
    /// </summary>
    private sealed class EthicsCaseOpenRequest {
        public required EthicsCaseType Type { get; init; }
        public required string Title { get; init; }
        public required string Description { get; init; }
        public GameEventSeverity Severity { get; init; }
        public string? SourceEvent { get; init; }
        public string? RelatedScpId { get; init; }
        public string? RelatedTechId { get; init; }
        public string? RelatedPersonName { get; init; }
        public int ContextValue { get; init; }
    }

    /// <summary>
    /// Builds, stores and announces a case. For example, a RoutineAudit gets 14 days, plus 2 with a
    /// powered office, giving 16. A redundancy reduction of 5 brings that to 11. A CommitteeSchism
    /// gets 5 days, and a reduction of 4 takes it to 1, which the floor raises to 3.
    /// </summary>
    private static void OpenCase(GameWorld world, EthicsCaseOpenRequest request) {
        _caseCounter++;

        var deadlineDays = GetDeadlineDays(world, request.Type);
        deadlineDays = Math.Max(3, deadlineDays - CriticalPostRedundancySystem.GetEthicsDeadlineReductionDays(world));
        var requiresHearing = ComputeRequiresHearing(world, request);

        // The id combines the incremented counter with the opening minute. The deadline is stored
        // as an absolute game minute, which ExpireOverdueCases compares with GameMinute.
        var ethicsCase = new EthicsCase {
            Id = $"ethics.case.{_caseCounter}.{world.GameMinute}",
            Type = request.Type,
            Title = request.Title,
            Description = request.Description,
            DeadlineMinute = world.GameMinute + deadlineDays * MinutesPerDay,
            Severity = request.Severity,
            SourceEvent = request.SourceEvent,
            RelatedScpId = request.RelatedScpId,
            RelatedTechId = request.RelatedTechId,
            RelatedPersonName = request.RelatedPersonName,
            ContextValue = request.ContextValue,
            RequiresHearing = requiresHearing,
            OpenedAtMinute = world.GameMinute,
        };

        world.EthicsCases.Add(ethicsCase);
        // The mail id is derived from the case id, so each case gets its own mail.
        world.Mails.Add(new MailMessage {
            Id = $"mail.ethics.case.{ethicsCase.Id}",
            Sender = "伦理委员会",
            Subject = request.Title,
            Body = NarrativeCatalog.FormatEthicsCaseMail(ethicsCase),
            GameMinute = world.GameMinute,
        });

        // Cap hearings get their own event title. Other cases announce either a hearing that needs
        // a statement or a plain review.
        if (request.Type == EthicsCaseType.DClassCapHearing) {
            world.AddEvent("D 级编制听证", $"伦理委员会传唤 D 级编制听证：{request.Title}。", request.Severity);
        } else {
            world.AddEvent(
                requiresHearing ? "伦理听证" : "伦理审查",
                requiresHearing
                    ? $"伦理委员会传唤听证：{request.Title}。须先提交陈述再回应。"
                    : $"伦理委员会开启审查案：{request.Title}。请前往伦理面板回应。",
                request.Severity);
        }
    }

    /// <summary>
    /// Most accountability types always need a hearing. ResearchApproval needs one only for
    /// high-risk tech, and MonthlyCasualtyReport only when ContextValue is at least 2. All other
    /// types resolve without a statement.
    /// </summary>
    private static bool ComputeRequiresHearing(GameWorld world, EthicsCaseOpenRequest request) {
        return request.Type switch {
            EthicsCaseType.BreachAccountability => true,
            EthicsCaseType.BlackMarketProcurement => true,
            EthicsCaseType.VolunteerCasualty => true,
            EthicsCaseType.FriendlyFireIncident => true,
            EthicsCaseType.DeceptionProtocolIncident => true,
            EthicsCaseType.DClassCapHearing => true,
            EthicsCaseType.ResearchApproval => IsHighRiskResearch(world, request.RelatedTechId),
            EthicsCaseType.ResearchVeto => true,
            EthicsCaseType.CiInfiltrationReview => true,
            EthicsCaseType.CiTheftAccountability => true,
            EthicsCaseType.CiDoubleAgentInquiry => true,
            EthicsCaseType.SerpentHandTheftAccountability => true,
            EthicsCaseType.MarshallCarterTrade => true,
            EthicsCaseType.CogInfiltrationAccountability => true,
            EthicsCaseType.FleshCultInquiry => true,
            EthicsCaseType.GocJointOpLethalForceReview => true,
            EthicsCaseType.MonthlyCasualtyReport => request.ContextValue >= 2,
            _ => false,
        };
    }

    /// <summary>
    /// A null id or an unknown tech counts as low risk. Otherwise the tech is high risk when its
    /// threat tier is High or above, or when it is flagged as reverse engineering.
    /// </summary>
    private static bool IsHighRiskResearch(GameWorld world, string? techId) {
        if (techId == null) {
            return false;
        }

        var tech = world.TechRegistry.Get(techId);
        return tech != null && (tech.ThreatTier >= ResearchThreatTier.High || tech.IsReverseEngineering);
    }

    /// <summary>
    /// Runs at most once per game day. It opens a hearing whenever the count is at or above the
    /// cap, even during a replenish freeze.
    /// </summary>
    private static void TryProactiveDClassCapHearing(GameWorld world) {
        if (world.GameDay == _lastDClassCapCheckDay) {
            return;
        }

        _lastDClassCapCheckDay = world.GameDay;
        if (GetDClassCount(world) >= world.EthicsApprovedDClassCap) {
            TryOpenDClassCapHearing(world);
        }
    }

    /// <summary>
    /// The office check applies twice for DClassActivation, giving 16 days with an office and 7
    /// without. Types missing from the table, such as CI or epidemic cases, default to 10 days plus
    /// any office bonus.
    /// </summary>
    private static int GetDeadlineDays(GameWorld world, EthicsCaseType type) {
        var officeBonus = HasEthicsOffice(world) ? 2 : 0;
        var days = type switch {
            EthicsCaseType.DClassActivation => HasEthicsOffice(world) ? 14 : 7,
            EthicsCaseType.CasualtyReport => 10,
            EthicsCaseType.BreachAccountability => 7,
            EthicsCaseType.RoutineAudit => 14,
            EthicsCaseType.ResearchOversight => 10,
            EthicsCaseType.BlackMarketProcurement => 7,
            EthicsCaseType.GocIntelSharingReview => 7,
            EthicsCaseType.WorkInjuryDetermination => 7,
            EthicsCaseType.PersonnelFileLeak => 10,
            EthicsCaseType.DClassSourceDeclaration => 10,
            EthicsCaseType.TestArchiveAudit => 10,
            EthicsCaseType.MonthlyCasualtyReport => 7,
            EthicsCaseType.VolunteerCasualty => 7,
            EthicsCaseType.ResearchApproval => 10,
            EthicsCaseType.DClassCapHearing => 10,
            EthicsCaseType.FriendlyFireIncident => 7,
            EthicsCaseType.DeceptionProtocolIncident => 7,
            EthicsCaseType.AnonymousTip => 10,
            EthicsCaseType.ResearchVeto => 7,
            EthicsCaseType.CommitteeSchism => 5,
            _ => 10,
        };
        return days + officeBonus;
    }

    private static void ExpireOverdueCases(GameWorld world) {
        // ToList copies the due cases first, so the loop is not enumerating EthicsCases directly
        // while the outcome calls run. Work-injury cases are excluded and never time out here.
        foreach (var ethicsCase in world.EthicsCases.Where(c =>
                     !c.IsResolved && c.DeadlineMinute <= world.GameMinute &&
                     c.Type != EthicsCaseType.WorkInjuryDetermination).ToList()) {
            // Expired cases are closed as Dispute, but ApplyResolution and the ResolveCase hooks
            // are not called, so no closing event is posted.
            ethicsCase.IsResolved = true;
            ethicsCase.Resolution = EthicsResolution.Dispute;
            // An expired monthly report gets a flat -8 audit change, a censure raise with no
            // statement check, and an investigation. Other types go through the dispute outcome,
            // which takes a recorded statement into account.
            if (ethicsCase.Type == EthicsCaseType.MonthlyCasualtyReport) {
                AuditSystem.AdjustRating(world, -8, "未提交 D 级月度损耗报表");
                RaiseCensure(world, "未提交 D 级月度损耗报表");
                StartInvestigation(world);
            } else {
                ApplyDisputeOutcome(world, ethicsCase, autoExpired: true);
            }
        }
    }

    /// <summary>
    /// Only one routine audit can be pending. A pending memetic or trauma case of the same type
    /// also holds the audit back.
    /// </summary>
    private static void TryRoutineAudit(GameWorld world) {
        if (HasPendingCaseOfType(world, EthicsCaseType.RoutineAudit)) {
            return;
        }

        var daysSince = world.GameDay - _lastRoutineAuditDay;
        // Higher frequency shortens both cooldowns down to their floors. A multiplier of 2 gives
        // 30 and 7 days. A multiplier of 5 gives 12, raised to 14, and 2, raised to 7. A
        // multiplier of 0.5 gives 120 and 28 days.
        var frequency = DifficultyModifierSystem.GetEthicsFrequencyMultiplier(world);
        var baseCooldown = Math.Max(14, (int)(60 / Math.Max(0.01f, frequency)));
        var lowAuditCooldown = Math.Max(7, (int)(14 / Math.Max(0.01f, frequency)));

        bool periodicAudit = daysSince >= baseCooldown;
        // The early low-audit review needs a rating below 50, the shorter cooldown to have passed,
        // and no pending case of any type.
        bool lowAuditReview = world.SiteAuditRating < 50 && daysSince >= lowAuditCooldown && !HasPendingCases(world);

        if (!periodicAudit && !lowAuditReview) {
            return;
        }

        // The day is recorded before opening the case, which starts both cooldowns again. The
        // archive spot check is then tried with the world's RNG.
        _lastRoutineAuditDay = world.GameDay;
        OpenCase(world, new EthicsCaseOpenRequest {
            Type = EthicsCaseType.RoutineAudit,
            Title = "站点例行伦理审查",
            Description = NarrativeCatalog.FormatRoutineAuditCaseDescription(world.SiteAuditRating),
            Severity = GameEventSeverity.Info,
        });
        DClassMonthlyReportSystem.TrySpotCheckArchive(world, world.Rng);
    }

    private static bool HasPendingCases(GameWorld world) => world.EthicsCases.Any(c => !c.IsResolved);

    /// <summary>
    /// Dispatches to the handler for the case type. Types with no branch here, including
    /// GocIntelSharingReview and the epidemic, dream, strike, merge, salvo-veto and chemical-seal
    /// cases, close with only the closing event.
    /// </summary>
    private static void ApplyResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (ethicsCase.Type) {
            case EthicsCaseType.DClassActivation:
                ApplyDClassActivationResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.CasualtyReport:
                ApplyCasualtyResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.BreachAccountability:
                ApplyBreachResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.RoutineAudit:
                ApplyRoutineAuditResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.ResearchOversight:
                ApplyResearchOversightResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.BlackMarketProcurement:
                ApplyBlackMarketResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.WorkInjuryDetermination:
                ApplyWorkInjuryResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.PersonnelFileLeak:
                ApplyPersonnelFileLeakResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.DClassSourceDeclaration:
                ApplyDClassSourceResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.TestArchiveAudit:
                ApplyTestArchiveAuditResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.MonthlyCasualtyReport:
                ApplyMonthlyCasualtyReportResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.VolunteerCasualty:
                ApplyVolunteerCasualtyResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.ResearchApproval:
                ApplyResearchApprovalResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.FriendlyFireIncident:
                ApplyFriendlyFireResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.DeceptionProtocolIncident:
                ApplyDeceptionProtocolResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.DClassCapHearing:
                ApplyDClassCapHearingResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.AnonymousTip:
                ApplyAnonymousTipResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.ResearchVeto:
                ApplyResearchVetoResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.CommitteeSchism:
                EthicsCommitteeSchismSystem.ApplySide(world, resolution);
                break;
            case EthicsCaseType.CiInfiltrationReview:
                ApplyCiInfiltrationReviewResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.CiTheftAccountability:
                ApplyCiTheftAccountabilityResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.CiSupplyPoisonInquiry:
                ApplyCiSupplyPoisonInquiryResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.CiDoubleAgentInquiry:
                ApplyCiDoubleAgentInquiryResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.CiDefectionInquiry:
                ApplyCiDefectionInquiryResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.SerpentHandTheftAccountability:
                ApplySerpentHandTheftResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.MarshallCarterTrade:
                ApplyMarshallCarterTradeResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.CogInfiltrationAccountability:
                ApplyCogInfiltrationResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.FleshCultInquiry:
                ApplyFleshCultInquiryResolution(world, ethicsCase, resolution);
                break;
            case EthicsCaseType.GocJointOpLethalForceReview:
                ApplyGocJointOpLethalForceResolution(world, ethicsCase, resolution);
                break;
        }

        // Posted after the handler, so any events from the handler appear before this closing
        // notice.
        world.AddEvent("伦理结案", $"{ethicsCase.Title} 已结案。", GameEventSeverity.Info);
    }

    /// <summary>
    /// DClassActivation never requires a hearing, so the deltas here apply without any statement
    /// modifier. Every branch clears the pending flag. SubmitReport, MinimalCompliance and
    /// ForceActivation grant approval, and Dispute revokes it through ApplyDisputeOutcome.
    /// </summary>
    private static void ApplyDClassActivationResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        world.DClassApprovalPending = false;
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                world.DClassEthicsApproved = true;
                ApplyAuditWithStatement(world, ethicsCase, 5, "提交 D 级测试规程");
                world.AddEvent("D 级伦理批准", "伦理委员会批准 D 级测试劳务计划。", GameEventSeverity.Info);
                world.Mails.Add(new MailMessage {
                    Id = $"mail.ethics.dclass.approved.{world.GameMinute}",
                    Sender = "伦理委员会",
                    Subject = "D 级测试劳务伦理批准",
                    Body = NarrativeCatalog.FormatDClassApprovalMail(),
                    GameMinute = world.GameMinute,
                });
                break;
            case EthicsResolution.MinimalCompliance:
                world.DClassEthicsApproved = true;
                world.AddEvent("D 级伦理批准", "伦理委员会以最小化方案批准 D 级测试劳务。", GameEventSeverity.Info);
                break;
            case EthicsResolution.ForceActivation:
                world.DClassEthicsApproved = true;
                ApplyAuditWithStatement(world, ethicsCase, -10, "强行启用 D 级测试劳务");
                MaybeRaiseCensureWithStatement(world, ethicsCase, resolution, "未经充分伦理审查强行启用 D 级测试劳务");
                break;
            case EthicsResolution.Dispute:
                ApplyDisputeOutcome(world, ethicsCase, autoExpired: false);
                break;
        }
    }

    /// <summary>
    /// These are not hearing cases, so the audit changes of +3 and +1 apply unmodified and nothing
    /// here raises censure.
    /// </summary>
    private static void ApplyCasualtyResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, 3, "提交 D 级损耗报告");
                break;
            case EthicsResolution.ReviseProcedure:
                ApplyAuditWithStatement(world, ethicsCase, 1, "修订 D 级测试规程");
                break;
            case EthicsResolution.Dispute:
                ApplyDisputeOutcome(world, ethicsCase, autoExpired: false);
                break;
        }
    }

    /// <summary>
    /// Breach cases require a hearing. Taking ChallengeAuthority with no office and no advisor
    /// bonus, Dispute gives -8 - 4 = -12 audit and two censure raises. AcceptCensure costs 25000
    /// from the balance but gives a positive audit change.
    /// </summary>
    private static void ApplyBreachResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, 2, "说明收容合规性");
                break;
            case EthicsResolution.AcceptCensure:
                world.Balance -= 25000m;
                ApplyAuditWithStatement(world, ethicsCase, 4, "承认突破管理失职");
                world.AddEvent("伦理处分", "站点接受伦理委员会问责，缴纳 ¥25,000 整改金。", GameEventSeverity.Warning);
                break;
            case EthicsResolution.Dispute:
                ApplyAuditWithStatement(world, ethicsCase, -8, "拒绝突破问责");
                MaybeRaiseCensureWithStatement(world, ethicsCase, resolution, "拒绝就收容突破说明合规性");
                break;
        }
    }

    /// <summary>
    /// Routine audits have no hearing, so a Delay always raises censure. Memetic and trauma cases
    /// opened as RoutineAudit resolve here too.
    /// </summary>
    private static void ApplyRoutineAuditResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.Cooperate:
                ApplyAuditWithStatement(world, ethicsCase, 4, "配合伦理例行审查");
                break;
            case EthicsResolution.Delay:
                ApplyAuditWithStatement(world, ethicsCase, -5, "拖延伦理例行审查");
                MaybeRaiseCensureWithStatement(world, ethicsCase, resolution, "拖延伦理例行审查");
                break;
        }
    }

    /// <summary>
    /// Approval adds the tech to the approved set and clears any denial window. Denial sets a
    /// 20160-minute window, which is 14 days. RequestDelay only costs 1 audit point and leaves the
    /// tech free to be requested again.
    /// </summary>
    private static void ApplyResearchApprovalResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.ApproveResearch:
                if (ethicsCase.RelatedTechId != null) {
                    world.EthicsApprovedResearchIds.Add(ethicsCase.RelatedTechId);
                    world.ResearchEthicsDeniedUntil.Remove(ethicsCase.RelatedTechId);
                    ApplyAuditWithStatement(world, ethicsCase, 2, "批准研究立项");
                    world.AddEvent("研究立项批准", "伦理委员会批准相关研究立项。", GameEventSeverity.Info);
                }
                break;
            case EthicsResolution.DenyResearch:
                if (ethicsCase.RelatedTechId != null) {
                    world.ResearchEthicsDeniedUntil[ethicsCase.RelatedTechId] = world.GameMinute + 20160L;
                    ApplyAuditWithStatement(world, ethicsCase, -3, "否决研究立项");
                    world.AddEvent("研究立项否决", "伦理委员会否决研究立项，14 游戏日内不可再次申请。", GameEventSeverity.Warning);
                }
                break;
            case EthicsResolution.RequestDelay:
                ApplyAuditWithStatement(world, ethicsCase, -1, "研究立项延期审查");
                break;
            case EthicsResolution.Dispute:
                ApplyDisputeOutcome(world, ethicsCase, autoExpired: false);
                break;
        }
    }

    /// <summary>
    /// RequestDelay removes the tech's entry from ActiveResearchProgress, but only when the case
    /// has a tech id and the research is active.
    /// </summary>
    private static void ApplyResearchOversightResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.ApproveSupervision:
                ApplyAuditWithStatement(world, ethicsCase, 2, "批准研究监督方案");
                break;
            case EthicsResolution.RequestDelay:
                if (ethicsCase.RelatedTechId != null && world.ActiveResearchProgress.ContainsKey(ethicsCase.RelatedTechId)) {
                    world.ActiveResearchProgress.Remove(ethicsCase.RelatedTechId);
                    world.AddEvent("研究暂停", "伦理委员会要求暂停相关研究直至监督方案落实。", GameEventSeverity.Warning);
                }
                break;
            case EthicsResolution.Dispute:
                ApplyDisputeOutcome(world, ethicsCase, autoExpired: false);
                break;
        }
    }

    /// <summary>
    /// Shared by expiry and by the handlers that treat Dispute as a refusal. It applies -6 audit,
    /// adjusted by any statement, raises censure unless a statement suppresses it, and starts an
    /// investigation if none is running.
    /// </summary>
    private static void ApplyDisputeOutcome(GameWorld world, EthicsCase ethicsCase, bool autoExpired) {
        var reason = autoExpired ? $"{ethicsCase.Title} 逾期未回应" : "拒绝配合伦理审查";
        ApplyAuditWithStatement(world, ethicsCase, -6, reason);
        MaybeRaiseCensureWithStatement(world, ethicsCase, EthicsResolution.Dispute, reason);
        StartInvestigation(world);

        // A disputed or expired D-class activation request withdraws both the pending flag and any
        // approval already granted.
        if (ethicsCase.Type == EthicsCaseType.DClassActivation) {
            world.DClassApprovalPending = false;
            world.DClassEthicsApproved = false;
        }
    }

    /// <summary>
    /// The cap is 3, plus 1 with a powered office, plus the advisor bonus. At the cap the level
    /// stays put, but the hooks, mail and event still fire and report the unchanged level.
    /// </summary>
    private static void RaiseCensure(GameWorld world, string reason, EthicsCase? ethicsCase = null,
        EthicsResolution resolution = EthicsResolution.None) {
        int maxLevel = 3 + (HasEthicsOffice(world) ? 1 : 0)
                       + EthicsAdvisorSystem.GetCensureThresholdBonus(world);
        if (world.EthicsCensureLevel < maxLevel) {
            world.EthicsCensureLevel++;
        }

        EthicsPublicDisciplineSystem.OnCensureRaised(world, ethicsCase, resolution);
        RenewalContractSystem.OnCensure(world);
        world.Mails.Add(new MailMessage {
            Id = $"mail.ethics.censure.{world.GameMinute}",
            Sender = "伦理委员会",
            Subject = $"伦理训诫通知（等级 {world.EthicsCensureLevel}）",
            Body = NarrativeCatalog.FormatCensureNotice(world.EthicsCensureLevel, reason),
            GameMinute = world.GameMinute,
        });
        world.AddEvent("伦理训诫", $"伦理委员会发出训诫（等级 {world.EthicsCensureLevel}）：{reason}。", GameEventSeverity.Warning);
        SiteMoraleSystem.OnCensure(world);
    }

    /// <summary>
    /// An investigation that is already running is not extended. Repeated disputes during one
    /// investigation leave its end minute unchanged.
    /// </summary>
    private static void StartInvestigation(GameWorld world) {
        if (IsUnderInvestigation(world)) {
            return;
        }

        world.EthicsInvestigationUntilMinute = world.GameMinute + InvestigationDays * MinutesPerDay;
        world.AddEvent("伦理调查", $"伦理委员会启动站点调查，持续 {InvestigationDays} 天。研究产出临时下调。", GameEventSeverity.Warning);
    }

    /// <summary>
    /// Levels 3 and above share the same label, which covers the office and advisor increases to
    /// the cap.
    /// </summary>
    public static string GetCensureLabel(int level) => level switch {
        0 => "无",
        1 => "书面警告",
        2 => "拨款关注",
        3 => "严重训诫",
        _ => "严重训诫",
    };

    public static string GetResolutionLabel(EthicsResolution resolution) => resolution switch {
        EthicsResolution.SubmitReport => "提交书面报告",
        EthicsResolution.ReviseProcedure => "申请修订规程",
        EthicsResolution.AcceptCensure => "承认失职并接受整改",
        EthicsResolution.Dispute => "提出异议",
        EthicsResolution.MinimalCompliance => "最小化测试方案",
        EthicsResolution.ForceActivation => "强行启用",
        EthicsResolution.Cooperate => "配合审查",
        EthicsResolution.Delay => "申请延期",
        EthicsResolution.ApproveSupervision => "批准监督方案",
        EthicsResolution.RequestDelay => "申请暂停研究",
        EthicsResolution.ConfirmCompensation => "确认工伤理赔",
        EthicsResolution.DisputeLiability => "争议工伤责任",
        EthicsResolution.CooperateInvestigation => "配合内部调查",
        EthicsResolution.RequestInvestigationDelay => "申请延期调查",
        EthicsResolution.DeclareProcurement => "声明：采购渠道",
        EthicsResolution.DeclareTransfer => "声明：转籍渠道",
        EthicsResolution.DeclareSynthetic => "声明：合成培育",
        EthicsResolution.ApproveResearch => "批准立项",
        EthicsResolution.DenyResearch => "否决立项",
        EthicsResolution.JustifyExpansion => "论证扩容必要",
        EthicsResolution.MinimizeFootprint => "维持现有编制",
        EthicsResolution.SidePragmatist => "支持务实派委员",
        EthicsResolution.SideHumanitarian => "支持人道派委员",
        EthicsResolution.RefuseEngagement => "拒绝介入分歧",
        _ => "—",
    };

    /// <summary>
    /// Supplies the choices offered for each case type. Types missing from the table, such as CI
    /// defection, epidemic and merge cases, get an empty array.
    /// </summary>
    public static EthicsResolution[] GetAvailableResolutions(EthicsCase ethicsCase) => ethicsCase.Type switch {
        EthicsCaseType.DClassActivation => new[] {
            EthicsResolution.SubmitReport,
            EthicsResolution.MinimalCompliance,
            EthicsResolution.ForceActivation,
        },
        EthicsCaseType.CasualtyReport => new[] {
            EthicsResolution.SubmitReport,
            EthicsResolution.ReviseProcedure,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.BreachAccountability => new[] {
            EthicsResolution.SubmitReport,
            EthicsResolution.AcceptCensure,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.RoutineAudit => new[] {
            EthicsResolution.Cooperate,
            EthicsResolution.Delay,
        },
        EthicsCaseType.ResearchOversight => new[] {
            EthicsResolution.ApproveSupervision,
            EthicsResolution.RequestDelay,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.ResearchApproval => new[] {
            EthicsResolution.ApproveResearch,
            EthicsResolution.DenyResearch,
            EthicsResolution.RequestDelay,
        },
        EthicsCaseType.BlackMarketProcurement => new[] {
            EthicsResolution.SubmitReport,
            EthicsResolution.AcceptCensure,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.WorkInjuryDetermination => new[] {
            EthicsResolution.ConfirmCompensation,
            EthicsResolution.DisputeLiability,
        },
        EthicsCaseType.PersonnelFileLeak => new[] {
            EthicsResolution.CooperateInvestigation,
            EthicsResolution.RequestInvestigationDelay,
        },
        EthicsCaseType.DClassSourceDeclaration => new[] {
            EthicsResolution.DeclareProcurement,
            EthicsResolution.DeclareTransfer,
            EthicsResolution.DeclareSynthetic,
            EthicsResolution.Delay,
        },
        EthicsCaseType.TestArchiveAudit => new[] {
            EthicsResolution.Cooperate,
            EthicsResolution.SubmitReport,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.MonthlyCasualtyReport => new[] {
            EthicsResolution.SubmitReport,
            EthicsResolution.ReviseProcedure,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.VolunteerCasualty => new[] {
            EthicsResolution.CooperateInvestigation,
            EthicsResolution.ReviseProcedure,
            EthicsResolution.DisputeLiability,
        },
        EthicsCaseType.FriendlyFireIncident => new[] {
            EthicsResolution.SubmitReport,
            EthicsResolution.AcceptCensure,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.DeceptionProtocolIncident => new[] {
            EthicsResolution.CooperateInvestigation,
            EthicsResolution.SubmitReport,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.DClassCapHearing => new[] {
            EthicsResolution.JustifyExpansion,
            EthicsResolution.MinimizeFootprint,
            EthicsResolution.Delay,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.AnonymousTip => new[] {
            EthicsResolution.CooperateInvestigation,
            EthicsResolution.Delay,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.ResearchVeto => new[] {
            EthicsResolution.DenyResearch,
            EthicsResolution.ApproveSupervision,
            EthicsResolution.RequestDelay,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.CommitteeSchism => new[] {
            EthicsResolution.SidePragmatist,
            EthicsResolution.SideHumanitarian,
            EthicsResolution.RefuseEngagement,
        },
        EthicsCaseType.CiInfiltrationReview => new[] {
            EthicsResolution.CooperateInvestigation,
            EthicsResolution.Dispute,
            EthicsResolution.Delay,
        },
        EthicsCaseType.CiTheftAccountability => new[] {
            EthicsResolution.SubmitReport,
            EthicsResolution.ReviseProcedure,
            EthicsResolution.AcceptCensure,
        },
        EthicsCaseType.CiSupplyPoisonInquiry => new[] {
            EthicsResolution.SubmitReport,
            EthicsResolution.ReviseProcedure,
            EthicsResolution.AcceptCensure,
        },
        EthicsCaseType.CiDoubleAgentInquiry => new[] {
            EthicsResolution.CooperateInvestigation,
            EthicsResolution.AcceptCensure,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.CiDefectionInquiry => new[] {
            EthicsResolution.SubmitReport,
            EthicsResolution.ReviseProcedure,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.GocIntelSharingReview => new[] {
            EthicsResolution.CooperateInvestigation,
            EthicsResolution.AcceptCensure,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.SerpentHandTheftAccountability => new[] {
            EthicsResolution.SubmitReport,
            EthicsResolution.ReviseProcedure,
            EthicsResolution.AcceptCensure,
        },
        EthicsCaseType.MarshallCarterTrade => new[] {
            EthicsResolution.SubmitReport,
            EthicsResolution.AcceptCensure,
            EthicsResolution.Dispute,
        },
        EthicsCaseType.CogInfiltrationAccountability => new[] {
            EthicsResolution.SubmitReport,
            EthicsResolution.ReviseProcedure,
            EthicsResolution.AcceptCensure,
        },
        EthicsCaseType.FleshCultInquiry => new[] {
            EthicsResolution.SubmitReport,
            EthicsResolution.AcceptCensure,
        },
        EthicsCaseType.GocJointOpLethalForceReview => new[] {
            EthicsResolution.SubmitReport,
            EthicsResolution.ReviseProcedure,
            EthicsResolution.AcceptCensure,
        },
        _ => Array.Empty<EthicsResolution>(),
    };

    /// <summary>
    /// SubmitReport and AcceptCensure both clear the hidden black-market debt. Dispute leaves the
    /// debt in place and applies the full dispute outcome.
    /// </summary>
    private static void ApplyBlackMarketResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, -4, "承认黑市采购");
                world.Logistics.HiddenBlackMarketDebt = 0m;
                break;
            case EthicsResolution.AcceptCensure:
                ApplyAuditWithStatement(world, ethicsCase, -8, "黑市采购问责");
                MaybeRaiseCensureWithStatement(world, ethicsCase, resolution, "违禁材料黑市采购");
                world.Logistics.HiddenBlackMarketDebt = 0m;
                break;
            case EthicsResolution.Dispute:
                ApplyDisputeOutcome(world, ethicsCase, autoExpired: false);
                break;
        }
    }

    /// <summary>
    /// Confirming compensation still costs 2 audit points but records +2 on the Ethical reputation
    /// axis. Disputing liability costs 5 points and raises censure, since work-injury cases have no
    /// hearing.
    /// </summary>
    private static void ApplyWorkInjuryResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.ConfirmCompensation:
                ApplyAuditWithStatement(world, ethicsCase, -2, "工伤理赔确认");
                FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Ethical, 2);
                break;
            case EthicsResolution.DisputeLiability:
                ApplyAuditWithStatement(world, ethicsCase, -5, "工伤责任争议");
                MaybeRaiseCensureWithStatement(world, ethicsCase, resolution, "工伤认定争议");
                break;
        }
    }

    private static void ApplyPersonnelFileLeakResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.CooperateInvestigation:
                ApplyAuditWithStatement(world, ethicsCase, -3, "档案泄密配合调查");
                break;
            case EthicsResolution.RequestInvestigationDelay:
                ApplyAuditWithStatement(world, ethicsCase, -6, "档案泄密调查拖延");
                MaybeRaiseCensureWithStatement(world, ethicsCase, resolution, "档案泄密调查拖延");
                break;
        }
    }

    private static void ApplyDClassSourceResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.DeclareProcurement:
                DClassSourceSystem.ApplySource(world, DClassSourceKind.Procurement);
                world.AddEvent("D 级来源", "已向伦理委员会声明 D 级采购渠道。", GameEventSeverity.Info);
                break;
            case EthicsResolution.DeclareTransfer:
                DClassSourceSystem.ApplySource(world, DClassSourceKind.Transfer);
                world.AddEvent("D 级来源", "已向伦理委员会声明 D 级转籍渠道。", GameEventSeverity.Info);
                break;
            case EthicsResolution.DeclareSynthetic:
                // When synthetic supply is not allowed, the declaration is penalised and
                // procurement is applied instead, so a source is always recorded.
                if (!DClassSourceSystem.CanSelectSynthetic(world)) {
                    ApplyAuditWithStatement(world, ethicsCase, -4, "未获批准使用合成 D 级");
                    MaybeRaiseCensureWithStatement(world, ethicsCase, resolution, "未经批准声明合成 D 级来源");
                    DClassSourceSystem.ApplySource(world, DClassSourceKind.Procurement);
                } else {
                    DClassSourceSystem.ApplySource(world, DClassSourceKind.Synthetic);
                    world.AddEvent("D 级来源", "已向伦理委员会声明 D 级合成培育渠道。", GameEventSeverity.Info);
                }
                break;
            // Delay costs 2 audit points and records no source, so the declaration is still
            // needed.
            case EthicsResolution.Delay:
                ApplyAuditWithStatement(world, ethicsCase, -2, "拖延 D 级来源声明");
                break;
        }
    }

    private static void ApplyTestArchiveAuditResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, 4, "提交测试档案说明");
                break;
            case EthicsResolution.Cooperate:
                ApplyAuditWithStatement(world, ethicsCase, 2, "配合测试档案抽查");
                break;
            case EthicsResolution.Dispute:
                ApplyDisputeOutcome(world, ethicsCase, autoExpired: false);
                break;
        }
    }

    /// <summary>
    /// Dispute mirrors the expiry penalty of -8 audit, censure and an investigation. Because this
    /// can be a hearing case, a recorded statement can change the audit value and suppress the
    /// censure.
    /// </summary>
    private static void ApplyMonthlyCasualtyReportResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, 2, "提交 D 级月度损耗报表");
                break;
            case EthicsResolution.ReviseProcedure:
                ApplyAuditWithStatement(world, ethicsCase, 1, "修订 D 级测试规程");
                break;
            case EthicsResolution.Dispute:
                ApplyAuditWithStatement(world, ethicsCase, -8, "拒绝提交 D 级月度损耗报表");
                MaybeRaiseCensureWithStatement(world, ethicsCase, resolution, "拒绝提交 D 级月度损耗报表");
                StartInvestigation(world);
                break;
        }
    }

    /// <summary>
    /// ReviseProcedure is the only positive option. DisputeLiability with FullCooperation gives -12
    /// + 2 = -10 audit with censure suppressed, and the investigation still starts.
    /// </summary>
    private static void ApplyVolunteerCasualtyResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.ReviseProcedure:
                ApplyAuditWithStatement(world, ethicsCase, 2, "修订编内受试规程");
                break;
            case EthicsResolution.CooperateInvestigation:
                ApplyAuditWithStatement(world, ethicsCase, -5, "编内自愿测试伤亡配合调查");
                MaybeRaiseCensureWithStatement(world, ethicsCase, resolution, "编内自愿测试伤亡");
                break;
            case EthicsResolution.DisputeLiability:
                ApplyAuditWithStatement(world, ethicsCase, -12, "争议编内自愿测试责任");
                MaybeRaiseCensureWithStatement(world, ethicsCase, resolution, "编内自愿测试伤亡责任争议");
                StartInvestigation(world);
                break;
        }
    }

    private static void ApplyFriendlyFireResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, 2, "提交 MTF 火力管制报告");
                break;
            case EthicsResolution.AcceptCensure:
                ApplyAuditWithStatement(world, ethicsCase, -4, "承认 MTF 友军误伤管理失职");
                MaybeRaiseCensureWithStatement(world, ethicsCase, resolution, "MTF 友军误伤");
                break;
            case EthicsResolution.Dispute:
                ApplyDisputeOutcome(world, ethicsCase, autoExpired: false);
                break;
        }
    }

    private static void ApplyDeceptionProtocolResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, 1, "提交欺骗协议合规说明");
                break;
            case EthicsResolution.CooperateInvestigation:
                ApplyAuditWithStatement(world, ethicsCase, -3, "配合欺骗协议矛盾调查");
                break;
            case EthicsResolution.Dispute:
                ApplyDisputeOutcome(world, ethicsCase, autoExpired: false);
                break;
        }
    }

    private static void ApplyDClassCapHearingResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            // The tier increases even when the cap is already at its maximum. From 28, the cap
            // stays 28 while the tier rises, so the next hearing gets a new SourceEvent.
            case EthicsResolution.JustifyExpansion:
                world.EthicsApprovedDClassCap = Math.Min(
                    EthicsDClassCapMax,
                    world.EthicsApprovedDClassCap + EthicsDClassCapStep);
                world.EthicsDClassCapHearingTier++;
                ApplyAuditWithStatement(world, ethicsCase, -3, "D 级编制扩容听证");
                world.AddEvent("D 级编制", $"伦理委员会批准 D 级编制上限提升至 {world.EthicsApprovedDClassCap}。", GameEventSeverity.Info);
                break;
            case EthicsResolution.MinimizeFootprint:
                ApplyAuditWithStatement(world, ethicsCase, 2, "维持 D 级现有编制");
                // The freeze blocks CanAddDClass for 30 days, or 43200 minutes. It does not stop
                // the daily proactive check from opening a new hearing while the count is still at
                // the cap.
                world.DClassReplenishFrozenUntilMinute = world.GameMinute + DClassReplenishFreezeDays * MinutesPerDay;
                world.AddEvent("D 级编制", $"伦理委员会要求维持现有 D 级编制，{DClassReplenishFreezeDays} 游戏日内暂停补充。", GameEventSeverity.Warning);
                break;
            // Delay leaves the count at the cap, so TryProactiveDClassCapHearing opens a new
            // hearing on the next game day.
            case EthicsResolution.Delay:
                ApplyAuditWithStatement(world, ethicsCase, -1, "D 级编制听证延期");
                break;
            case EthicsResolution.Dispute:
                ApplyDisputeOutcome(world, ethicsCase, autoExpired: false);
                break;
        }
    }

    private static void ApplyAnonymousTipResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.Delay:
                ApplyAuditWithStatement(world, ethicsCase, -3, "搁置匿名举报");
                MaybeRaiseCensureWithStatement(world, ethicsCase, resolution, "搁置匿名举报");
                break;
            // The rolled outcome is stored in the case's ContextValue as an integer before it is
            // applied.
            case EthicsResolution.CooperateInvestigation:
                ApplyAuditWithStatement(world, ethicsCase, -1, "配合匿名举报调查");
                var anonymousOutcome = EthicsAnonymousTipSystem.RollOutcome(world);
                ethicsCase.ContextValue = (int)anonymousOutcome;
                EthicsAnonymousTipSystem.ApplyOutcome(world, anonymousOutcome);
                break;
            // Dismissing a tip costs 2 audit points and raises no censure, unlike the Dispute
            // branches that go through ApplyDisputeOutcome.
            case EthicsResolution.Dispute:
                ApplyAuditWithStatement(world, ethicsCase, -2, "驳回匿名举报");
                break;
        }
    }

    private static void ApplyResearchVetoResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        // Without a tech id the handler returns before any audit change, so the case closes with
        // only the closing event.
        var techId = ethicsCase.RelatedTechId;
        if (techId == null) {
            return;
        }

        switch (resolution) {
            case EthicsResolution.DenyResearch:
                EthicsResearchVetoSystem.HaltResearch(world, techId, DClassReplenishFreezeDays);
                ApplyAuditWithStatement(world, ethicsCase, -4, "伦理否决进行中研究");
                world.AddEvent("研究否决", "伦理委员会否决进行中的研究，30 游戏日内不可重启。", GameEventSeverity.Warning);
                break;
            case EthicsResolution.ApproveSupervision:
                // Stores the hash code of the tech id rather than the id itself.
                world.EthicsResearchSupervisionTechHash = techId.GetHashCode();
                ApplyAuditWithStatement(world, ethicsCase, -2, "批准研究监督继续");
                break;
            case EthicsResolution.RequestDelay:
                if (world.ActiveResearchProgress.ContainsKey(techId)) {
                    world.ActiveResearchProgress.Remove(techId);
                    world.AddEvent("研究暂停", "伦理委员会暂停相关研究 7 游戏日。", GameEventSeverity.Warning);
                }
                ApplyAuditWithStatement(world, ethicsCase, -1, "研究否决审查延期");
                break;
            case EthicsResolution.Dispute:
                // The audit helper can run twice in this branch. If the veto is overturned with
                // FullCooperation, -5 + 2 becomes -3, then +2 + 2 becomes +4, a net +1. The draw
                // uses Random.Shared, not world.Rng.
                ApplyAuditWithStatement(world, ethicsCase, -5, "申诉 O5 研究否决");
                // 50% 维持 / 50% 推翻
                if (Random.Shared.NextDouble() < 0.5) {
                    EthicsResearchVetoSystem.HaltResearch(world, techId, DClassReplenishFreezeDays);
                    world.AddEvent("研究否决", "O5 维持伦理否决裁定。", GameEventSeverity.Warning);
                } else {
                    ApplyAuditWithStatement(world, ethicsCase, 2, "O5 推翻伦理否决");
                }
                break;
        }
    }

    /// <summary>
    /// The statement modifier and the +1 precedent bonus apply only to hearing cases with a
    /// recorded statement. For example, a base of -8 with ChallengeAuthority under an office and no
    /// advisor bonus gives -10, or -9 with a matching precedent. A net zero skips the audit call.
    /// </summary>
    private static void ApplyAuditWithStatement(GameWorld world, EthicsCase ethicsCase, int delta, string reason) {
        if (ethicsCase.RequiresHearing &&
            ethicsCase.SelectedStatement is { } statement) {
            delta += GetStatementAuditModifier(statement, world);
            if (EthicsPrecedentCatalog.StatementMatchesPrecedent(ethicsCase, statement)) {
                delta += 1;
            }
        }

        if (delta != 0) {
            AuditSystem.AdjustRating(world, delta, reason);
        }
    }

    /// <summary>
    /// The first raise and the extra raises each go through RaiseCensure, so each one respects the
    /// level cap and sends its own notice.
    /// </summary>
    private static void MaybeRaiseCensureWithStatement(GameWorld world, EthicsCase ethicsCase,
        EthicsResolution resolution, string reason) {
        if (ShouldSuppressCensure(ethicsCase, resolution)) {
            return;
        }

        RaiseCensure(world, reason, ethicsCase, resolution);
        var extraCensure = GetExtraCensureLevels(ethicsCase, resolution);
        for (var i = 0; i < extraCensure; i++) {
            RaiseCensure(world, reason, ethicsCase, resolution);
        }
    }

    /// <summary>
    /// FullCooperation adds 2 and NecessityDefense subtracts 1. ChallengeAuthority costs 2 with a
    /// powered office and 4 without, offset by the advisor bonus.
    /// </summary>
    private static int GetStatementAuditModifier(EthicsHearingStatement statement, GameWorld world) => statement switch {
        EthicsHearingStatement.FullCooperation => 2,
        EthicsHearingStatement.ProceduralDefense => 0,
        EthicsHearingStatement.NecessityDefense => -1,
        EthicsHearingStatement.ChallengeAuthority => (HasEthicsOffice(world) ? -2 : -4) +
                                                     EthicsAdvisorSystem.GetChallengeAuthorityAuditBonus(world),
        _ => 0,
    };

    /// <summary>
    /// Applies only to hearing cases with a statement. FullCooperation suppresses any censure, and
    /// NecessityDefense suppresses it only for ReviseProcedure or AcceptCensure.
    /// </summary>
    private static bool ShouldSuppressCensure(EthicsCase ethicsCase, EthicsResolution resolution) {
        if (!ethicsCase.RequiresHearing || ethicsCase.SelectedStatement == null) {
            return false;
        }

        return ethicsCase.SelectedStatement.Value switch {
            EthicsHearingStatement.FullCooperation => true,
            EthicsHearingStatement.NecessityDefense when resolution is EthicsResolution.ReviseProcedure
                or EthicsResolution.AcceptCensure => true,
            _ => false,
        };
    }

    /// <summary>
    /// ChallengeAuthority combined with Dispute adds exactly one extra level. Every other
    /// combination adds none.
    /// </summary>
    private static int GetExtraCensureLevels(EthicsCase ethicsCase, EthicsResolution resolution) {
        if (!ethicsCase.RequiresHearing || ethicsCase.SelectedStatement == null) {
            return 0;
        }

        if (ethicsCase.SelectedStatement.Value == EthicsHearingStatement.ChallengeAuthority &&
            resolution == EthicsResolution.Dispute) {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Applies the same statement rules as the real helpers to the base tables below. It leaves out
    /// the precedent +1 and the level cap, and types without table entries preview as 0 audit.
    /// </summary>
    private static (int Audit, int Censure) PreviewOutcome(GameWorld world, EthicsCase ethicsCase,
        EthicsHearingStatement? statement, EthicsResolution resolution) {
        var audit = GetBaseAuditDelta(ethicsCase.Type, resolution);
        if (ethicsCase.RequiresHearing && statement.HasValue) {
            audit += GetStatementAuditModifier(statement.Value, world);
        }

        var censure = GetBaseCensureLevels(ethicsCase, resolution);
        if (ethicsCase.RequiresHearing && statement.HasValue) {
            if (statement.Value == EthicsHearingStatement.FullCooperation && censure > 0) {
                censure = 0;
            } else if ((statement.Value == EthicsHearingStatement.NecessityDefense &&
                        resolution is EthicsResolution.ReviseProcedure or EthicsResolution.AcceptCensure)) {
                censure = 0;
            } else if (statement.Value == EthicsHearingStatement.ChallengeAuthority &&
                       resolution == EthicsResolution.Dispute) {
                censure++;
            }
        }

        return (audit, censure);
    }

    /// <summary>
    /// Only these four types have audit entries. Their values match the handlers, with Dispute at
    /// -6 matching ApplyDisputeOutcome's base delta.
    /// </summary>
    private static int GetBaseAuditDelta(EthicsCaseType type, EthicsResolution resolution) => type switch {
        EthicsCaseType.BreachAccountability => resolution switch {
            EthicsResolution.SubmitReport => 2,
            EthicsResolution.AcceptCensure => 4,
            EthicsResolution.Dispute => -8,
            _ => 0,
        },
        EthicsCaseType.FriendlyFireIncident => resolution switch {
            EthicsResolution.SubmitReport => 2,
            EthicsResolution.AcceptCensure => -4,
            EthicsResolution.Dispute => -6,
            _ => 0,
        },
        EthicsCaseType.DeceptionProtocolIncident => resolution switch {
            EthicsResolution.SubmitReport => 1,
            EthicsResolution.Dispute => -6,
            EthicsResolution.CooperateInvestigation => -3,
            _ => 0,
        },
        EthicsCaseType.DClassCapHearing => resolution switch {
            EthicsResolution.Dispute => -6,
            EthicsResolution.Delay => -1,
            EthicsResolution.JustifyExpansion => -3,
            EthicsResolution.MinimizeFootprint => 2,
            _ => 0,
        },
        _ => 0,
    };

    /// <summary>
    /// Dispute counts as one level for every type except DClassCapHearing, which falls through to
    /// the table and gets 0. The table adds one level for FriendlyFire AcceptCensure and for the
    /// two VolunteerCasualty options.
    /// </summary>
    private static int GetBaseCensureLevels(EthicsCase ethicsCase, EthicsResolution resolution) {
        if (resolution == EthicsResolution.Dispute && ethicsCase.Type != EthicsCaseType.DClassCapHearing) {
            return 1;
        }

        return ethicsCase.Type switch {
            EthicsCaseType.BreachAccountability when resolution != EthicsResolution.Dispute => 0,
            EthicsCaseType.FriendlyFireIncident when resolution == EthicsResolution.AcceptCensure => 1,
            EthicsCaseType.MonthlyCasualtyReport when resolution == EthicsResolution.Dispute => 1,
            EthicsCaseType.VolunteerCasualty when resolution is EthicsResolution.CooperateInvestigation
                or EthicsResolution.DisputeLiability => 1,
            EthicsCaseType.ResearchApproval => 0,
            _ => 0,
        };
    }

    /// <summary>
    /// The active review mode is cleared whatever the choice. Cooperating confirms a pending
    /// accusation, or costs 2 audit points when no one was named. Disputing rejects the accusation
    /// and clears the pending id.
    /// </summary>
    private static void ApplyCiInfiltrationReviewResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        world.CiInsurgency.ActiveReview = CiReviewMode.None;
        switch (resolution) {
            case EthicsResolution.CooperateInvestigation:
                if (world.CiInsurgency.PendingAccusationPersonId is { } accusedId) {
                    CiInternalReviewSystem.ResolveAccusation(world, accusedId, confirmed: true);
                } else {
                    AuditSystem.AdjustRating(world, -2, "隔离审讯未指认对象");
                }
                break;
            case EthicsResolution.Dispute:
                if (world.CiInsurgency.PendingAccusationPersonId is { } disputed) {
                    CiInternalReviewSystem.ResolveAccusation(world, disputed, confirmed: false);
                }
                world.CiInsurgency.PendingAccusationPersonId = null;
                break;
            case EthicsResolution.Delay:
                // Delay sets the investigation end to three days from now. This overwrites any
                // later end minute already in place.
                world.EthicsInvestigationUntilMinute = world.GameMinute + 3 * 1440L;
                break;
        }
    }

    /// <summary>
    /// These branches go through the audit helper, so a hearing statement changes the values.
    /// AcceptCensure increments the level directly, without the cap, notices or hooks that
    /// RaiseCensure applies.
    /// </summary>
    private static void ApplyCiTheftAccountabilityResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, -5, "CI 失窃问责");
                break;
            case EthicsResolution.ReviseProcedure:
                ApplyAuditWithStatement(world, ethicsCase, -3, "修订 CI 防护规程");
                // ReviseProcedure lowers the site threat bonus by one, with a floor of 0.
                world.SiteThreatBonus = Math.Max(0, world.SiteThreatBonus - 1);
                break;
            case EthicsResolution.AcceptCensure:
                world.EthicsCensureLevel++;
                ApplyAuditWithStatement(world, ethicsCase, -8, "接受 CI 失窃训诫");
                break;
        }
    }

    /// <summary>
    /// Same structure as the CI theft handler, with heavier audit costs of -6, -4 and -10.
    /// </summary>
    private static void ApplySerpentHandTheftResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, -6, "蛇之手失窃问责");
                break;
            case EthicsResolution.ReviseProcedure:
                ApplyAuditWithStatement(world, ethicsCase, -4, "修订蛇之手防护规程");
                world.SiteThreatBonus = Math.Max(0, world.SiteThreatBonus - 1);
                break;
            case EthicsResolution.AcceptCensure:
                world.EthicsCensureLevel++;
                ApplyAuditWithStatement(world, ethicsCase, -10, "接受蛇之手失窃训诫");
                break;
        }
    }

    /// <summary>
    /// Both admitting branches clear the hidden MC&amp;D debt and the exposure risk bonus.
    /// ReviseProcedure is treated the same as Dispute.
    /// </summary>
    private static void ApplyMarshallCarterTradeResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, -5, "承认 MC&D 交易");
                world.MarshallCarter.HiddenMcdDebt = 0m;
                world.MarshallCarter.ExposureRiskBonus = 0f;
                break;
            case EthicsResolution.AcceptCensure:
                ApplyAuditWithStatement(world, ethicsCase, -10, "MC&D 交易问责");
                MaybeRaiseCensureWithStatement(world, ethicsCase, resolution, "Marshall Carter 违禁品交易");
                world.MarshallCarter.HiddenMcdDebt = 0m;
                world.MarshallCarter.ExposureRiskBonus = 0f;
                break;
            case EthicsResolution.Dispute:
            case EthicsResolution.ReviseProcedure:
                ApplyDisputeOutcome(world, ethicsCase, autoExpired: false);
                break;
        }
    }

    /// <summary>
    /// Only SubmitReport reduces CogBias, by 5 with a floor of 0. The other two branches only
    /// change the audit rating.
    /// </summary>
    private static void ApplyCogInfiltrationResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, -3, "破碎之神渗透调查");
                world.BrokenGod.CogBias = Math.Max(0f, world.BrokenGod.CogBias - 5f);
                break;
            case EthicsResolution.ReviseProcedure:
                ApplyAuditWithStatement(world, ethicsCase, -2, "修订意识形态防护规程");
                break;
            case EthicsResolution.AcceptCensure:
                ApplyAuditWithStatement(world, ethicsCase, -6, "破碎之神渗透问责");
                break;
        }
    }

    /// <summary>
    /// Cooperate raises the cult meter by 5 and AcceptCensure resets it to 0. SubmitReport leaves
    /// the meter unchanged.
    /// </summary>
    private static void ApplyFleshCultInquiryResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, -2, "欲肉教派审查报告");
                break;
            case EthicsResolution.Cooperate:
                ApplyAuditWithStatement(world, ethicsCase, -4, "配合欲肉教派调查");
                world.FleshCult.CultMeter += 5f;
                break;
            case EthicsResolution.AcceptCensure:
                ApplyAuditWithStatement(world, ethicsCase, -8, "欲肉教派接触问责");
                world.FleshCult.CultMeter = 0f;
                break;
        }
    }

    /// <summary>
    /// AcceptCensure raises GOC attention by 2, capped at 100.
    /// </summary>
    private static void ApplyGocJointOpLethalForceResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, -3, "GOC 联合作战武力说明");
                break;
            case EthicsResolution.ReviseProcedure:
                ApplyAuditWithStatement(world, ethicsCase, -2, "修订 GOC 协同武力规程");
                break;
            case EthicsResolution.AcceptCensure:
                ApplyAuditWithStatement(world, ethicsCase, -6, "GOC 武力使用问责");
                world.GocAttentionLevel = Math.Min(100f, world.GocAttentionLevel + 2f);
                break;
        }
    }

    /// <summary>
    /// AcceptCensure increments censure directly, bypassing RaiseCensure's cap and notices, and
    /// costs 10 audit points before statement modifiers.
    /// </summary>
    private static void ApplyCiSupplyPoisonInquiryResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, -6, "CI 供应链投毒问责");
                break;
            case EthicsResolution.ReviseProcedure:
                ApplyAuditWithStatement(world, ethicsCase, -3, "修订供应链检疫规程");
                break;
            case EthicsResolution.AcceptCensure:
                world.EthicsCensureLevel++;
                ApplyAuditWithStatement(world, ethicsCase, -10, "接受供应链投毒训诫");
                break;
        }
    }

    /// <summary>
    /// AcceptCensure increments censure directly, calls the public-discipline hook itself, costs 25
    /// audit points before modifiers, and lowers site morale by 10.
    /// </summary>
    private static void ApplyCiDoubleAgentInquiryResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.CooperateInvestigation:
                ApplyAuditWithStatement(world, ethicsCase, -18, "CI 误杀配合调查");
                break;
            case EthicsResolution.AcceptCensure:
                world.EthicsCensureLevel++;
                EthicsPublicDisciplineSystem.OnCensureRaised(world, ethicsCase, resolution);
                ApplyAuditWithStatement(world, ethicsCase, -25, "CI 误杀接受训诫");
                SiteMoraleSystem.Adjust(world, -10f, "CI 误杀公开处分");
                break;
            case EthicsResolution.Dispute:
                ApplyAuditWithStatement(world, ethicsCase, -12, "CI 误杀争议回应");
                break;
        }
    }

    /// <summary>
    /// Dispute here costs 8 audit points but raises no censure and starts no investigation, since
    /// it does not go through ApplyDisputeOutcome.
    /// </summary>
    private static void ApplyCiDefectionInquiryResolution(GameWorld world, EthicsCase ethicsCase, EthicsResolution resolution) {
        switch (resolution) {
            case EthicsResolution.SubmitReport:
                ApplyAuditWithStatement(world, ethicsCase, -4, "CI 策反处置报告");
                break;
            case EthicsResolution.ReviseProcedure:
                ApplyAuditWithStatement(world, ethicsCase, -2, "修订策反响应规程");
                break;
            case EthicsResolution.Dispute:
                ApplyAuditWithStatement(world, ethicsCase, -8, "CI 策反处置争议");
                break;
        }
    }
}
