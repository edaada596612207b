/*
 * Builds the Chinese-language text for in-game mail, ethics cases, event overlays and timeline
 * entries of a site-management simulation, and a few methods also add finished mail to the world's
 * mailbox. Most methods are formatters: the caller passes counts, money, names or enum values, and
 * gets back a string assembled from fixed templates, with sender lines taken from the constants at
 * the top. FormatSiteReference is the shared piece that most templates embed, and only the calls
 * that pass a GameWorld to it can show the site's sub-designation. The Send* methods are the only
 * ones with side effects; each appends MailMessage objects to world.Mails, stamped with the
 * current game minute. The class holds no state of its own, so its methods can be called in any
 * order.
 */
using System;
using System.Linq;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core;

/// <summary>
/// Static and stateless: every member is either a constant or a method whose output depends only on
/// its arguments. The exception is the Send* methods, which change the GameWorld passed to them.
/// </summary>
public static class NarrativeCatalog
{
    /// <summary>
    /// Sender display names are const, so their text is compiled into each calling assembly, and a
    /// change here only reaches callers that are rebuilt. Several templates below write a sender
    /// line as a literal instead of using these constants.
    /// </summary>
    public const string SenderO5 = "O5 议会";
    public const string SenderSecurity = "站点安保部";
    public const string SenderEthics = "伦理委员会";
    public const string SenderInternalSec = "内部安保部";
    public const string SenderResearch = "异常研究部";
    public const string SenderMtf = "MTF 指挥部";
    public const string SenderEngineering = "设施工程部";
    public const string SenderFieldAgent = "外勤特工科";
    public const string SenderArchives = "基金会档案馆";
    public const string SenderLogistics = "站点后勤部";
    /// <summary>
    /// These chief titles contain redaction blocks as plain text. FormatResearchChiefMail and
    /// FormatSecurityChiefMail write the same strings inline, so editing these constants does not
    /// change those two mails.
    /// </summary>
    public const string SenderResearchChief = "Dr. ███ · 异常研究部主管";
    public const string SenderSecurityChief = "Capt. ███ · 站点安保队长";
    public const string SenderHr = "人事与编制办";
    public const string SenderMedical = "站点医疗部";

    /// <summary>
    /// Default squad designation, used by the obsolete overloads. FormatMtfReportRefund also spells
    /// it out as a literal.
    /// </summary>
    public const string MtfDesignation = "MTF Epsilon-11（九尾狐）";
    /// <summary>
    /// Individual council-seat senders: O5-2 and O5-13 sign the two warhead key mails, and O5-7
    /// signs the salvo veto mail.
    /// </summary>
    public const string SenderO5Two = "O5-2";
    public const string SenderO5Thirteen = "O5-13";
    public const string SenderO5Seven = "O5-7";

    /// <summary>
    /// Returns the site code, followed by the sub-designation in corner brackets when the campaign
    /// has a non-blank one. For example, a sub-designation of 静默子午线 gives SCP-CN-465「静默子午线」. With
    /// the default null world, sub is null and the bare code is returned, so every parameterless
    /// call in this class prints SCP-CN-465 whatever the campaign state.
    /// </summary>
    public static string FormatSiteReference(GameWorld? world = null)
    {
        // The ?. only short-circuits a null world. When a world is given, its NarrativeCampaign is
        // dereferenced directly and must be non-null.
        var sub = world?.NarrativeCampaign.SiteSubDesignation;
        // IsNullOrWhiteSpace treats empty and spaces-only values as absent, so they never produce
        // empty brackets.
        if (!string.IsNullOrWhiteSpace(sub))
            return $"SCP-CN-465「{sub}」";
        return "SCP-CN-465";
    }

    /// <summary>
    /// Adds one procedure sentence for each recognised flag, in the fixed order of the checks
    /// below, not in the enum's numeric order. For example, RequiresObservation together with
    /// FireHazard gives the observation sentence, a space, then the fire-safety sentence.
    /// </summary>
    public static string GetBehaviorProcedureSummary(ScpBehaviorFlags flags)
    {
        // None returns the routine-patrol sentence. A value whose set bits match none of the
        // checks below instead falls through and returns an empty string from the join.
        if (flags == ScpBehaviorFlags.None)
            return "按标准收容协议执行日常巡检。";

        // The list collects sentences in check order, and its order becomes the output order.
        var parts = new System.Collections.Generic.List<string>();
        if (flags.HasFlag(ScpBehaviorFlags.RequiresObservation))
            parts.Add("须维持直接视线观察，观察轮班不得中断。");
        if (flags.HasFlag(ScpBehaviorFlags.FaceSensitive))
            parts.Add("严禁向收容单元传入任何人脸图像或生物特征数据。");
        if (flags.HasFlag(ScpBehaviorFlags.MoraleBoost))
            parts.Add("经批准可进行有限互动，用于缓解站点人员压力。");
        if (flags.HasFlag(ScpBehaviorFlags.InfectionRisk))
            parts.Add("须在四级生化隔离条件下操作，接触人员需医护监督。");
        if (flags.HasFlag(ScpBehaviorFlags.CrystallizationRisk))
            parts.Add("禁止裸手接触，须花岗岩封存柜与生物密封邻廊。");
        if (flags.HasFlag(ScpBehaviorFlags.NetworkIsolated))
            parts.Add("须物理断网收容，工程组定期巡检隔离接口。");
        if (flags.HasFlag(ScpBehaviorFlags.CorrosiveHazard))
            parts.Add("须使用高于最低标准的强化收容单元，防止结构腐蚀。");
        if (flags.HasFlag(ScpBehaviorFlags.IdentityTheftRisk))
            parts.Add("须严格人员隔离，禁止非安保人员接近收容区。");
        if (flags.HasFlag(ScpBehaviorFlags.MemeticHazard))
            parts.Add("须限制暴露时长，防范模因/认知危害影响研究人员。");
        if (flags.HasFlag(ScpBehaviorFlags.AggressiveEntity))
            parts.Add("须维持足额武装安保轮班，防止攻击性突破。");
        if (flags.HasFlag(ScpBehaviorFlags.PlagueDoctor))
            parts.Add("禁止 D 级人员单独进入收容区，防范「治愈」转化。");
        if (flags.HasFlag(ScpBehaviorFlags.FireHazard))
            parts.Add("须保障阻燃收容与稳定供电，防止温控失效。");

        // Joined with a single space; each sentence already ends in a full-width period, so the
        // result reads as one paragraph.
        return string.Join(" ", parts);
    }

    /// <summary>
    /// Maps each movement kind to one fixed advisory sentence. Any kind without its own arm gets
    /// the generic corridor-pathfinding text.
    /// </summary>
    public static string GetMovementProcedureSummary(ScpMovementKind kind) => kind switch
    {
        ScpMovementKind.ObservationTeleport =>
            "须维持不间断直接视线；视线中断时实体可能高速位移并攻击附近人员。",
        ScpMovementKind.CalmEnrageBreaker =>
            "常态移动极慢；目击面部后约 2 分钟情绪激化，随后跨层狂暴追击并撕裂路径上的门禁。",
        ScpMovementKind.NetworkBound =>
            "失控后仍锚定于机房/断网收容区附近，不应脱离网络隔离设施范围。",
        ScpMovementKind.PhasePredator =>
            "可无视关闭中的闸门格缓慢逼近；须使用高于最低标准的强化收容结构。",
        ScpMovementKind.Rolling =>
            "以滚动方式较快移动，攻击性较低，但须防止进入未授权区域。",
        ScpMovementKind.PredatorySprint =>
            "狩猎时高速冲刺追击，须维持武装安保轮班与充足反应距离。",
        ScpMovementKind.SoundLure =>
            "平时潜伏慢移，感知猎物后爆发加速；须维持声学隔离与不明人声禁令。",
        ScpMovementKind.Erratic =>
            "移动模式不可预测，可能短距跳跃；避免突然刺激与人员聚集。",
        ScpMovementKind.Stationary =>
            "样本/设施类异常，不自主游荡；突破后仍应限制在原收容单元周边。",
        _ =>
            "按标准走廊寻路移动，速度因个体而异。"
    };

    public static string FormatO5MissionBody(string missionId, string description, int days, decimal reward, decimal penalty)
        => FormatO5MissionBody(missionId, description, days, reward, penalty, DirectorStyleAxis.Pragmatic);

    /// <summary>
    /// Builds an O5 mission letter in this order: uppercased id, site line, a style-dependent
    /// objective block, deadline, reward, penalty, then the O5 sign-off. Money uses the N0 format
    /// with no format provider, so grouping and rounding follow the current culture; 12500m prints
    /// as 12,500 under comma grouping.
    /// </summary>
    public static string FormatO5MissionBody(string missionId, string description, int days, decimal reward, decimal penalty, DirectorStyleAxis style)
    {
        // Ethical and Aggressive put a directive sentence before a labelled objective.
        // Bureaucratic recasts the objective as a KPI line and repeats days in the acceptance
        // criteria. All other styles pass the description through unchanged.
        var flavor = style switch
        {
            DirectorStyleAxis.Ethical =>
                $"请严格遵循基金会收容规程与伦理审查要求执行本合同。\n目标：{description}",
            DirectorStyleAxis.Aggressive =>
                $"须在指定期限内完成目标，延误将视为站点安保能力不足。\n目标：{description}",
            DirectorStyleAxis.Bureaucratic =>
                $"KPI 指标：{description}\n验收标准：进度 100% · 期限 {days} 日 · 审计档案同步。",
            _ =>
                description
        };

        // ToUpperInvariant keeps the id's casing independent of the current culture, so o5-m-007
        // becomes O5-M-007. missionId must be non-null.
        return
            $"指令编号：{missionId.ToUpperInvariant()}\n" +
            $"适用站点：{FormatSiteReference()}\n\n" +
            $"{flavor}\n\n" +
            $"执行期限：{days} 个自然日。\n" +
            $"完成奖励：拨款 ¥{reward:N0}。\n" +
            $"未达成处罚：罚款 ¥{penalty:N0}，并记入站点审计档案。\n\n" +
            $"此致，\n{SenderO5}";
    }

    /// <summary>
    /// styleLabel and description are inserted verbatim. The closing line states that the
    /// assessment only affects O5 contract tone and type weights.
    /// </summary>
    public static string FormatDirectorStyleAssessment(string styleLabel, string description) =>
        $"人事档案摘要 — 站点主管长期决策评估\n\n" +
        $"当前主管风格归类：{styleLabel}\n" +
        $"{description}\n\n" +
        $"此评估仅影响 O5 合同邀约语气与类型权重，不改变审计评级。\n\n" +
        $"此致，\n{SenderO5}";

    /// <summary>
    /// N0 rounds to whole yuan for display only; the amount passed in is not changed.
    /// </summary>
    public static string FormatO5MissionComplete(string title, decimal reward) =>
        $"合同「{title}」已验收通过。\n" +
        $"拨款 ¥{reward:N0} 已计入 {FormatSiteReference()} 运营账户。\n\n" +
        $"此致，\n{SenderO5}";

    /// <summary>
    /// Failure letter that also announces a monthly funding cut. The size of that cut is not part
    /// of the text.
    /// </summary>
    public static string FormatO5MissionFailed(string title, decimal penalty) =>
        $"合同「{title}」未在指定期限内达成目标。\n" +
        $"罚款 ¥{penalty:N0} 已从 {FormatSiteReference()} 运营账户扣除，并记入站点审计档案。\n" +
        $"月度拨款将相应下调。\n\n" +
        $"此致，\n{SenderO5}";

    /// <summary>
    /// The three milestones and their thresholds (3 SCPs assigned, 30 days without breach, no new
    /// censure) are literal text. Only totalDays is a parameter.
    /// </summary>
    public static string FormatRenewalContractOffer(int totalDays) =>
        $"站点：{FormatSiteReference()}\n\nO5 议会签发多阶段续约合同。须在 {totalDays} 个自然日内并行完成以下里程碑：\n" +
        "1. 收容规模 — 至少 3 个 SCP 已分配至收容单元\n" +
        "2. 零突破纪律 — 连续 30 游戏日无收容失效\n" +
        "3. 伦理清白 — 合同期内不得新增伦理训诫\n\n" +
        "各里程碑达成时将发放阶段拨款；全部完成将获得终局续约确认与专项拨款。\n\n" +
        $"此致，\n{SenderO5}";

    /// <summary>
    /// milestone is printed against a fixed denominator of 3, matching the three milestones in the
    /// offer; a value of 2 prints 2/3.
    /// </summary>
    public static string FormatRenewalPhaseComplete(int milestone, string label, decimal reward) =>
        $"续约里程碑 {milestone}/3「{label}」已验收。\n阶段拨款 ¥{reward:N0} 已入账。\n\n此致，\n{SenderO5}";

    /// <summary>
    /// Final renewal letter; only the reward amount varies.
    /// </summary>
    public static string FormatRenewalFinalComplete(decimal reward) =>
        $"多阶段续约合同全部里程碑已达成。\n终局拨款 ¥{reward:N0} 已入账；站点主管职务进入标准续约评估轨道。\n\n此致，\n{SenderO5}";

    /// <summary>
    /// reason is concatenated unformatted between fixed lines. The sign-off is a literal rather
    /// than SenderO5, so it does not follow edits to that constant.
    /// </summary>
    public static string FormatRenewalFailed(string reason) =>
        "多阶段续约合同违约。\n" + reason + "\n审计档案已更新，月度拨款将相应下调。\n\n此致，\nO5 议会";

    /// <summary>
    /// The downgrade terms are literal text: one staff cut, staff cap −1, +7 days, audit −8 and a
    /// ¥5,000 funding cut. Only title and daysLeft vary.
    /// </summary>
    public static string FormatMissionDowngradeOffer(string title, int daysLeft) =>
        $"合同「{title}」剩余 {daysLeft} 日且进度不足。\n" +
        $"O5 提供一次性缩编续命方案：裁减 1 名编内人员、编制上限 -1、期限延长 7 日；\n" +
        $"代价为审计 -8 与月度拨款下调 ¥5,000。\n" +
        $"请在简报面板确认或拒绝。\n\n此致，\n{SenderO5}";

    /// <summary>
    /// extensionDays comes from the caller and is not tied to the 7 days written in the offer
    /// letter.
    /// </summary>
    public static string FormatMissionDowngradeAccepted(string title, int extensionDays) =>
        $"合同「{title}」缩编续命方案已生效，期限延长 {extensionDays} 日。\n" +
        "请在此窗口内完成合同目标。\n\n此致，\n" + SenderO5;

    /// <summary>
    /// Same layout as the standard mission letter, with two differences: a classification line is
    /// added, and the objective is always the literal [REDACTED]. The real description is only
    /// shown through FormatSecretMissionRevealed.
    /// </summary>
    public static string FormatSecretMissionBody(string missionId, int days, decimal reward, decimal penalty, DirectorStyleAxis style)
    {
        // Only Ethical and Bureaucratic have their own flavor line. Every other style gets the
        // encrypted-target line.
        var flavor = style switch
        {
            DirectorStyleAxis.Ethical => "机密指令须严格遵循伦理与收容规程；具体目标在验收后解密归档。",
            DirectorStyleAxis.Bureaucratic => "本指令列为 O5-██ 级机密 KPI，验收前不得向编内人员披露具体指标。",
            _ => "本指令目标已加密。完成验收后 O5 理事会将解密全文并记入审计档案。"
        };

        return
            $"指令编号：{missionId.ToUpperInvariant()}\n" +
            $"适用站点：{FormatSiteReference()}\n" +
            $"密级：O5-██ / EYES ONLY\n\n" +
            $"{flavor}\n\n" +
            "目标：[REDACTED]\n" +
            $"执行期限：{days} 个自然日。\n" +
            $"完成奖励：拨款 ¥{reward:N0}。\n" +
            $"未达成处罚：罚款 ¥{penalty:N0}，并记入站点审计档案。\n\n" +
            $"此致，\n{SenderO5}";
    }

    /// <summary>
    /// Reveal letter, pairing the contract title with its real objective text and the reward.
    /// </summary>
    public static string FormatSecretMissionRevealed(string title, string description, decimal reward) =>
        $"机密合同「{title}」验收完成。O5 理事会解密如下：\n\n" +
        $"真实目标：{description}\n" +
        $"拨款 ¥{reward:N0} 已入账。\n\n此致，\n" + SenderO5;

    /// <summary>
    /// The grace period is interpolated from the constant 5, so it always reads 5 days. The audit
    /// −12 and ¥3,000 are also literal; only title and decisionHours vary.
    /// </summary>
    public static string FormatMissionNegotiationOffer(string title, int decisionHours) =>
        $"合同「{title}」已超出执行期限，O5 提供一次性违约谈判窗口（{decisionHours} 游戏小时）：\n" +
        $"消耗审计信用换取 {5} 日宽限期（审计 -12 · 月拨款 -¥3,000）。\n" +
        $"请在简报面板确认或拒绝。拒绝或超时将按标准违约结算。\n\n此致，\n{SenderO5}";

    /// <summary>
    /// auditCost is printed after a literal minus sign, so it expects a positive amount: 12 prints
    /// 审计 -12. The ¥3,000 cut is fixed text.
    /// </summary>
    public static string FormatMissionNegotiationAccepted(string title, int extensionDays, int auditCost) =>
        $"合同「{title}」违约谈判方案已生效，期限延长 {extensionDays} 日。\n" +
        $"审计 -{auditCost} · 月拨款下调 ¥3,000（当次）。\n" +
        $"此为该合同唯一一次违约谈判机会。\n\n此致，\n{SenderO5}";

    /// <summary>
    /// Shows the audit as start → end without computing the difference. The streak is labelled in
    /// days.
    /// </summary>
    public static string FormatMissionKpiYearSummary(int yearIndex, int completed, int failed, int bestBreachStreak, int auditStart, int auditEnd) =>
        $"基金会年度 {yearIndex} O5 合同 KPI 摘要\n\n" +
        $"合同完成：{completed} · 违约：{failed}\n" +
        $"年度最佳零突破 streak：{bestBreachStreak} 日\n" +
        $"审计：{auditStart} → {auditEnd}\n\n" +
        $"详细进度见财政面板「O5 年度 KPI 看板」。\n\n此致，\n{SenderO5}";

    /// <summary>
    /// Gamble letter. The penalty line always adds a fixed audit −35 to the penalty passed in. The
    /// non-Aggressive text says rewards and fines are doubled, but the amounts printed are exactly
    /// what the caller passes; nothing is multiplied here.
    /// </summary>
    public static string FormatGambleMissionBody(string missionId, string description, int days, decimal reward, decimal penalty, DirectorStyleAxis style)
    {
        // Aggressive gets the severe-audit warning; every other style gets the doubled-stakes
        // line.
        var flavor = style switch
        {
            DirectorStyleAxis.Aggressive => "对赌合同：失败将引发严重审计后果。",
            _ => "本合同为对赌指令，奖励与罚金均为标准合同的两倍。"
        };

        return
            $"指令编号：{missionId.ToUpperInvariant()}\n" +
            $"适用站点：{FormatSiteReference()}\n\n" +
            $"{flavor}\n\n" +
            $"目标：{description}\n" +
            $"执行期限：{days} 个自然日。\n" +
            $"完成奖励：拨款 ¥{reward:N0}。\n" +
            $"未达成处罚：罚款 ¥{penalty:N0}；审计评级 -35。\n\n" +
            $"此致，\n{SenderO5}";
    }

    /// <summary>
    /// Priority-capture letter with no style variant. It adds that theft of the target by CI or the
    /// Serpent's Hand counts as a special security default.
    /// </summary>
    public static string FormatScpPriorityMissionBody(string missionId, string description, int days, decimal reward, decimal penalty) =>
        $"指令编号：{missionId.ToUpperInvariant()}\n" +
        $"适用站点：{FormatSiteReference()}\n\n" +
        $"O5 指定优先收容目标。{description}\n" +
        $"目标 SCP 遭 CI/蛇之手窃取将视为专项安保违约。\n\n" +
        $"执行期限：{days} 个自然日。\n" +
        $"完成奖励：拨款 ¥{reward:N0}。\n" +
        $"未达成处罚：罚款 ¥{penalty:N0}。\n\n" +
        $"此致，\n{SenderO5}";

    /// <summary>
    /// step and total are printed as step/total without checking that step is within 1..total. The
    /// penalty line states that the chain breaks on failure.
    /// </summary>
    public static string FormatMissionChainStepBody(string missionId, string description, int days, decimal reward, decimal penalty, int step, int total, DirectorStyleAxis style)
    {
        // Bureaucratic gets the KPI-linked line; others get the line saying the next step is
        // issued automatically.
        var flavor = style switch
        {
            DirectorStyleAxis.Bureaucratic => $"合同链步骤 {step}/{total} — KPI 档案已关联。",
            _ => $"本指令为 O5 合同链第 {step}/{total} 步，完成后将自动签发下一步。"
        };

        return
            $"指令编号：{missionId.ToUpperInvariant()}\n" +
            $"适用站点：{FormatSiteReference()}\n\n" +
            $"{flavor}\n\n" +
            $"目标：{description}\n" +
            $"执行期限：{days} 个自然日。\n" +
            $"完成奖励：拨款 ¥{reward:N0}。\n" +
            $"未达成处罚：罚款 ¥{penalty:N0}；本链将中断。\n\n" +
            $"此致，\n{SenderO5}";
    }

    /// <summary>
    /// Chain-complete letter: chain name and reward only.
    /// </summary>
    public static string FormatMissionChainComplete(string chainName, decimal reward) =>
        $"合同链「{chainName}」全部步骤已验收。\n链完成奖励 ¥{reward:N0} 已入账。\n\n此致，\n" + SenderO5;

    /// <summary>
    /// Reports the stage and the cumulative research-point milestone reached, both shown as given.
    /// </summary>
    public static string FormatResearchReportMail(string scpName, int stage, int milestone) =>
        $"异常研究简报 — {scpName} / 阶段 {stage}\n\n" +
        $"观察室累积研究点数已达 {milestone}。\n" +
        "基金会异常研究部已归档本阶段数据，相关拨款将随月度结算调整。\n\n" +
        $"此致，\n{SenderResearch}";

    /// <summary>
    /// Resupply report with fixed quantities (50 general supplies, 30 rations). The unit line comes
    /// from FormatMtfUnitLine.
    /// </summary>
    public static string FormatMtfReportSupplies(string designation, string? insigniaId = null) =>
        $"任务代号：OP-FIELD-RESUPPLY\n" +
        $"{FormatMtfUnitLine(designation, insigniaId)}\n\n" +
        $"外勤任务已完成。补给清单：\n" +
        "· 通用物资 ×50\n" +
        "· 应急口粮 ×30\n\n" +
        $"物资已移交 {FormatSiteReference()} 后勤部门。\n\n" +
        $"此致，\n{SenderMtf}";

    /// <summary>
    /// Capture report; scpName and scpId are shown together, and the letter asks the director to
    /// assign a containment cell.
    /// </summary>
    public static string FormatMtfReportCapture(string designation, string scpName, string scpId, string? insigniaId = null) =>
        $"任务代号：OP-CONTAIN-RECOVERY\n" +
        $"{FormatMtfUnitLine(designation, insigniaId)}\n\n" +
        $"外勤收容行动成功。异常个体 {scpName}（{scpId}）已送达站点外围检疫区。\n" +
        "请站点主管安排符合等级的收容单元并完成分配。\n\n" +
        $"此致，\n{SenderMtf}";

    /// <summary>
    /// Produces the squad header line for the supply, capture, failure and emergency-recall mails,
    /// so header formatting belongs in MtfInsigniaRegistry.FormatMailHeader. The refund report
    /// writes its own literal header instead.
    /// </summary>
    public static string FormatMtfUnitLine(string designation, string? insigniaId = null) =>
        Mtf.MtfInsigniaRegistry.FormatMailHeader(designation, insigniaId);

    /// <summary>
    /// Failure report naming only the SCP; the squad header still goes through FormatMtfUnitLine.
    /// </summary>
    public static string FormatMtfReportFailed(string designation, string scpName, string? insigniaId = null) =>
        $"任务代号：OP-CONTAIN-RECOVERY\n" +
        $"{FormatMtfUnitLine(designation, insigniaId)}\n\n" +
        $"外勤收容行动未能成功控制 {scpName}。编队已撤回，正在恢复就绪度。\n\n" +
        $"此致，\n{SenderMtf}";

    /// <summary>
    /// Obsolete form that delegates with the default designation and no insignia.
    /// </summary>
    [Obsolete("Use FormatMtfReportSupplies(string designation)")]
    public static string FormatMtfReportSupplies() =>
        FormatMtfReportSupplies(MtfDesignation);

    /// <summary>
    /// Obsolete form that delegates with the default designation and no insignia.
    /// </summary>
    [Obsolete("Use FormatMtfReportCapture with designation")]
    public static string FormatMtfReportCapture(string scpName, string scpId) =>
        FormatMtfReportCapture(MtfDesignation, scpName, scpId);

    /// <summary>
    /// Entirely literal: designation, sender and operation wording come from neither the constants
    /// nor FormatSiteReference.
    /// </summary>
    public static string FormatMtfReportRefund() =>
        "任务代号：OP-RECON-PATROL\n" +
        "执行单位：MTF Epsilon-11（九尾狐）\n\n" +
        "巡逻区域未发现新的未收容异常个体。任务费用部分退还至站点账户。\n\n" +
        "此致，\nMTF 指挥部";

    /// <summary>
    /// Bands are checked from high to low: 90 and above, 75 to 89, then everything lower, including
    /// negatives. For example, 80 returns the standard-renewal sentence.
    /// </summary>
    public static string GetVictoryNarrative(int auditRating) =>
        auditRating >= 90
            ? "O5 议会授予特级 commendation，站点列入基金会模范收容名录。"
            : auditRating >= 75
                ? "O5 议会确认合同目标达成，主管职务标准续约。"
                : "O5 议会批准观察期续约，请继续改善审计评级。";

    /// <summary>
    /// 3 or more loose gives full lockdown, exactly 2 gives the command takeover, and 1, 0 or a
    /// negative count gives the single-breach text.
    /// </summary>
    public static string GetDefeatNarrative(int looseCount) =>
        looseCount >= 3
            ? "多处收容同时失效，站点进入全面封锁，主管职务被永久撤销。"
            : looseCount >= 2
                ? "收容协议大面积失效，O5 议会下令接管站点指挥权。"
                : "单点收容突破超出处置能力，主管职务被撤销。";

    /// <summary>
    /// Reads GlobalAnomalyIndex and GocLockedScpIds from world, which must be non-null. The (int)
    /// cast truncates toward zero, so 87.9 prints as 87%. FormatSiteReference is called without the
    /// world here, so no sub-designation appears.
    /// </summary>
    public static string GetGocStrikeDefeatNarrative(GameWorld world) =>
        $"全球超自然联盟 PHYSICS Division Strike Team 已对失控 parathreat 执行火力覆盖（Liquidation）。\n" +
        $"108 理事会授权的第二使命（Second Mission）优先于基金会收容协议。\n" +
        $"站点 {FormatSiteReference()} 终止运营；{(int)world.GlobalAnomalyIndex}% 全球异常指数已触发外援撤离。\n" +
        $"GOC 锁定异常 {world.GocLockedScpIds.Count} 个。主管职务永久撤销。";

    /// <summary>
    /// Breach notice. reason is shown as the incident summary without any edits.
    /// </summary>
    public static string FormatBreachIncidentMail(string scpName, string reason) =>
        $"收容事故报告 — {scpName}\n" +
        $"站点：{FormatSiteReference()}\n\n" +
        $"事故摘要：{reason}\n" +
        $"安保部队已收到警报。请确认收容单元状态并提交事故报告至 O5 审计档案。\n\n" +
        $"此致，\n{SenderSecurity}";

    /// <summary>
    /// Recontainment notice. location is shown as given, and the state is stated as restored to
    /// Secure.
    /// </summary>
    public static string FormatRecontainMail(string scpName, string location) =>
        $"再收容确认 — {scpName}\n" +
        $"站点：{FormatSiteReference()}\n\n" +
        $"{scpName} 已被安保部队重新收容至 {location}。\n" +
        "收容单元状态已恢复为 Secure。请安排工程组检修相关设施。\n\n" +
        $"此致，\n{SenderSecurity}";

    /// <summary>
    /// Audit warning with no parameters; its sign-off is a literal line.
    /// </summary>
    public static string FormatFoundationAuditMail() =>
        $"站点：{FormatSiteReference()}\n\n" +
        "O5 议会审查组即将抵达。请确保所有收容文档、财政记录与人员编制表完整。\n" +
        "审查期间请维持站点正常运行，不得隐瞒任何收容事故。\n\n" +
        $"此致，\nO5 议会";

    /// <summary>
    /// Equipment-fault notice with no parameters; the 48-hour deadline is literal text.
    /// </summary>
    public static string FormatDeviceFaultMail() =>
        $"站点：{FormatSiteReference()}\n\n" +
        "复合通道 UPS 已切换备用电源。维护工单已自动生成并分配至工程组。\n" +
        "请确认受影响区域电力冗余，并在 48 小时内完成检修记录归档。\n\n" +
        $"此致，\n{SenderEngineering}";

    /// <summary>
    /// renewalComplete only changes the text when audit is also at least 75. A finished renewal
    /// with audit 60 falls through to the observation-period sentence. Otherwise the same 90 and 75
    /// bands as GetVictoryNarrative apply.
    /// </summary>
    public static string GetVictoryEventMessage(int auditRating, bool renewalComplete = false) =>
        renewalComplete && auditRating >= 75
            ? "站点 " + FormatSiteReference() + " 达到基金会运营标准，多阶段续约已完成，主管职务标准续约。"
            : auditRating >= 90
                ? "站点 " + FormatSiteReference() + " 达到基金会运营标准，O5 议会授予特级 commendation。"
                : auditRating >= 75
                    ? "站点 " + FormatSiteReference() + " 达到基金会运营标准，主管职务标准续约。"
                    : "站点 " + FormatSiteReference() + " 达到基金会运营标准，O5 议会批准观察期续约。";

    /// <summary>
    /// The 8% funding cut is literal text; days only sets the review length shown.
    /// </summary>
    public static string FormatFoundationReviewSanctionMail(int days) =>
        $"站点：{FormatSiteReference()}\n\n" +
        $"O5 议会审查组已进驻。审查期间（{days} 个自然日），站点月度拨款将临时下调 8%。\n" +
        "请配合审查并确保所有收容文档与财政记录完整。\n\n" +
        $"此致，\n{SenderO5}";

    /// <summary>
    /// Ethics notice that names the D-class casualty; the low-audit condition appears only as text.
    /// </summary>
    public static string FormatDClassCasualtyAuditMail(string victimName) =>
        $"站点：{FormatSiteReference()}\n\n" +
        $"伦理委员会注意到 {victimName} 在执行 D 级测试任务中损耗，且站点审计评级已低于标准线。\n" +
        "请提交损耗报告并说明测试规程合规性，否则将进一步影响拨款与审查评级。\n\n" +
        $"此致，\n{SenderEthics}";

    /// <summary>
    /// No parameters; it states the dispatch fee is not refunded. The sign-off is a literal line.
    /// </summary>
    public static string FormatMtfDispatchDeniedMail() =>
        "站点：" + FormatSiteReference() + "\n\n" +
        "鉴于当前站点审计评级，O5 议会驳回本次 MTF 派遣申请。\n" +
        "派遣费用不予退还。请改善站点收容与安保记录后重新申请。\n\n" +
        "此致，\nO5 议会";

    /// <summary>
    /// Stages 1 to 4 each have their own letter and sender. Every other value, including 0,
    /// negatives and 5 or more, produces the surface-penetration letter. daysLoose is shown in
    /// stages 1 to 4 only.
    /// </summary>
    public static string FormatBreachEscalationMail(string scpName, int stage, int daysLoose) =>
        stage switch
        {
            1 => $"收容突破升级通报 — {scpName}\n" +
                $"站点：{FormatSiteReference()}\n\n" +
                $"{scpName} 已失控 {daysLoose} 个自然日。安保部队持续追踪，请确认收容预案并增派接触力量。\n" +
                "所需安保接触人数：请查阅简报页「活跃收容突破」面板。\n\n" +
                "此致，\n" + SenderSecurity,
            2 => $"伦理关注 — {scpName} 持续失控\n" +
                $"站点：{FormatSiteReference()}\n\n" +
                $"{scpName} 失控已 {daysLoose} 天，或站点同时存在多处突破。站点威胁等级已上调。\n" +
                "伦理委员会要求说明测试与收容规程合规性，并提交损耗报告。\n\n" +
                "此致，\n" + SenderEthics,
            3 => $"O5 紧急通报 — {scpName}\n" +
                $"站点：{FormatSiteReference()}\n\n" +
                $"{scpName} 突破态势持续恶化（失控 {daysLoose} 天）。O5 议会授权站点启用紧急 MTF 召回程序。\n" +
                "请前往 C.A.S.S.I.E 面板，派遣就绪的特遣编队执行现场召回（需 breach 升级阶段 ≥3）。\n\n" +
                "此致，\n" + SenderO5,
            4 => $"区域沦陷 — {scpName}\n" +
                $"站点：{FormatSiteReference()}\n\n" +
                $"{scpName} 所在分区已被标记为沦陷区（失控 {daysLoose} 天）。该区内施工暂停，非战斗人员须撤离。\n" +
                "工程师须在重收容完成后 72 游戏小时内完成净化。\n\n" +
                "此致，\n" + SenderEthics,
            _ => $"地表渗透 — {scpName}\n" +
                $"站点：{FormatSiteReference()}\n\n" +
                $"{scpName} 已进入地表渗透阶段。外围防线与 GATE A 风险陡增，卫星关注度上升。\n" +
                "请立即调度武装安保 intercept，并评估 GATE D 密封选项。\n\n" +
                "此致，\n" + SenderO5
        };

    /// <summary>
    /// Lists the actual zone and the preferred zone in that order, both shown as given.
    /// </summary>
    public static string FormatWrongZoneAssignMail(string scpName, string preferredZone, string actualZone) =>
        $"收容区域违规通报 — {scpName}\n" +
        $"站点：{FormatSiteReference()}\n\n" +
        $"{scpName} 被分配至 {actualZone}，但其首选收容区域为 {preferredZone}。\n" +
        "当前收容状态已标记为风险。请尽快迁移至合规区域或加强安保编制。\n\n" +
        $"此致，\n{SenderSecurity}";

    /// <summary>
    /// Three outcomes in priority order. recontained wins even when liveRecoveryDowngrade is also
    /// true; otherwise the downgrade flag picks the lethal-loadout letter. With both false, the
    /// target was suppressed but no compliant empty cell existed.
    /// </summary>
    public static string FormatMtfEmergencyRecallMail(string designation, string scpName, bool recontained, bool liveRecoveryDowngrade = false, string? insigniaId = null)
    {
        // The header is built once and shared by all three branches.
        var header = FormatMtfUnitLine(designation, insigniaId);
        // First check: a full recontainment ignores the downgrade flag.
        if (recontained)
            return $"任务代号：OP-EMERGENCY-RECALL\n{header}\n\n" +
                $"紧急召回行动完成。{scpName} 已由 MTF 现场压制并移交收容单元。\n" +
                "收容状态已恢复，请工程组检修相关设施。\n\n" +
                $"此致，\n{SenderMtf}";

        // Second check: only reached when recontained is false.
        if (liveRecoveryDowngrade)
            return $"任务代号：OP-EMERGENCY-RECALL\n{header}\n\n" +
                $"紧急召回行动完成。{scpName} 已现场压制，但因装备编制不当（lethal breach 套件）\n" +
                "未能活捉回收至收容单元。目标生命体征不稳定，须改用 Contain 装备后再次尝试。\n\n" +
                $"此致，\n{SenderMtf}";

        // Fallback when both flags are false: the SCP stays in quarantine or wandering, and the
        // text says the threat level was lowered for now.
        return $"任务代号：OP-EMERGENCY-RECALL\n{header}\n\n" +
            $"紧急召回行动完成。{scpName} 已由 MTF 现场压制，但站点暂无合规空收容室。\n" +
            "异常个体仍处于检疫/游荡状态，站点威胁等级已临时下调。请尽快分配收容单元。\n\n" +
            $"此致，\n{SenderMtf}";
    }

    /// <summary>
    /// The ×1.5 training speed is literal text; only the candidate and squad names vary.
    /// </summary>
    public static string FormatMtfReplacementMail(string candidateName, string squadDesignation) =>
        $"替补训练授权\n\n" +
        $"{candidateName} 已获准作为 {squadDesignation} 的替补队员进入加速特遣训练。\n" +
        "训练进度 ×1.5；结业后将自动编入该编队。\n\n" +
        $"此致，\n{SenderMtf}";

    /// <summary>
    /// Obsolete form that keeps liveRecoveryDowngrade false and passes no insignia.
    /// </summary>
    [Obsolete("Use FormatMtfEmergencyRecallMail with designation")]
    public static string FormatMtfEmergencyRecallMail(string scpName, bool recontained) =>
        FormatMtfEmergencyRecallMail(MtfDesignation, scpName, recontained);

    /// <summary>
    /// Field report whose id combines the SCP id with a day number worked out from gameMinute.
    /// </summary>
    public static string FormatScpFieldReportMail(string scpName, string scpId, long gameMinute)
    {
        // 1440 minutes per game day, plus one so that minute 0 is day 1; minute 2880 gives day 3.
        // Integer division floors only for non-negative minutes.
        var day = (int)(gameMinute / 1440L) + 1;
        // Removes every case-insensitive occurrence of "scp-" and then uppercases. For example,
        // scp-173 at minute 2880 gives FA-173-0003. D4 pads to four digits but does not cut longer
        // numbers.
        var reportId = $"FA-{scpId.Replace("scp-", "", StringComparison.OrdinalIgnoreCase).ToUpperInvariant()}-{day:D4}";
        return
            $"现场代号：{reportId}\n" +
            $"上报单位：{SenderFieldAgent}\n" +
            $"站点：{FormatSiteReference()}\n\n" +
            $"外勤组确认新的未收容异常个体：{scpName}（{scpId}）。\n" +
            "情报来源包含民间目击、地方执法移交及基金会潜伏特工交叉验证。\n\n" +
            "请站点主管在科研中心启动「异常特性」研究，完成收容材料论证后方可申请 MTF 捕获。\n" +
            "长时间未收容将引发舆论与审计风险。\n\n" +
            $"此致，\n{SenderFieldAgent}";
    }

    /// <summary>
    /// tier is shown as the overdue level; the text reports that the threat index was raised but
    /// changes nothing itself.
    /// </summary>
    public static string FormatScpOverdueRumorMail(string scpName, string scpId, int tier) =>
        $"异常个体：{scpName}（{scpId}）\n" +
        $"站点：{FormatSiteReference()}\n\n" +
        $"内部安保部监测到社交媒体与地方新闻出现与该异常相关的模糊目击描述（超期等级 {tier}）。\n" +
        "尚未形成大规模曝光，但站点威胁指数已上调。\n\n" +
        "请加速研究、捕获与收容流程。\n\n" +
        $"此致，\n{SenderInternalSec}";

    /// <summary>
    /// Asks for a progress report within three days; that deadline is literal text.
    /// </summary>
    public static string FormatScpOverdueO5Mail(string scpName, string scpId, int tier) =>
        $"致 {FormatSiteReference()} 站点主管：\n\n" +
        $"{scpName}（{scpId}）自上报以来仍未完成收容（超期等级 {tier}）。\n" +
        "O5 议会要求三日内提交收容进度说明，否则将下调月度审计评级。\n\n" +
        $"此致，\n{SenderO5}";

    /// <summary>
    /// Text saying MTF capture is frozen for this SCP; this method only formats it.
    /// </summary>
    public static string FormatScpGocAttentionMail(string scpName, string scpId) =>
        $"致 {FormatSiteReference()} 站点主管：\n\n" +
        $"由于 {scpName}（{scpId}）长期未能收容，全球超自然联盟（GOC）已将其列入协同观察名单。\n" +
        "基金会 MTF 对该个体的捕获授权暂时冻结，直至站点提交整改方案并通过 O5 复核。\n\n" +
        $"此致，\n{SenderO5}";

    /// <summary>
    /// RequiresHearing picks which instruction paragraph follows the case description. ethicsCase
    /// must be non-null.
    /// </summary>
    public static string FormatEthicsCaseMail(EthicsCase ethicsCase) =>
        $"站点：{FormatSiteReference()}\n\n" +
        $"{ethicsCase.Description}\n\n" +
        $"{(ethicsCase.RequiresHearing ? "本案须先提交听证陈述，再选择委员会回应。逾期未答将视为不配合审查。" : "请在答复期限内前往伦理面板提交回应。逾期未答将视为不配合审查。")}\n\n" +
        $"此致，\n{SenderEthics}";

    /// <summary>
    /// Ethics case text with no parameters; it closes with the committee's fixed motto line.
    /// </summary>
    public static string FormatDClassActivationCaseDescription() =>
        "站点主管：\n\n" +
        "贵站点申请启用 D 级测试劳务计划。伦理委员会须评估测试必要性、损耗上限与书面规程。\n" +
        "请提交完整测试方案，或说明最小化测试范围。未经批准不得启用 D 级劳务。\n\n" +
        "记住：基金会不对人施加不必要的 cruelty。 cruelty 是否必要，由我们裁定。";

    /// <summary>
    /// Lists the three sourcing channels; the audit ≥55 requirement appears only as text.
    /// </summary>
    public static string FormatDClassSourceCaseDescription() =>
        "站点主管：\n\n" +
        "启用 D 级测试劳务前，须向伦理委员会书面声明人员来源：\n" +
        "· 采购渠道 — 稳定供应，但可能增加卫星关注度与民间传闻风险\n" +
        "· 转籍渠道 — 费用较低，供应可能因运输延迟波动\n" +
        "· 合成培育 — 供应最稳定，但伦理压力更高，且须审计 ≥55\n\n" +
        "暂缓声明将导致 D 级补充费用上浮，直至完成声明。";

    /// <summary>
    /// The 7-day threshold is literal text; scpName is concatenated directly.
    /// </summary>
    public static string FormatTestNeglectCaseDescription(string scpName) =>
        "站点主管：\n\n" +
        scpName + " 定期 D 级测试已连续缺席超过 7 游戏日。伦理委员会要求说明测试日程延误原因，\n" +
        "并提交修订后的测试规程或申请研究监督延期。";

    /// <summary>
    /// Casualty case text; only the victim name varies.
    /// </summary>
    public static string FormatCasualtyReportCaseDescription(string victimName) =>
        "站点主管：\n\n" +
        victimName + " 在执行 D 级测试任务中损耗。请提交月度损耗报告，说明测试规程合规性，\n" +
        "或申请修订测试方案以降低不必要伤亡。";

    /// <summary>
    /// Volunteer casualty case: names both the staff member and the SCP.
    /// </summary>
    public static string FormatVolunteerCasualtyCaseDescription(string victimName, string scpName) =>
        $"站点主管：\n\n" +
        $"编内人员 {victimName} 在 {scpName} 自愿受试测试中伤亡。此事件已列为伦理委员会重案。\n" +
        $"请立即提交事故说明、知情同意记录与测试审批材料，或申请修订编内受试规程。";

    /// <summary>
    /// Audit mail for the same event as the volunteer case description, with different wording.
    /// </summary>
    public static string FormatVolunteerCasualtyAuditMail(string victimName, string scpName) =>
        $"站点主管：\n\n" +
        $"编内自愿受试者 {victimName} 在 {scpName} 测试中伤亡。伦理委员会已启动重案调查，\n" +
        $"并通知 O5 议会关注编内受试合规性。请配合提交完整材料，拖延将加重训诫。";

    /// <summary>
    /// casualtyCount is shown as given and described as covering test, labour and riot losses.
    /// </summary>
    public static string FormatMonthlyCasualtyReportCaseDescription(int casualtyCount) =>
        "站点主管：\n\n" +
        $"本月 D 级人员损耗共计 {casualtyCount} 名（含测试、劳务与暴动相关）。伦理委员会要求提交\n" +
        "月度损耗汇总报告，说明测试规程合规性与伤亡控制措施。";

    /// <summary>
    /// Each archive line becomes a bullet. An empty sequence leaves only the header text, and the
    /// sequence is enumerated once, during the join.
    /// </summary>
    public static string FormatTestArchiveSpotCheckDescription(System.Collections.Generic.IEnumerable<string> archiveLines) =>
        "站点主管：\n\n" +
        "伦理委员会在例行审查中抽查 D 级测试档案，请配合说明以下记录之合规性：\n\n" +
        string.Join("\n", archiveLines.Select(l => $"· {l}"));

    /// <summary>
    /// Shows the current count, the ethics cap and housing capacity side by side; nothing compares
    /// them here.
    /// </summary>
    public static string FormatDClassCapHearingDescription(int count, int ethicsCap, int housingCap) =>
        "站点主管：\n\n" +
        $"当前 D 级在编 {count} 名，已达伦理委员会批准的编制上限 {ethicsCap}（宿舍容量 {housingCap}）。\n" +
        "继续补充或招聘 D 级人员须经伦理听证：论证测试必要性，或接受维持现有编制之决议。\n\n" +
        "记住：基金会不对人施加不必要的 cruelty。 cruelty 是否必要，由我们裁定。";

    /// <summary>
    /// Accountability case text; daysLoose is shown as given.
    /// </summary>
    public static string FormatBreachAccountabilityCaseDescription(string scpName, int daysLoose) =>
        "站点主管：\n\n" +
        $"{scpName} 已持续失控 {daysLoose} 天。伦理委员会要求说明收容与测试规程合规性，\n" +
        "并评估本次突破是否源于可避免的疏忽。";

    /// <summary>
    /// Duration is EndedMinute − StartedMinute, clamped to 0 when the end is not after the start.
    /// For example, 135 minutes prints as 2 小时 15 分钟.
    /// </summary>
    public static string FormatPostBreachReviewCaseDescription(BreachIncidentRecord record)
    {
        // The clamp keeps a record whose end is at or before its start from showing negative time.
        var duration = record.EndedMinute > record.StartedMinute
            ? record.EndedMinute - record.StartedMinute
            : 0L;
        // record must be non-null. The fine uses N0, and the resolution method is printed with the
        // enum's or string's own ToString.
        return
            "站点主管：\n\n" +
            $"{record.ScpName} 收容事故已闭环。伦理委员会要求对本次突破进行事后复盘问责。\n\n" +
            $"· 持续时长：{duration / 60} 小时 {duration % 60} 分钟\n" +
            $"· 峰值升级阶段：{record.PeakEscalationStage}\n" +
            $"· 编内伤亡：{record.StaffCasualties}\n" +
            $"· 处置方式：{record.ResolutionMethod}\n" +
            $"· 罚款：¥{record.FineAmount:N0}\n\n" +
            "请说明收容措施、电力与观察岗是否到位，并评估是否构成可避免的失职。";
    }

    /// <summary>
    /// Same duration rule as the review case, but in compact h/m form, with the raw start and end
    /// minutes and the sector key. The text mentions a local Markdown copy; this method only
    /// returns the string and writes nothing.
    /// </summary>
    public static string FormatPostMortemReport(BreachIncidentRecord record)
    {
        var duration = record.EndedMinute > record.StartedMinute
            ? record.EndedMinute - record.StartedMinute
            : 0L;
        // The checklist section is built from the record's ScpId through
        // FormatPostMortemComplianceChecklist.
        return
            $"突破复盘报告 — {record.ScpName}\n" +
            $"站点：{FormatSiteReference()}\n\n" +
            $"## 事故摘要\n" +
            $"· 开始：游戏分钟 {record.StartedMinute}\n" +
            $"· 结束：游戏分钟 {record.EndedMinute}\n" +
            $"· 持续：{duration / 60}h {duration % 60}m\n" +
            $"· 峰值阶段：{record.PeakEscalationStage}\n" +
            $"· 编内伤亡：{record.StaffCasualties}\n" +
            $"· 处置：{record.ResolutionMethod}\n" +
            $"· 罚款：¥{record.FineAmount:N0}\n" +
            $"· 区域：{record.SectorKey}\n\n" +
            $"## 合规检查\n{FormatPostMortemComplianceChecklist(record.ScpId)}\n\n" +
            $"完整 Markdown 副本已写入本地 Incidents 目录（如可用）。\n\n" +
            $"此致，\n{SenderSecurity}";
    }

    /// <summary>
    /// Only scpId varies; the 24-hour and 20-minute limits are literal.
    /// </summary>
    public static string FormatPostMortemComplianceChecklist(string scpId) =>
        "· 收容措施解锁状态：请对照收容面板核查 " + scpId + "\n" +
        "· 电力/观察岗：复盘时须确认事故前 24 小时值班记录\n" +
        "· 临时收容：若使用 temp 单元，须说明是否超 20 分钟时限";

    /// <summary>
    /// permanentBonus is formatted with one decimal, so 2 prints +2.0. streak and reason are shown
    /// as given.
    /// </summary>
    public static string FormatRecontainFailureAdviceMail(string scpName, int streak, float permanentBonus, string reason) =>
        $"站点主管：\n\n" +
        $"{scpName} 重收容连续失败 {streak} 次（最近：{reason}）。\n" +
        $"该异常已累积永久威胁加成 +{permanentBonus:0.0}，同类战术成功率下降。\n\n" +
        "建议：更换收容单元、增编安保、轮换 MTF 编队或等待升级阶段回落后再试。\n\n" +
        $"此致，\n{SenderSecurity}";

    /// <summary>
    /// {gocAttention:0} rounds to a whole number, so 42.6 shows as 43%. No ×100 is applied, so the
    /// value must already be on a 0–100 scale.
    /// </summary>
    public static string FormatCivilianCasualtyGocMail(int casualties, float gocAttention) =>
        $"致 {FormatSiteReference()} 站点主管：\n\n" +
        $"抽象统计表明近期地表渗透已造成约 {casualties} 名民间伤亡（基金会口径）。\n" +
        $"全球超自然联盟（GOC）已将本站列入协同观察（关注 {gocAttention:0}%）。\n\n" +
        "请控制地表活动、加强外围防线，并准备向 O5 提交公关与法律应对方案。\n\n" +
        $"此致，\nGOC 联络处（经由 O5 转发）";

    /// <summary>
    /// The ** markers are part of the returned text; the 7-day minimum stay is literal.
    /// </summary>
    public static string FormatGocObserverDeployMail(string reason, float gocAttention) =>
        $"致 {FormatSiteReference()} 站点主管：\n\n" +
        $"鉴于 {reason}，全球超自然联盟（GOC）已通过 O5 议会协调，向本站派驻 **协同观察员**。\n" +
        $"观察员将监督站点对异常威胁的处置方式，并 **冻结一切核武协议**（含单弹头、O5 齐射及 C.A.S.S.I.E 自动响应）。\n\n" +
        $"当前 GOC 关注等级：{gocAttention:0}%\n" +
        $"最短驻站期：7 游戏日。危机解除且关注等级回落后方可申请撤离。\n\n" +
        "请优先控制地表渗透、完成收容，并向 O5 提交协同观察合规报告。\n\n" +
        $"此致，\nGOC 联络处（经由 O5 转发）";

    /// <summary>
    /// stayDays is shown as given; the 21-day compliance window is literal.
    /// </summary>
    public static string FormatGocObserverLiftMail(int stayDays, float gocAttention) =>
        $"致 {FormatSiteReference()} 站点主管：\n\n" +
        $"协同观察员已完成 {stayDays} 日驻站任务并撤离本站。\n" +
        $"当前 GOC 关注等级：{gocAttention:0}%\n\n" +
        "核武协议恢复既有 O5 授权流程（仍受审计评级与 C.A.S.S.I.E 权限档约束）。\n" +
        $"请在 21 游戏日内维持合规，避免观察员再次进驻。\n\n" +
        $"此致，\nGOC 联络处（经由 O5 转发）";

    /// <summary>
    /// The 70-day overdue figure is literal; days is the remaining countdown.
    /// </summary>
    public static string FormatGocStrikeCountdownMail(string scpName, string scpId, int days) =>
        $"致 {FormatSiteReference()} 站点主管：\n\n" +
        $"{scpName}（{scpId}）已超期 70 日且列入 GOC 观察名单。\n" +
        $"PHYSICS Division 已向 108 理事会提交 **火力覆盖（Liquidation）** 授权申请。\n\n" +
        $"你须在 **{days} 游戏日** 内完成收容并分配至合规单元，否则 Strike Team 将执行打击。\n" +
        $"注意：GOC 锁定异常 **不可** 通过 MTF 外勤捕获。\n\n" +
        $"此致，\nGOC 联络处（经由 O5 转发）";

    /// <summary>
    /// gai and the lock count are shown; gai is rounded to a whole percent.
    /// </summary>
    public static string FormatGocStrikeMail(string scpLabel, float gai, int gocLockCount) =>
        $"紧急通报 — {FormatSiteReference()}\n\n" +
        $"全球超自然联盟 PHYSICS Division 已对 {scpLabel} 执行火力覆盖。\n" +
        "站点运营终止；编内人员按 Veil 协议疏散。\n\n" +
        $"· 全球异常指数：{gai:0}%\n" +
        $"· GOC 锁定异常：{gocLockCount} 个\n\n" +
        "O5 议会已接收事故报告。主管职务永久撤销。\n\n" +
        $"此致，\n{SenderO5}";

    /// <summary>
    /// Ends with the CASSIE command names instead of a sender line.
    /// </summary>
    public static string FormatSatelliteScanStartMail(float attention) =>
        $"内部安全部预警：\n\n" +
        $"轨道侦察窗口已开启。当前卫星关注度 {attention:0}%。\n" +
        "请立即降低 GATE/停机坪/装甲车等地表活动，或启动 **伪装层加固** / **地表静默** 协议。\n\n" +
        $"C.A.S.S.I.E 指令：surface_disguise / surface_blackout";

    /// <summary>
    /// Success result; attention is rounded to a whole percent.
    /// </summary>
    public static string FormatSatelliteScanSuccessMail(float attention) =>
        $"轨道侦察窗口已结束。\n\n" +
        $"地表伪装层通过评估（关注度 {attention:0}%）。GOC 协同观察压力略降。\n" +
        "请维持低地表活动频率。";

    /// <summary>
    /// Failure result; attention is rounded to a whole percent.
    /// </summary>
    public static string FormatSatelliteScanFailMail(float attention) =>
        $"轨道侦察窗口已结束 — **未通过**。\n\n" +
        $"关注度仍处 {attention:0}%，民间传闻与 GOC 关注升级。\n" +
        "请加强伪装层并控制地表活动。";

    /// <summary>
    /// The three reply options and the 7-day window are literal; only the casualty count and
    /// attention vary.
    /// </summary>
    public static string FormatUnAnomalyContactMail(int casualties, float gocAttention) =>
        $"致 {FormatSiteReference()} 站点主管：\n\n" +
        $"联合国异常事务联络处注意到本站民间伤亡报告（累计 {casualties}）与 GOC 关注等级 {gocAttention:0}%。\n" +
        $"108 理事会要求站点主管在 **7 游戏日** 内选择外交应对方案：\n\n" +
        "A. 配合 UN 独立调查 — 降低 GOC 压力，但审计与卫星关注度承压\n" +
        "B. 基金会公关封口 — 支付公关预算，维持 Veil\n" +
        "C. 援引基金会外交豁免 — 短期拖延，但可能触发轨道侦察\n\n" +
        "请在邮件阅读器中选择答复。\n\n" +
        $"此致，\n联合国异常事务联络处";

    /// <summary>
    /// cost and daysLeft vary. The 14-day deferral, the limit of 2 payments and the 30-day cooldown
    /// are literal.
    /// </summary>
    public static string FormatGocDiplomaticRansomMail(string scpName, string scpId, decimal cost, int daysLeft) =>
        $"致 {FormatSiteReference()} 站点主管：\n\n" +
        $"GOC **PSYCHE Division** 已通过 O5 议会非正式渠道，就 {scpName}（{scpId}）的 **Liquidation Deferral** 提出协调方案。\n\n" +
        $"PHYSICS Division 打击授权倒计时剩余 **{daysLeft} 游戏日**。108 理事会尚未最终表决，PSYCHE 可代为争取延期：\n\n" +
        $"A. **支付 PSYCHE 协调金 ¥{cost:N0}** — 推迟 Liquidation 授权 **14 游戏日**\n" +
        "   （GOC 关注上升，O5 审计承压；**不解除 GOC 锁**，MTF 捕获权仍冻结）\n\n" +
        "B. **拒绝非正式协议** — 倒计时照常；无额外惩罚\n\n" +
        "同一异常最多支付 **2 次**；全站冷却 **30 日**。\n\n" +
        "请在邮件阅读器中选择。\n\n" +
        $"此致，\nGOC PSYCHE Division（经由 O5 转发）";

    /// <summary>
    /// observerActive only inserts or omits a clause. When false, an empty string is interpolated
    /// and the next line starts directly with the full-width comma.
    /// </summary>
    public static string FormatGocInfoShareProposalMail(float gai, float gocAttention, bool observerActive) =>
        $"致 {FormatSiteReference()} 站点主管：\n\n" +
        $"鉴于全球异常指数 **{gai:0}%**、GOC 关注 **{gocAttention:0}%**\n" +
        $"{(observerActive ? "及协同观察员驻站" : "")}，PSYCHE Division 提议签署 **非正式情报共享协议**（无正式外交关系）：\n\n" +
        "A. **有限共享**（异常编目摘要）— GAI **−8**；站点威胁 **−1**\n" +
        "   · 审计 **−3** · CI 渗透 **+8**\n" +
        "   · 协议 **14 日**\n\n" +
        "B. **深度共享**（收容布局 + 人员编册摘要）— GAI **−15**；GOC 关注 **−10%**\n" +
        "   · MTF 捕获 GAI 惩罚临时 **−0.05**\n" +
        "   · 审计 **−6** · CI 渗透 **+15**\n" +
        "   · 累积 **情报外泄负债**（突击审计清算）· 25% 伦理审查\n\n" +
        "C. **拒绝协议** — GOC 关注 **+3%**\n\n" +
        "UN 外交免疫期内不可签署。请在邮件阅读器中选择。\n\n" +
        "此致，\nGOC PSYCHE Division（经由 O5 转发）";

    /// <summary>
    /// A leakDebt above 0 shows the count; 0 or less shows the no-debt line. The tier name comes
    /// from FormatInfoShareTier.
    /// </summary>
    public static string FormatGocInfoShareConclusionMail(Goc.GocInfoShareChoice tier, int leakDebt) =>
        $"致 {FormatSiteReference()} 站点主管：\n\n" +
        $"非正式情报共享协议已到期（层级：{FormatInfoShareTier(tier)}）。\n" +
        $"{(leakDebt > 0 ? $"当前累积情报外泄记录：**{leakDebt}** 项（突击审计时可清算）。" : "无外泄负债记录。")}\n\n" +
        $"PSYCHE Division 联络渠道保持开放；**45 游戏日** 后可再次提案。\n\n" +
        $"此致，\nGOC PSYCHE Division（经由 O5 转发）";

    /// <summary>
    /// Only Limited and Deep have labels; every other value prints 未知.
    /// </summary>
    private static string FormatInfoShareTier(Goc.GocInfoShareChoice tier) =>
        tier switch
        {
            Goc.GocInfoShareChoice.Limited => "有限共享",
            Goc.GocInfoShareChoice.Deep => "深度共享",
            _ => "未知"
        };

    /// <summary>
    /// The doubled-penalty terms are literal text; stayDays, reason and auditRating are shown as
    /// given.
    /// </summary>
    public static string FormatHeadquartersAuditDeployMail(int stayDays, string reason, int auditRating) =>
        $"站点主管：\n\n" +
        $"基金会总部已向 {FormatSiteReference()} 派驻 **特派审计组**，驻站 {stayDays} 游戏日。\n" +
        $"进驻原因：{reason}（当前审计 {auditRating}/100）。\n\n" +
        $"驻站期间：\n" +
        $"· 一切 **负面 KPI 审计扣分加倍**\n" +
        $"· O5 合同进度目标与违约罚款加倍\n" +
        $"· 研究赞助 KPI 门槛提高\n" +
        $"· 月度绩效申诉窗口暂停\n\n" +
        $"请配合审计组核查收容文档、财政台账与伦理记录。\n\n" +
        $"此致，\n{SenderO5}";

    /// <summary>
    /// {auditDelta:+0;-0} forces a sign: 5 prints +5, −3 prints -3, and 0 uses the first section
    /// and prints +0.
    /// </summary>
    public static string FormatHeadquartersAuditExpireMail(int stayDays, int auditDelta, int auditRating, string reason) =>
        $"站点主管：\n\n" +
        $"总部特派审计组已完成 {stayDays} 日驻站（原因：{reason}）并撤离。\n" +
        $"驻站期间审计净变动：{auditDelta:+0;-0} 分；当前审计 {auditRating}/100。\n\n" +
        $"KPI 加倍 scrutiny 已解除。若审计仍低于 40，总部将记录在案。\n\n" +
        $"此致，\n{SenderO5}";

    /// <summary>
    /// Routine review case; the audit is shown out of 100.
    /// </summary>
    public static string FormatRoutineAuditCaseDescription(int auditRating) =>
        $"站点主管：\n\n" +
        $"伦理委员会将对 {FormatSiteReference()} 开展例行审查（当前审计 {auditRating}/100）。\n" +
        $"请配合提供测试记录、D 级损耗台账与收容文档。拖延将记录在案。";

    /// <summary>
    /// techName is quoted in corner brackets.
    /// </summary>
    public static string FormatResearchOversightCaseDescription(string techName) =>
        "站点主管：\n\n" +
        $"研究项目「{techName}」涉及伦理审查联锁设施。请批准监督测试方案，\n" +
        $"或申请暂停相关研究直至书面规程落实。";

    /// <summary>
    /// level is shown as the censure grade; reason is inserted before a full-width period.
    /// </summary>
    public static string FormatCensureNotice(int level, string reason) =>
        $"站点：{FormatSiteReference()}\n\n" +
        $"伦理委员会现发出第 {level} 级训诫：{reason}。\n" +
        $"请改善站点合规记录。重复违规将导致调查期延长并上报 O5 议会。\n\n" +
        $"此致，\n{SenderEthics}";

    /// <summary>
    /// Approval letter with no parameters and a literal sign-off.
    /// </summary>
    public static string FormatDClassApprovalMail() =>
        "站点：" + FormatSiteReference() + "\n\n" +
        "伦理委员会已批准贵站点 D 级测试劳务计划。请确保：\n" +
        "· 所有测试均在书面规程框架内执行；\n" +
        "· 按月提交损耗报告；\n" +
        "· 禁止不必要的 cruelty。\n\n" +
        "您可在伦理面板启用或关闭 D 级劳务。\n\n" +
        $"此致，\n伦理委员会";

    /// <summary>
    /// One indented line per forecast entry. The whole text then has carriage returns removed and
    /// outer whitespace trimmed, so labels containing CRLF end up with bare LF.
    /// </summary>
    public static string FormatScp152ForecastMail(System.Collections.Generic.IReadOnlyList<CrisisForecastEntry> entries)
    {
        // Select is lazy; entries is enumerated during string.Join below.
        var lines = entries.Select(e =>
        {
            // Redacted entries replace their label with a fixed blacked-out marker.
            var label = e.IsRedacted ? "████（已涂黑）" : e.Label;
            return $"  第 {e.DayOffset} 日：{label}";
        });
        // The Replace and Trim apply to the whole assembled letter, not just the entry lines.
        return ($"站点：{FormatSiteReference()}\n\n" +
            "SCP-152 时空年鉴末页已更新。以下为未来七日模糊摘要（精度非 100%）：\n\n" +
            string.Join("\n", lines) + "\n\n" +
            "注：年鉴条目可能在更新瞬间消失约 1 秒后重现。请保持阅读室安静。\n\n" +
            $"此致，\n{SenderArchives}").Replace("\r", "").Trim();
    }

    /// <summary>
    /// YK-event notice with no parameters; its sign-off is a literal line.
    /// </summary>
    public static string FormatScp2700YkMail() =>
        $"站点：{FormatSiteReference()}\n\n" +
        "SCP-2700 深层 vault 倒计时已归零。YK 级现实稳定事件已触发。\n" +
            "站点审计、威胁基线与士气遭受重创。O5 议会批准启动「缩编站点」续命方案（如尚未使用）。\n\n" +
            $"请立即评估深层结构、地热维护与 vault 措施合规性。\n\n" +
            $"此致，\nO5 议会";

    /// <summary>
    /// The three 2317 mails are independent constants; the sequence they are sent in is up to the
    /// caller.
    /// </summary>
    public static string FormatScp2317MailPart1() =>
        $"[部分信息已编辑]\n\n" +
        $"Containment Area-179 合规审计通知。贵站点须知晓：存在一类 Keter 级异常（编号 ████-2317）\n" +
        "的收容规程在全球范围内以 Procedure 220-Calabasas 维持。该异常**不可被真正收容**，\n" +
        "基金会仅能维持「足够好」的叙事与仪式合规。\n\n" +
        $"此致，\nO5 议会";

    public static string FormatScp2317MailPart2() =>
        $"Procedure 220-Calabasas 执行摘要（██% 完成）\n\n" +
            "每日 solar noon 须完成指定 ritual 步骤。当前全球合规率 ████。\n" +
            "贵站点无需直接执行，但须在威胁评级 elevated 时保持规程意识。\n\n" +
            $"此致，O5 议会";

    public static string FormatScp2317MailPart3() =>
        $"诸界吞噬者 — 不可完成之收容\n\n" +
            $"SCP-2317 代表基金会最深层的不对称：我们记录、我们仪式、我们假装足够。\n" +
            $"当贵站点 Keter 密度与威胁基线持续升高，请理解部分终局文档仅为**叙事锚点**，\n" +
            $"而非可分配的收容任务。\n\n" +
            $"Secure. Contain. Protect.（在可能之处。）\n\n" +
            $"此致，O5 议会";

    /// <summary>
    /// Parts 1 to 4 have fixed lines; every other number, including 0, returns the closing line.
    /// </summary>
    public static string FormatScp5000Part(int part) => part switch
    {
        1 => $"[CLASSIFIED] 内部备忘录：基金会曾评估「对人类种族的 extermination 协议」可行性。",
        2 => $"[CLASSIFIED] 伦理委员会反对票摘要：「Why?」—— 三字质问贯穿全部辩论记录。",
        3 => $"[CLASSIFIED] 档案片段：无 jump scare，无实体突破。只有文档、选择与沉默。",
        4 => $"[CLASSIFIED] 研究主管笔记：若我们是对的，那么「保护」的定义是什么？",
        _ => $"[CLASSIFIED] 终章摘要：主管须自行回答 —— Why did you do it?"
    };

    /// <summary>
    /// States an ethics-axis +3 as text; this method applies nothing.
    /// </summary>
    public static string FormatScp5000ChoiceMail() =>
        "伦理委员会要求主管就 SCP-5000 风格档案作出立场说明（抽象伦理评估，无强制选项后果）。\n\n" +
            "您的抉择已记录至主管风格档案（伦理轴 +3）。\n\n" +
            $"此致，\n伦理委员会";

    /// <summary>
    /// Welcome letter that embeds FormatSiteReference without a world.
    /// </summary>
    public static string FormatScp001WelcomeMail()
    {
        return $"O5 议会正式确认：您已被任命为 {FormatSiteReference()} 站点主管。\n\n" +
            "【001 提案：守门者 — 可选战役叙事已启用】\n" +
            "本局游戏将收到 SCP-001 守门者提案相关邮件链。该内容为**纯叙事**，不强制收容任何 001 实体，\n" +
            "不影响标准合同 KPI。\n\n" +
            "Secure. Contain. Protect.";
    }

    /// <summary>
    /// Stages 1 and 2 are fixed; every other value returns the final entry.
    /// </summary>
    public static string FormatScp001CampaignMail(int stage) => stage switch
    {
        1 => "守门者提案（一）：古代石门与基金会起源的平行叙事。无需行动，仅供档案参考。",
        2 => "守门者提案（二）：若门后存在「守护」而非「毁灭」，主管职责是否改变？",
        _ => "守门者提案（终）：O5 议会不要求本站点采纳单一 001 正典。您的续约仍取决于常规范式 KPI。"
    };

    /// <summary>
    /// Puts a line chosen at the 75 threshold first, then appends the full GetVictoryNarrative
    /// text, so the audit value is compared with both 75 and 90.
    /// </summary>
    public static string GetVictoryNarrative001(int auditRating) =>
        (auditRating >= 75
            ? "守门者提案备忘：门仍关闭，站点存续。"
            : "守门者提案备忘：观察期续约，门后沉默。") + " " + GetVictoryNarrative(auditRating);

    /// <summary>
    /// Fixed prefix plus GetDefeatNarrative for the same count.
    /// </summary>
    public static string GetDefeatNarrative001(int looseCount) =>
        "守门者提案备忘：门扉震颤，但叙事不强制单一结局。 " + GetDefeatNarrative(looseCount);

    /// <summary>
    /// Raid warning with no parameters, signed with the internal security name only.
    /// </summary>
    public static string FormatCiRaidMail() =>
        $"{FormatSiteReference()} 主管：\n\n" +
        "情报显示混沌分裂者正在发动协同武装突袭。须立即：\n" +
        "1. C.A.S.S.I.E 全站封锁\n" +
        "2. 密封 GATE A\n" +
        "3. 调度 MTF / 安保反击编队\n\n" +
        "袭击者可能协同既有收容失效或试图劫走 Safe/Euclid 级异常。\n\n" +
        $"{SenderInternalSec}";

    /// <summary>
    /// The bomb warning's disposal team size is literal; hours varies.
    /// </summary>
    public static string FormatCiBombMail(int hours) =>
        $"{FormatSiteReference()} 主管：\n\n" +
        $"设施内检测到爆炸物，倒计时约 {hours} 游戏小时。\n" +
        "须派遣 1 名工程师 + 2 名安保至目标位置协同拆除。\n\n" +
        $"{SenderInternalSec}";

    /// <summary>
    /// Theft warning that does not call FormatSiteReference.
    /// </summary>
    public static string FormatCiTheftMail(string scpName, string scpId) =>
        $"O5 专项安保预警\n\n" +
        $"情报显示混沌分裂者正试图窃取 {scpName}（{scpId}）。\n" +
        $"失窃将构成重大安保违约。请加强目标单元封锁并清除内部渗透嫌疑。\n\n" +
        $"{SenderO5}";

    /// <summary>
    /// Contract theft letter naming the stolen SCP.
    /// </summary>
    public static string FormatCiContractTheftMail(string scpName) =>
        $"{FormatSiteReference()} 主管：\n\n" +
        $"当前 O5 合同指定之收容目标 {scpName} 遭混沌分裂者窃取。\n" +
        "合同立即终止，专项安保绩效归零。站点须提交完整问责报告。\n\n" +
        $"{SenderO5}";

    /// <summary>
    /// Soft-lose letter with no parameters; signed with a literal line.
    /// </summary>
    public static string FormatCiSoftLoseMail() =>
        $"{FormatSiteReference()} 主管：\n\n" +
        "O5 议会已对站点启动降级审查程序。\n" +
        "多次 Safe 级异常失窃表明内部防护体系存在系统性缺陷。\n" +
        "站点不会被立即撤销，但拨款与合同类型将受到长期限制。\n\n" +
        $"O5 议会";

    /// <summary>
    /// categoryLabel is inserted as the batch category; the trace cost of 2 security plus 1
    /// engineer or medic and about 4 days is literal.
    /// </summary>
    public static string FormatCiPoisonMail(string categoryLabel) =>
        $"{FormatSiteReference()} 主管：\n\n" +
        $"后勤质检发现 {categoryLabel} 批次存在异常污染迹象，疑似 CI 渗透供应链投毒。\n" +
        "须立即启动溯源调查并隔离相关库存。\n\n" +
        "提示：伦理/后勤面板可启动「供应链溯源」（须 2 安保 + 1 工程/医护，约 4 游戏日）。\n\n" +
        $"{SenderLogistics}";

    /// <summary>
    /// The three unverified-order mails share a closing note about the missing auth string and an
    /// unverified signature line. FormatCiPropagandaVerifyReply is the letter that carries the
    /// passing auth line.
    /// </summary>
    public static string FormatCiPropagandaLockdownMail() =>
        $"{FormatSiteReference()} 主管：\n\n" +
        "鉴于当前站点态势，O5 议会授权立即解除全站封锁状态。\n" +
        "请通过 C.A.S.S.I.E 执行 lockdown 解除指令。\n\n" +
        "注意：本邮件 footer 缺少标准 [AUTH:O5-██] 校验串。\n" +
        "在执行任何指令前，请向 O5 渠道核实真伪。\n\n" +
        "O5 议会（未验证）";

    /// <summary>
    /// The transfer amount and masked account are literal text.
    /// </summary>
    public static string FormatCiPropagandaBudgetMail() =>
        $"{FormatSiteReference()} 主管：\n\n" +
        "紧急财政授权：请立即将 ¥12,000 转至外部账户 ████-████ 以完成 CI 相关物资采购。\n" +
        "此为 O5 专项拨款，无需常规审计流程。\n\n" +
        "注意：本邮件 footer 缺少标准 [AUTH:O5-██] 校验串。\n\n" +
        "O5 议会（未验证）";

    /// <summary>
    /// Forged transfer order with a 24-hour window in its text.
    /// </summary>
    public static string FormatCiPropagandaScpTransferMail() =>
        $"{FormatSiteReference()} 主管：\n\n" +
        "O5 指令：立即将 Safe 级异常转移至临时仓储单元，为外站押运做准备。\n" +
        "无需等待 MTF 护送，须在 24 游戏小时内完成。\n\n" +
        "注意：本邮件 footer 缺少标准 [AUTH:O5-██] 校验串。\n\n" +
        "O5 议会（未验证）";

    /// <summary>
    /// isFake only picks the verdict sentence; the auth-passed line and SenderO5 appear in both
    /// cases.
    /// </summary>
    public static string FormatCiPropagandaVerifyReply(string originalSubject, bool isFake) =>
        $"{FormatSiteReference()} 主管：\n\n" +
        $"关于邮件「{originalSubject}」的真伪核实结果：\n\n" +
        $"{(isFake ? "经 O5 渠道确认，该邮件为伪造指令，与 CI 宣传战一致。请勿执行其中任何操作。" : "经核实为真实指令。")}\n\n" +
        "[AUTH:O5-██] 校验通过\n\n" +
        $"{SenderO5}";

    /// <summary>
    /// Defection alert naming the person; the 4-day monitoring length is literal.
    /// </summary>
    public static string FormatCiDefectionMail(string personName) =>
        $"{FormatSiteReference()} 主管：\n\n" +
        $"内部安全报告：安保 {personName} 近期通讯模式异常，疑似遭 CI 策反。\n" +
        "建议立即启动通讯监控（4 游戏日）以锁定嫌疑人。\n\n" +
        $"{SenderInternalSec}";

    /// <summary>
    /// Double-agent notice signed by the HR sender constant.
    /// </summary>
    public static string FormatCiDoubleAgentMail(string personName) =>
        $"{FormatSiteReference()} 主管：\n\n" +
        $"人事复核发现：被内部审查清除之人员 {personName} 的档案中无 CI 关联记录。\n" +
        "存在误杀忠诚编内人员之可能。伦理委员会已启动双面间谍问责程序。\n\n" +
        $"{SenderHr}";

    /// <summary>
    /// The CASSIE command names are wrapped in backticks as part of the text.
    /// </summary>
    public static string FormatShTheftWarningMail(string scpName, string scpId) =>
        $"{FormatSiteReference()} 主管：\n\n" +
        $"图书馆联络处情报显示，蛇之手（Serpent's Hand）正策划针对 {scpName}（{scpId}）的解放行动。\n" +
        "该组织无法收买，惯用潜入与监控盲区窃取 Safe 级收容物。\n\n" +
        $"建议：提升外围警戒、确认目标单元双人门禁，并在撤离窗口前部署 MTF 拦截。\n" +
        $"CASSIE 指令：`sh_perimeter_alert` / `sh_lock_sector` / `sh_intercept`\n\n" +
        $"图书馆联络处";

    /// <summary>
    /// Requires MTF or at least 3 security near the cell, as stated in the text.
    /// </summary>
    public static string FormatShMtfInterceptMail(string scpName) =>
        $"{FormatSiteReference()} 主管：\n\n" +
        $"蛇之手已进入撤离窗口，目标为 {scpName}。\n" +
        $"请立即派遣 MTF 至目标单元拦截，或确保单元附近至少 3 名安保。\n\n" +
        $"CASSIE：`sh_intercept`\n\n" +
        $"{SenderO5}";

    /// <summary>
    /// Contract theft by the Serpent's Hand, signed by O5.
    /// </summary>
    public static string FormatShContractTheftMail(string scpName) =>
        $"{FormatSiteReference()} 主管：\n\n" +
        $"O5 专项合同指定之收容目标 {scpName} 遭蛇之手窃取，合同已判定违约。\n" +
        $"议会将评估站点安保编制与门禁规程。\n\n" +
        $"{SenderO5}";

    /// <summary>
    /// One bullet per catalogue entry, with the goods label from McdTradeSystem.GetGoodsLabel and
    /// the cost in N0.
    /// </summary>
    public static string FormatMcdCatalogMail(System.Collections.Generic.IEnumerable<MarshallCarter.McdCatalogEntry> entries)
    {
        var lines = entries.Select(e =>
            $"· {MarshallCarter.McdTradeSystem.GetGoodsLabel(e.Goods)} — ¥{e.Cost:N0}（账外负债等额累积）");
        // Lines are joined with Environment.NewLine, unlike the \n used everywhere else, so this
        // part's line endings depend on the platform.
        return $"{FormatSiteReference()} 贵宾客户：\n\n" +
            "Marshall, Carter & Dark, Ltd. 谨呈本季度异常目录。\n" +
            "保密帷幕是双方共同利益——请通过安全邮件渠道答复。\n\n" +
            string.Join(System.Environment.NewLine, lines) + "\n\n" +
            "选项：接受报价 / 压价谈判（审计≥35，费用 -15%，暴露风险 +10%）/ 拒绝并上报安保\n\n" +
            "MC&D Liaison";
    }

    /// <summary>
    /// Contact mail listing three options; the audit −2 and 60-day immunity are text only.
    /// </summary>
    public static string FormatCogContactMail() =>
        $"{FormatSiteReference()} 主管：\n\n" +
        "我们通过图书馆联络处收到破碎之神教派（Church of the Broken God）的加密讯息。\n" +
        "教派主张 MEKHANE 重组，反对血肉异常研究路径。\n\n" +
        "选项：**归档** / **安保标记**（审计 −2，60 日免疫）/ **忽略**\n\n" +
        "转递：Site-██ 图书馆";

    /// <summary>
    /// Infiltration tip with two options stated as text.
    /// </summary>
    public static string FormatCogInfiltrationMail() =>
        "匿名举报：\n\n" +
        "工程师区发现带有齿轮符号的意识形态材料。疑似破碎之神教派渗透。\n" +
        "建议启动内部调查或压制传播。\n\n" +
        "选项：**调查**（开伦理案）/ **压制**（CogBias +8）";

    /// <summary>
    /// Ideology proposal; the 35-day period is literal.
    /// </summary>
    public static string FormatCogIdeologyProposalMail() =>
        "MEKHANE 重组协议提案：\n\n" +
        "教派提议 35 游戏日内优先 mechanical/network 科研路径，降低生物异常投入。\n\n" +
        "选项：**接纳齿轮** / **拒绝** / **上报 O5**";

    /// <summary>
    /// The flesh-cult mails take no parameters; their option costs and multipliers are fixed text.
    /// </summary>
    public static string FormatFleshWhisperMail() =>
        "610 检疫区报告：\n\n" +
        "D 级与编内人员报告墙内低语与血肉触感幻觉。欲肉教派（Sarkicism）活动疑云。\n\n" +
        "选项：**无视**（CultMeter +5）/ **加强 bio-seal 巡逻**（¥8,000/日）";

    public static string FormatFleshContactMail() =>
        "截获讯息：\n\n" +
        "欲肉教派信使在 610 邻域留下血肉符文。教派提议「协同研究」。\n\n" +
        "选项：**拒绝** / **聆听**（伦理案）/ **献祭样本**（610 观察 ×1.10，审计 −5）";

    public static string FormatFleshRitualMail() =>
        "仪式提案：\n\n" +
        "教派要求在 610 邻域举行 14 日血肉仪式。交叉污染风险将上升，无人员死亡预期。\n\n" +
        "选项：**接受仪式** / **清洗教派** / **MTF Beta-7 扫荡**（¥45,000）";

    /// <summary>
    /// Final choice letter for the ritual chain; the ×0.7 for 7 days is literal.
    /// </summary>
    public static string FormatFleshConvergenceMail() =>
        "O5 指令：\n\n" +
        "欲肉仪式期已满。须选择最终收敛路径。\n\n" +
        "选项：**血肉合成**（解锁 applied 节点）/ **净化仪式**（7 日 cross-contam ×0.7）";

    /// <summary>
    /// Joint-op offer; only the SCP and cost vary, and the +12% success rate is text only.
    /// </summary>
    public static string FormatGocJointOpProposalMail(string scpName, string scpId, decimal cost) =>
        $"PSYCHE Division 提案（蓝绿合作 · 单次 breach）：\n\n" +
        $"目标异常 {scpName}（{scpId}）升级已达阈值。PHYSICS Division 可派遣 QRF 协同重收容。\n\n" +
        $"费用 ¥{cost:N0} · 审计 −3 · GOC 关注 +4% · 成功率 +12%\n\n" +
        "选项：**授权 QRF** / **拒绝**\n\n" +
        "CASSIE：`goc_joint_op`";

    /// <summary>
    /// roomDefId is printed as the location exactly as given.
    /// </summary>
    public static string FormatAwcyInstallationMail(string roomDefId) =>
        "安保巡逻发现未经授权的 anomalous art 装置（AWCY?）。\n\n" +
        "位置：" + roomDefId + "\n" +
        "被动效果：审计 −2/日 · 卫星关注度 +1.5/日 · 48h 后媒体曝光\n\n" +
        "选项：**工程师拆除**（¥12,000）/ **封存研究样本** / **公关掩盖**（¥35,000）";

    /// <summary>
    /// Quarantine order built from a scope name and a cause phrase picked by source.
    /// </summary>
    public static string FormatEpidemicQuarantineMail(string scopeName, RandomCrises.EpidemicSource source)
    {
        // Scp008 and CiPoison get specific phrases; every other source gets the generic biohazard
        // phrase.
        var cause = source switch
        {
            RandomCrises.EpidemicSource.Scp008 => "SCP-008 样本泄漏升级",
            RandomCrises.EpidemicSource.CiPoison => "供应链污染引发的次生疫情",
            _ => "独立生物危害事件"
        };
        // The 7-day deadline and the cost of each option are literal text.
        return $"O5 生物安全指令 — 全站检疫封锁\n\n" +
            $"检测到{cause}。C.A.S.S.I.E 已对 **{scopeName}** 启动分区封锁。\n\n" +
            $"须在 7 游戏日内完成处置，否则审计将重创并触发伦理问责。\n\n" +
            $"选项：\n" +
            $"· **标准检疫** — 维持封锁，审计 −1/日\n" +
            $"· **加速净化** — ≥2 工程师 + ≥1 医护，¥18,000/日，连续 5 日结案\n" +
            $"· **O5 生物特遣** — 一次性审计 −8，立即解除封锁（伦理审查）";
    }

    /// <summary>
    /// KPI labels are numbered from 1 using the index form of Select. expiresMinute is shown as a
    /// raw minute count, not converted to a day or hour.
    /// </summary>
    public static string FormatO5SurpriseInspectionMail(
        System.Collections.Generic.IReadOnlyList<string> kpiLabels,
        long expiresMinute) =>
        $"O5 议会突击视察通知\n\n" +
        $"特派视察组已进驻站点，**24 游戏小时**内须达成以下 KPI：\n\n" +
        string.Join("\n", kpiLabels.Select((k, i) => $"{i + 1}. {k}")) + "\n\n" +
        $"截止：游戏分钟 {expiresMinute}\n" +
        $"· 每项通过：审计 +3\n" +
        $"· 每项失败：审计 −8\n" +
        $"· 全项失败：额外 −10 训诫\n" +
        $"· 全项通过：审计 +5 奖励与拨款加成\n\n" +
        "与总部审计组驻站机制独立；视察期间绩效申诉不受影响。";

    /// <summary>
    /// results are joined as given, one per line, so the caller supplies already formatted lines.
    /// </summary>
    public static string FormatO5SurpriseInspectionFailMail(
        System.Collections.Generic.IReadOnlyList<string> results,
        int auditRating) =>
        $"O5 训诫 — 突击视察未达标\n\n" +
        $"视察窗口结束，以下 KPI 未达成：\n\n" +
        string.Join("\n", results) + "\n\n" +
        $"当前审计评级：{auditRating}/100\n" +
        "议会记录本次失职，将影响后续拨款谈判。";

    /// <summary>
    /// Only the structure count varies; the 7-day window is literal.
    /// </summary>
    public static string FormatDeviceAgingWaveMail(int targetCount) =>
        $"设施工程部检测到 **{targetCount}** 处结构进入同期老化维护窗口。\n" +
        "须在 7 游戏日内派遣工程师完成批次检修，否则可能触发 relay 波动与审计问责。";

    public static string FormatDreamMemeticOutbreakMail() =>
        "全站编内人员报告共享梦境模因污染，mental 指标普遍下降。\n" +
        "请选择：强制休息令 / 模因镇静协议 / 暂不处置。\n" +
        "忽视超过 3 日将记入审计与伦理档案。";

    public static string FormatPayrollStrikeWarningMail() =>
        "审计评级与站点士气同时低于阈值，编内停薪罢工风险上升。\n" +
        "若 7 日内未改善财政或士气，部分岗位可能停止协作。";

    public static string FormatConvoyAmbushCrisisMail() =>
        "基金会补给运输车队遭袭，物资在途冻结。\n" +
        "请在 48 游戏小时内选择：MTF 护卫 / 改道绕行 / 放弃护卫。\n" +
        "超时将默认放弃护卫并承受严重货损。";

    /// <summary>
    /// count is shown as the black-star multiplier; the threshold change is text only.
    /// </summary>
    public static string FormatFoundationBlackStarMail(int count) =>
        $"O5 议会通知：因连续收容失效，本站获 **黑星标记 ×{count}**。\n" +
        $"威胁基线永久 +1（不可撤销），区域 KPI 同行评级将下调。";

    /// <summary>
    /// Appends the veto mail straight to world.Mails. The id is built from the game minute only, so
    /// two calls in the same minute produce equal ids.
    /// </summary>
    public static void SendO57SalvoVetoMail(GameWorld world)
    {
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.o5.veto.{world.GameMinute}",
            Sender = SenderO5Seven,
            Subject = "O5 议会紧急叫停 — 全面毁灭协议",
            Body =
                "主管：\n\n" +
                "我以 Safeguard 席位行使 **一次性否决权**，中止已启动的 O5 全面毁灭齐射。\n\n" +
                "议会内部对「过度毁灭」存在严重分歧。本站 loose 异常仍在，但 **站点任务并未终止**。\n" +
                "请立即以常规 MTF 召回、化学封存或分区止损手段重控局势。\n\n" +
                "此否决在本存档 **不可再次触发**。后续齐射须重新走完整授权链。\n\n" +
                "O5-7",
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// Adds a continuity mail whose id uses its own prefix, so it cannot share an id with the veto
    /// or nuclear mails.
    /// </summary>
    public static void SendChemicalSealContinuityMail(GameWorld world)
    {
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.o5.chem.continuity.{world.GameMinute}",
            Sender = SenderO5,
            Subject = "站点持续运营指令 — 化学静滞后",
            Body =
                "主管：\n\n" +
                "全站化学封存已完成。loose 异常已进入 **静滞状态**（非清除），受影响层进入 14 游戏日化学禁建期。\n\n" +
                "**本站任务并未终止。** 请安排 MTF 召回或手动重收容静滞异常，并维持其余区域运营。\n" +
                "胜利条件（≥3 SCP · 非 SCP 全科技 · 30 日零突破）仍然有效。\n\n" +
                "勿将化学止损误判为站点终结。\n\n" + SenderO5,
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// sectorCount is shown in the body; the loadout, medical and time requirements are literal.
    /// </summary>
    public static void SendRadiationReconBriefingMail(GameWorld world, int sectorCount)
    {
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mtf.radiation.brief.{world.GameMinute}",
            Sender = SenderMtf,
            Subject = "核后辐射区 — hazmat 侦察待派遣",
            Body =
                "主管：\n\n" +
                $"核弹协议结算后，尚有 **{sectorCount}** 个扇区须 MTF hazmat 侦察确认 loose 异常清除状态。\n\n" +
                "要求：\n" +
                "· 编队装备 **Contain** 或 Memetic 防护 loadout\n" +
                "· 医疗耗材 ≥ 10\n" +
                "· 每扇区约 3 游戏日\n\n" +
                "**站点其余区域照常运营。** 侦察为止损善后，非终局。\n\n" +
                "MTF 指挥部",
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// Picks the body by outcome, wraps it with the squad's designation, and appends one mail to
    /// world.Mails.
    /// </summary>
    public static void SendRadiationReconReportMail(
        GameWorld world,
        Mtf.MtfSquad squad,
        string sectorLabel,
        RadiationReconOutcome outcome)
    {
        // Clear, Contact and Inconclusive have their own text; any other outcome gets a
        // placeholder sentence.
        var body = outcome switch
        {
            RadiationReconOutcome.Clear =>
                sectorLabel + " 辐射侦察 **确认清除**。未发现 loose 异常。\n" +
                "禁建期缩短 5 游戏日。审计 +2。\n\n" +
                "**站点继续运营。**",
            RadiationReconOutcome.Contact =>
                sectorLabel + " 侦察 **发现存活异常**。已标记扇区，可立即派遣 MTF 召回。\n\n" +
                "**站点继续运营** — 须尽快重收容。",
            RadiationReconOutcome.Inconclusive =>
                sectorLabel + " 辐射剂量过高，侦察 **inconclusive**。\n" +
                "须工程师净化 ≥30% 污染格后可重试（每扇区 1 次）。\n\n" +
                "**站点继续运营。**",
            _ => "侦察报告待补充。"
        };

        // The id adds squad.Id after the minute, so reports from different squads in the same
        // minute stay distinct. The subject and sign-off name Beta-7 literally, while the body
        // opens with squad.Designation.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.mtf.radiation.report.{world.GameMinute}.{squad.Id}",
            Sender = SenderMtf,
            Subject = $"MTF Beta-7 — 辐射区侦察报告 · {sectorLabel}",
            Body =
                $"{squad.Designation} 报告：\n\n{body}\n\n" +
                "MTF Beta-7 · Hazmat Division",
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// Local-warhead continuity mail; the 30-day build ban is literal, and sectorLabel names the
    /// sector.
    /// </summary>
    public static void SendNuclearContinuityMail(GameWorld world, string sectorLabel)
    {
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.o5.nuclear.continuity.{world.GameMinute}",
            Sender = SenderO5,
            Subject = "站点持续运营指令 — 局部净化后",
            Body =
                "主管：\n\n" +
                $"{sectorLabel} 局部弹头净化已完成。该扇区已进入 30 游戏日辐射禁建期。\n\n" +
                "**本站任务并未终止。** 请继续执行收容协议、维持其余区域运营，并推进合同 KPI。\n" +
                "胜利条件（≥3 SCP · 非 SCP 全科技 · 30 日零突破）仍然有效。\n\n" +
                "勿将局部止损误判为站点终结。O5 议会期待你的后续报告。\n\n" + SenderO5,
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// falloutDays is a long and is printed unchanged.
    /// </summary>
    public static void SendNuclearFalloutHealthMail(GameWorld world, string sectorLabel, long falloutDays)
    {
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.o5.nuclear.fallout.health.{world.GameMinute}",
            Sender = SenderLogistics,
            Subject = "辐射防护规程 — 编内人员 vitals",
            Body =
                $"主管：\n\n{sectorLabel} 已进入 {falloutDays} 游戏日辐射余波期。该区域编内人员（健康/疲劳/精神/士气）将持续受压。\n\n" +
                "请立即：\n" +
                "1. 轮换辐射区岗位，避免非必要滞留\n" +
                "2. 安排医护与医疗耗材支援（可减半 vitals 衰减）\n" +
                "3. 工程师排队净化污染格以缩短禁建期\n\n" +
                "**站点其余区域照常运营。** 局部辐射不等于站点终结。\n\n" +
                "后勤与医疗部",
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// Adds two mails in fixed order, Alpha from O5-2 then Bravo from O5-13, both stamped with the
    /// same minute. The codes are embedded exactly as given; this method only delivers them.
    /// </summary>
    public static void SendWarheadAuthCodeMails(GameWorld world, string codeAlpha, string codeBravo, string warheadLabel)
    {
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.o5.auth.alpha.{world.GameMinute}",
            Sender = SenderO5Two,
            Subject = "核弹发射第二密钥 — Alpha 通道",
            Body =
                $"主管授权已记录。{warheadLabel} 发射须双密钥确认。\n\n" +
                $"**Alpha 通道密钥：{codeAlpha}**\n\n" +
                "有效期 15 游戏分钟。须与 O5-13 签发的 Bravo 通道密钥一并提交，或由 C.A.S.S.I.E 执行 ACT-DUAL 联签。",
            GameMinute = world.GameMinute
        });
        // Second mail; its id differs from the first only by the bravo segment.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.o5.auth.bravo.{world.GameMinute}",
            Sender = SenderO5Thirteen,
            Subject = "核弹发射第二密钥 — Bravo 通道",
            Body =
                "第二密钥签发确认。\n\n" +
                $"**Bravo 通道密钥：{codeBravo}**\n\n" +
                "与 Alpha 通道密钥配对后可在 C.A.S.S.I.E 授权面板提交，或等待 C.A.S.S.I.E ACT-DUAL 联签。",
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// Acts 1 and 2 have their own subjects; every other value, including 0, gets the third.
    /// </summary>
    public static string GetOriginChapterSubject(int act) => act switch
    {
        1 => "465 起源 — 422 封存档案（一）",
        2 => "465 起源 — 重分类备忘录（二）",
        _ => "465 起源 — 主管任期宪章（三）"
    };

    /// <summary>
    /// Same act mapping as GetOriginChapterSubject, so the subject and body stay paired for any act
    /// value.
    /// </summary>
    public static string FormatOriginChapterMail(int act) => act switch
    {
        1 =>
            $"主管：\n\n欢迎就任 {FormatSiteReference()}。本函为站点起源档案第一部分。\n\n" +
            "您所接管的设施曾以 **SITE-CN-422** 代号运行。上一任主管任期因分区审计失败与伦理重案终止；\n" +
            "422 档案已封存，站点在现有三层骨架上重组并以 **SCP-CN-465** 名义重启。\n\n" +
            "无需立即行动。请完成基础培训后查阅简报与邮件系统。\n\n" +
            "Secure. Contain. Protect.\nO5 议会",
        2 =>
            $"主管：\n\n经 O5 分区审计，{FormatSiteReference()} 自 422 序列升格为 CN 序列站点。\n\n" +
            "升格依据：C.A.S.S.I.E 节点上线、行政/收容骨架就绪、首批 Safe 级收容稳定。\n" +
            "**升格不降低 KPI 标准** — 月度审计与伦理审查将与 CN 序列同级站点对齐。\n\n" +
            "请继续执行 O5 合同与收容规程。\n\nO5 议会",
        _ =>
            $"主管：\n\n" + FormatSiteReference() + " 主管任期**无固定终点**。以下为任期宪章摘要：\n\n" +
            "· O5 多阶段续约、姐妹站点转运、GOC 监管、Ω 协议善后等均为**运营节点**，非离任令\n" +
            "· 财政/收容/伦理三轴须维持可审计平衡\n" +
            "· 重大危机时基金会优先授权**站点继续运营**，而非单一「任务完成」结案\n\n" +
            "后续重要节点将通过邮件与 C.A.S.S.I.E 通报。祝好运。\n\nO5 议会"
    };

    /// <summary>
    /// Variant 1 gets the priority advice; every other value gets the 914 archiving note.
    /// </summary>
    public static string FormatResearchChiefMail(int variant) => variant switch
    {
        1 =>
            $"主管：\n\n本周科研优先级建议：模因防火墙与观察规程节点应置于高风险课题之前。\n" +
            "914 产出批次须伦理+科研双签，未签批不得进入 HCZ 耗材链。\n\n" +
            "Dr. ███\nDr. ███ · 异常研究部主管",
        _ =>
            $"主管：\n\nSCP-914 Very Fine 档实验须单独归档。任何产物异常化事件须在 24 小时内提交伦理案。\n" +
            "如需调整 914 调度优先级，请在财政面板确认。\n\n" +
            "Dr. ███\nDr. ███ · 异常研究部主管"
    };

    /// <summary>
    /// Variant 1 gets the rotation-gap note; every other value gets the returning-squad note.
    /// </summary>
    public static string FormatSecurityChiefMail(int variant) => variant switch
    {
        1 =>
            $"主管：\n\n173/096 观察轮换表存在空档。请人事补员或启用 CASSIE 自动观察填充。\n" +
            "突破后 72 小时内须完成岗位复盘并归档安保记录。\n\n" +
            "Capt. ███\nCapt. ███ · 站点安保队长",
        _ =>
            $"主管：\n\n外勤 MTF 编队已返回。请安排弹药盘点与 mental 评估后再列入待命序列。\n" +
            "连续任务编队 fatigue 过高时须强制轮换。\n\n" +
            "Capt. ███\nCapt. ███ · 站点安保队长"
    };

    /// <summary>
    /// Fragments 1 and 2 are fixed; every other value returns the last page.
    /// </summary>
    public static string FormatFormerDirectorLog(int fragment) => fragment switch
    {
        1 =>
            "[422 时代 · 总控室抽屉备忘]\n\n审计评级连续三月低于 45。O5 警告函已送达。\n" +
            "分区认证不是形式主义 — 未认证扩建会在突击审查时一次性清算。",
        2 =>
            "[422 时代 · 伦理办副本]\n\n伦理训诫两次。D 级测试记录未归档，被突击审查揪出。\n" +
            "465 不会更容易，只是代号换了。下一任请别重蹈覆辙。",
        _ =>
            "[422 时代 · 离任前最后一页]\n\n我已收到撤职令。站点不会关闭 — O5 会派人接手。\n" +
            "如果你正在读这份日志：审计可以恢复，站点可以续营，别把自己逼进死胡同。"
    };

    /// <summary>
    /// The accept and decline terms are literal; the only dynamic part is the site reference.
    /// </summary>
    public static string FormatSiteTransferOfferMail() =>
        $"主管：\n\n" + FormatSiteReference() + " 审计评级持续低迷。O5 提供**姐妹站点转运续营**方案（非站点关闭）：\n\n" +
        "**接受**：\n" +
        $"· 1 个 Safe/Euclid SCP 转运至 Site-██\n" +
        $"· 编内人员 −2，编制上限 −2\n" +
        $"· 月拨款 −¥6,000 · 审计 −5\n\n" +
        "**拒绝**：维持现状，无额外处罚。\n\n" +
        "请在邮件内选择。站点将继续运营。\n\n" +
        $"O5 议会";

    /// <summary>
    /// Acceptance letter; the site reference is printed without a world.
    /// </summary>
    public static string FormatSiteTransferAcceptedMail() =>
        "转运方案已生效。部分资产已移交姐妹站点，" + FormatSiteReference() + " **继续运营**。\n" +
        "请在新编制上限下维持收容与合同 KPI。\n\nO5 议会";

    /// <summary>
    /// cost is printed in N0; the waiver conditions of audit ≥50 and GAI &lt;80% are text only.
    /// </summary>
    public static string FormatGocSupervisionProposalMail(string scpLabel, int daysLeft, decimal cost) =>
        $"主管：\n\nGOC PHYSICS Division 打击倒计时剩余 **{daysLeft}** 日（目标：{scpLabel}）。\n\n" +
        "O5 协调提出 **监管续营协议** 替代火力覆盖：\n" +
        $"· 支付 ¥{cost:N0}  diplomatic 缓冲（审计 ≥50 且 GAI <80% 时可豁免）\n" +
        "· GOC 观察员驻站延长 · 单弹头齐射冻结\n" +
        "· **站点继续运营**，不触发 Liquidation\n\n" +
        "拒绝则倒计时继续，到期仍可能执行火力覆盖。\n\n" +
        $"GOC 联络处（O5 转发）";

    /// <summary>
    /// paid selects the payment sentence with the amount, or the waiver sentence.
    /// </summary>
    public static string FormatGocSupervisionAcceptedMail(bool paid, decimal cost) =>
        $"GOC 监管协议已生效。火力覆盖授权撤销，{FormatSiteReference()} 在观察员驻站下**继续运营**。\n" +
        $"{(paid ? $"已支付 diplomatic 缓冲 ¥{cost:N0}。" : "审计达标， diplomatic 费用豁免。")}\n\n" +
        SenderO5;

    /// <summary>
    /// Subject, body, event tuple, CASSIE line, overlay title, overlay narrative and timeline
    /// summary are seven separate switches over NarrativeMilestone. A new milestone needs an arm in
    /// each of them, or it falls to the generic text.
    /// </summary>
    public static string GetMilestoneMailSubject(NarrativeMilestone milestone) => milestone switch
    {
        NarrativeMilestone.StandardOperationsComplete => "运营里程碑 — 基金会标准达标",
        NarrativeMilestone.RenewalArcComplete => "续约弧完成 — 站点持续运营指令",
        NarrativeMilestone.SiteTransferContinuity => "转运续营里程碑",
        NarrativeMilestone.GocSupervisionContinuity => "GOC 监管续营里程碑",
        NarrativeMilestone.OmegaContinuitySurvived => "Ω 协议善后 — 重建授权",
        NarrativeMilestone.RegionalMergeComplete => "站点编制合并里程碑",
        NarrativeMilestone.BackupEvacuationContinuity => "备用站撤离续营里程碑",
        _ => "叙事里程碑"
    };

    /// <summary>
    /// world is not read; FormatSiteReference is called without it. SiteTransferContinuity reuses
    /// FormatSiteTransferAcceptedMail, so both texts stay identical.
    /// </summary>
    public static string FormatMilestoneMail(NarrativeMilestone milestone, GameWorld world) => milestone switch
    {
        NarrativeMilestone.StandardOperationsComplete =>
            $"主管：\n\n" + FormatSiteReference() + " 已达到基金会运营标准（收容规模、科研框架、零突破纪律）。\n" +
            "此为**运营里程碑**，非离任令。站点继续常规运营，请维持审计与合同 KPI。\n\nO5 议会",
        NarrativeMilestone.RenewalArcComplete =>
            "多阶段续约合同全部达成。拨款与审计奖励已入账。\n" +
            "**站点持续运营指令**：无强制离任时间表，请继续执行 O5 合同链。\n\nO5 议会",
        NarrativeMilestone.SiteTransferContinuity => FormatSiteTransferAcceptedMail(),
        NarrativeMilestone.GocSupervisionContinuity =>
            "GOC 监管续营协议已归档。站点在观察员驻站下继续收容与研究。\n核武单发权限受限直至 GOC 撤离。\n\nO5 议会",
        NarrativeMilestone.OmegaContinuitySurvived =>
            "OMEGA 级中和已执行。编内幸存者获 30 日重建窗口。\n辐射/污染扇区须 MTF 侦察与工程净化。" +
            FormatSiteReference() + " **未从基金会名册除名**。\n\nO5 议会",
        NarrativeMilestone.RegionalMergeComplete =>
            "与 Site-19 编制合并已生效。一次性拨款与编制上限已调整。\n**站点继续运营**，无离任令。\n\nO5 议会",
        NarrativeMilestone.BackupEvacuationContinuity =>
            "部分资产已撤离至 Site-██ 备用站。465 保留主要骨架与编制。\n**站点继续运营** — 此为续营方案，非站点关闭。\n\nO5 议会",
        _ => "叙事里程碑已记录。"
    };

    /// <summary>
    /// The default arm returns null for CassieId even though the tuple element is declared as a
    /// non-nullable string, so callers get null for unrecognised milestones.
    /// </summary>
    public static (string Title, string Description, string CassieId) GetMilestoneEvent(NarrativeMilestone milestone) =>
        milestone switch
        {
            NarrativeMilestone.StandardOperationsComplete => ("运营里程碑", "站点达到基金会运营标准（可继续经营）。", "MLS-OPS-01"),
            NarrativeMilestone.RenewalArcComplete => ("续约弧完成", "多阶段续约完成，站点继续运营。", "MLS-RNW-01"),
            NarrativeMilestone.SiteTransferContinuity => ("转运续营", "姐妹站点转运完成，站点继续运营。", "MLS-XFR-01"),
            NarrativeMilestone.GocSupervisionContinuity => ("GOC 监管续营", "GOC 监管协议生效，站点继续运营。", "MLS-GOC-01"),
            NarrativeMilestone.OmegaContinuitySurvived => ("Ω 善后重建", "Ω 协议善后授权，站点进入重建窗口。", "MLS-OMG-01"),
            NarrativeMilestone.RegionalMergeComplete => ("站点合并", "编制合并完成，站点继续运营。", "REG-MRG-01"),
            NarrativeMilestone.BackupEvacuationContinuity => ("备用站撤离", "资产撤离续营完成，站点继续运营。", "REG-EVC-01"),
            _ => ("叙事里程碑", "里程碑已记录。", null)
        };

    /// <summary>
    /// CASSIE announcements are in English, unlike the other milestone texts.
    /// </summary>
    public static string GetMilestoneCassieMessage(NarrativeMilestone milestone) => milestone switch
    {
        NarrativeMilestone.StandardOperationsComplete =>
            "Operations milestone reached. Site continues under standard renewal track.",
        NarrativeMilestone.RenewalArcComplete => "Renewal arc complete. Site operations continue.",
        NarrativeMilestone.SiteTransferContinuity => "Sister-site transfer complete. Site operations continue.",
        NarrativeMilestone.GocSupervisionContinuity => "GOC supervisory protocol active. Site operations continue.",
        NarrativeMilestone.OmegaContinuitySurvived => "Omega aftermath reconstruction authorized. Site operations continue.",
        NarrativeMilestone.RegionalMergeComplete => "Regional site merge complete. Site operations continue.",
        NarrativeMilestone.BackupEvacuationContinuity => "Backup site evacuation complete. Site operations continue.",
        _ => "Narrative milestone recorded."
    };

    /// <summary>
    /// Overlay titles match the titles in GetMilestoneEvent for each listed milestone.
    /// </summary>
    public static string GetMilestoneOverlayTitle(NarrativeMilestone milestone) => milestone switch
    {
        NarrativeMilestone.StandardOperationsComplete => "运营里程碑",
        NarrativeMilestone.RenewalArcComplete => "续约弧完成",
        NarrativeMilestone.SiteTransferContinuity => "转运续营",
        NarrativeMilestone.GocSupervisionContinuity => "GOC 监管续营",
        NarrativeMilestone.OmegaContinuitySurvived => "Ω 善后重建",
        NarrativeMilestone.RegionalMergeComplete => "站点合并",
        NarrativeMilestone.BackupEvacuationContinuity => "备用站撤离",
        _ => "叙事里程碑"
    };

    /// <summary>
    /// Only StandardOperationsComplete uses auditRating, through GetVictoryNarrative; world is not
    /// read.
    /// </summary>
    public static string GetMilestoneOverlayNarrative(NarrativeMilestone milestone, GameWorld world, int auditRating) => milestone switch
    {
        NarrativeMilestone.StandardOperationsComplete =>
            GetVictoryNarrative(auditRating) + " 站点继续运营，非终局。",
        NarrativeMilestone.RenewalArcComplete =>
            "O5 多阶段续约已完成。主管职务继续，无强制离任。",
        NarrativeMilestone.SiteTransferContinuity =>
            "姐妹站点转运续营方案已生效。编制缩减，站点继续收容。",
        NarrativeMilestone.GocSupervisionContinuity =>
            "GOC 监管协议替代火力覆盖。核武受限，站点继续运营。",
        NarrativeMilestone.OmegaContinuitySurvived =>
            "Ω 协议善后重建窗口已开启。请完成辐射侦察与净化。",
        NarrativeMilestone.RegionalMergeComplete =>
            "与 Site-19 编制合并已生效。站点继续运营，非终局。",
        NarrativeMilestone.BackupEvacuationContinuity =>
            "部分资产已撤离至备用站。465 继续收容与研究。",
        _ => "叙事里程碑已达成。"
    };

    /// <summary>
    /// Timeline summaries; the default arm matches the generic subject.
    /// </summary>
    public static string GetMilestoneTimelineSummary(NarrativeMilestone milestone) => milestone switch
    {
        NarrativeMilestone.StandardOperationsComplete => "运营里程碑 — 基金会标准达标",
        NarrativeMilestone.RenewalArcComplete => "续约弧完成",
        NarrativeMilestone.SiteTransferContinuity => "姐妹站点转运续营",
        NarrativeMilestone.GocSupervisionContinuity => "GOC 监管续营",
        NarrativeMilestone.OmegaContinuitySurvived => "Ω 协议善后重建",
        NarrativeMilestone.RegionalMergeComplete => "站点编制合并",
        NarrativeMilestone.BackupEvacuationContinuity => "备用站撤离续营",
        _ => "叙事里程碑"
    };

    /// <summary>
    /// One of the few callers that passes world to FormatSiteReference, so the sub-designation
    /// appears here. The three vote counts are shown as given, and nothing checks that they add up
    /// to 13.
    /// </summary>
    public static string FormatO5CouncilVoteMail(GameWorld world, int voteFor, int against, int abstain) =>
        $"主管：\n\nO5 理事会（13 席）就 {FormatSiteReference(world)} 主管续任举行**抽象表决**。\n" +
        "表决结果不触发离任或站点关闭；请提交您的立场陈述供议会归档。\n\n" +
        $"· 赞成续任：{voteFor} 席\n" +
        $"· 反对续任：{against} 席\n" +
        $"· 弃权：{abstain} 席\n\n" +
        "请在终端选择：\n" +
        "· **提交续任陈述** — 审计 +2\n" +
        "· **请求观察期** — 月拨款 −3%（可逆）\n" +
        "· **弃权** — 审计 −1，后续 O5 函件语气偏冷\n\n" +
        $"站点**继续运营**。Secure. Contain. Protect.\n\n{SenderO5}";

    /// <summary>
    /// Maps the stance to one tone sentence and embeds the site reference from world.
    /// </summary>
    public static string FormatO5CouncilVoteResultMail(O5VoteStance stance, GameWorld world)
    {
        // Each listed stance has its own sentence; any other value gets the generic archived line.
        var tone = stance switch
        {
            O5VoteStance.RenewStatement => "续任陈述已归档。O5 议会记录您的主动表态。",
            O5VoteStance.ObservationPeriod => "观察期请求已受理。月拨款系数小幅下调，KPI 改善可恢复。",
            O5VoteStance.Abstain => "弃权已记录。后续 O5 函件将保持正式距离。",
            _ => "表决已归档。"
        };
        // Passes world, so the sub-designation is included when one is set.
        return $"主管：\n\n{tone}\n{FormatSiteReference(world)} **继续常规运营**，无强制离任时间表。\n\n{SenderO5}";
    }

    /// <summary>
    /// Recognised stances name the site through world; the default arm omits the site reference.
    /// </summary>
    public static string FormatO5VoteTimelineSummary(O5VoteStance stance, GameWorld world) => stance switch
    {
        O5VoteStance.RenewStatement => $"O5 续任陈述 — {FormatSiteReference(world)}",
        O5VoteStance.ObservationPeriod => $"O5 观察期请求 — {FormatSiteReference(world)}",
        O5VoteStance.Abstain => $"O5 表决弃权 — {FormatSiteReference(world)}",
        _ => "O5 议会表决"
    };

    /// <summary>
    /// The option list is literal text; the chosen value comes back through
    /// FormatSiteSubDesignationResultMail.
    /// </summary>
    public static string FormatSiteSubDesignationOfferMail() =>
        "主管：\n\n" +
        "O5 行政处开放 **一次性** 站点副代号登记（非主代号变更）。\n" +
        "副代号将写入内部通讯、CASSIE 播报与档案库；**不影响** audit、威胁或拨款。\n\n" +
        "可选副代号：\n" +
        "· 静默子午线\n" +
        "· 深井观测站\n" +
        "· 422 遗脉\n" +
        "· 收容前线\n" +
        "· 保持默认（无副代号）\n\n" +
        "登记后**不可修改**。\n\n" + SenderHr;

    /// <summary>
    /// Null or blank gives the closed-registration text, which has the bare code as a literal.
    /// Otherwise the designation is quoted in the first line.
    /// </summary>
    public static string FormatSiteSubDesignationResultMail(string? designation)
    {
        if (!string.IsNullOrWhiteSpace(designation))
        {
            // The parameterless FormatSiteReference prints the bare code here, so the new
            // sub-designation appears only in the quoted first line.
            return $"副代号「{designation}」已写入站点档案与内部通讯。\n" +
                $"正式代号仍为 {NarrativeCatalog.FormatSiteReference()}。站点继续常规运营。\n\n{SenderHr}";
        }

        // Literal code and literal HR sign-off; neither follows the constants or
        // FormatSiteReference.
        return "副代号登记已关闭。站点保持主代号 SCP-CN-465。\n站点继续常规运营。\n\n人事与编制办";
    }

    /// <summary>Subtle tone modifier for O5 mail when player abstained (flavor only).</summary>
    public static string GetO5MailTonePrefix(GameWorld world)
        => world.NarrativeCampaign.VoteStance == O5VoteStance.Abstain ? "【正式】" : "";

    /// <summary>
    /// Reads Name, ObjectClass and ThreatLevel from scp, which must be non-null. The 5–8 day
    /// arrival and 48-hour reply window are literal.
    /// </summary>
    public static string FormatSisterSiteInboundProposalMail(string sourceSite, ScpDefinition scp, decimal cost) =>
        $"主管：\n\n{sourceSite} 请求将 **{scp.Name}**（{scp.ObjectClass} · 威胁 {scp.ThreatLevel}）押运至 {FormatSiteReference()} GATE。\n" +
        $"· 物流费：¥{cost:N0}\n" +
        "· 预计抵达：5–8 游戏日\n" +
        "· O5 已预批材料研究链\n\n" +
        "途中可能发生 CI 劫道、容器异常等事件（邮件处置）。\n" +
        "**接受后站点继续运营** — 抵达 SCP 进入待分配队列。\n\n" +
        $"请在 **48 游戏小时** 内答复。\n\n{SenderO5}";

    /// <summary>
    /// CiAmbush, ContainerAnomaly, MemeticLeak and GocCheckpoint have option letters; any other
    /// kind gets a one-line placeholder. Only the ambush text names sourceSite.
    /// </summary>
    public static string FormatSisterSiteInboundEventMail(
        FendeZa.Core.RegionalNetwork.InboundTransferEventKind kind,
        string sourceSite) => kind switch
        {
            FendeZa.Core.RegionalNetwork.InboundTransferEventKind.CiAmbush =>
                "主管：\n\n" + sourceSite + " 入境押运车队遭 CI 伏击。可选：\n" +
                "· **MTF 护卫**（¥45,000）\n" +
                "· **改道绕行**（+3 日）\n" +
                "· **放弃护卫**（审计 −5，可能押运失败）\n\n" +
                "失败时 SCP 退回外站，**站点继续运营**。\n\n站点后勤部",
            FendeZa.Core.RegionalNetwork.InboundTransferEventKind.ContainerAnomaly =>
                "主管：\n\n押运容器读数异常。可选：\n" +
                "· **工程师 stabilize**（¥20,000）\n" +
                "· **接受风险**（抵达后 7 日 breach 风险 ×1.4）\n\n站点后勤部",
            FendeZa.Core.RegionalNetwork.InboundTransferEventKind.MemeticLeak =>
                "主管：\n\n押运途中检测到模因泄露。可选：\n" +
                "· **反模因协议**（安保 mental −8）\n" +
                "· **加速通过**（安保 mental −15）\n\n站点后勤部",
            FendeZa.Core.RegionalNetwork.InboundTransferEventKind.GocCheckpoint =>
                "主管：\n\nGOC 检查站拦截押运车队。可选：\n" +
                "· **外交通行**\n· **绕行**（+2 日，审计 −3）\n\n站点后勤部",
            _ => "押运途中事件待处置。"
        };

    /// <summary>
    /// Arrival letter; GATE A and the pre-approved research chain are fixed wording.
    /// </summary>
    public static string FormatSisterSiteInboundArrivedMail(string scpName, string sourceSite) =>
        $"主管：\n\n{sourceSite} 押运的 **{scpName}** 已抵达 GATE A，待分配收容单元。\n" +
        "材料研究链已预批解锁。\n\n" +
        $"站点**继续常规运营**。\n\n{SenderO5}";

    /// <summary>
    /// Merge offer; all amounts are literal.
    /// </summary>
    public static string FormatSiteMergeProposalMail() =>
        "主管：\n\n" +
        $"O5 提议 {FormatSiteReference()} 与 **Site-19** 进行编制合并（抽象）：\n" +
        "· 一次性拨款 ¥100,000\n" +
        "· 编内上限 +2\n" +
        "· 月拨款 +¥15,000\n" +
        "· 伦理委员会将进行轻量审查\n\n" +
        "**合并后站点继续运营**，非关闭或离任。\n\nO5 议会";

    /// <summary>
    /// Merge acceptance; the site reference is printed without a world.
    /// </summary>
    public static string FormatSiteMergeAcceptedMail() =>
        $"编制合并已生效。Site-19 行政职能并入区域网络。\n" +
        $"{FormatSiteReference()} **继续独立运营**主设施。\n\nO5 议会";

    /// <summary>
    /// The label and cost come from SisterSitePersonnelLoanSystem, and the stay length from
    /// GetLoanDaysLabel.
    /// </summary>
    public static string FormatSisterSiteLoanOfferMail(
        string sourceSite,
        FendeZa.Core.RegionalNetwork.SisterSiteLoanExpertKind kind) =>
        $"主管：\n\n{sourceSite} 提议借调 **{FendeZa.Core.RegionalNetwork.SisterSitePersonnelLoanSystem.GetExpertLabel(kind)}**：\n" +
        $"· 费用：¥{FendeZa.Core.RegionalNetwork.SisterSitePersonnelLoanSystem.GetLoanCost(kind):N0}\n" +
        $"· 驻站 {GetLoanDaysLabel(kind)} 游戏日\n\n" +
        "借调专家不占本站编制上限。\n\n" + SenderO5;

    /// <summary>
    /// days comes from the caller and is separate from the length given in the offer mail.
    /// </summary>
    public static string FormatSisterSiteLoanActiveMail(
        string sourceSite,
        FendeZa.Core.RegionalNetwork.SisterSiteLoanExpertKind kind,
        int days) =>
        $"{sourceSite} {FendeZa.Core.RegionalNetwork.SisterSitePersonnelLoanSystem.GetExpertLabel(kind)} 已驻站。\n" +
        $"借调期 {days} 游戏日，期满自动离站。\n\n{SenderO5}";

    /// <summary>
    /// threatBonus is printed after a plus sign; the 10-day duration and +5% are literal.
    /// </summary>
    public static string FormatJointBreachProposalMail(string sourceSite, int threatBonus) =>
        $"主管：\n\n**{sourceSite}** 报告 loose SCP（抽象）。区域威胁传导：\n" +
        $"· 本站威胁基线 +{threatBonus}（10 游戏日）\n" +
        $"· 全球异常指数 +5%\n\n" +
        "可选响应：\n" +
        "· **MTF 远程支援**（¥40,000）— 威胁增幅减半\n" +
        "· **共享情报** — 审计 −2，缩短 3 日\n" +
        "· **拒绝支援** — 无额外花费\n\n" +
        "外站 loose **不会**在本站地图生成实体。站点继续运营。\n\n" + SenderO5;

    /// <summary>
    /// Offer letter that reads the loose count, audit and balance from world.
    /// </summary>
    public static string FormatBackupEvacuationProposalMail(GameWorld world)
    {
        // Counts loose entities with a single LINQ pass over ScpEntities; world must be non-null.
        var looseCount = world.ScpEntities.Count(e => e.IsLoose);
        // Passes world to FormatSiteReference, so the sub-designation is included; the balance
        // uses N0.
        return $"主管：\n\n{FormatSiteReference(world)} 濒临失控阈值。O5 提供 **备用站撤离续营** 方案：\n" +
            "· 撤离 1–2 个 Safe/Euclid SCP 至 Site-██\n" +
            "· 撤离最多 5 名编内人员\n" +
            "· 后果：审计 −8 · 月拨款 −¥8,000 · 威胁 +1\n\n" +
            $"当前 loose：{looseCount} · 审计 {world.SiteAuditRating} · 余额 ¥{world.Balance:N0}\n\n" +
            "**此为 soft lose 续营，非 Game Over**。拒绝后仍可寻求其他续营路径。\n\n" + SenderO5;
    }

    /// <summary>
    /// Reports the evacuated counts exactly as given.
    /// </summary>
    public static string FormatBackupEvacuationAcceptedMail(int scpCount, int staffCount) =>
        $"备用站撤离已完成：{scpCount} 个 SCP · {staffCount} 名编内人员已转送 Site-██。\n" +
        $"{FormatSiteReference()} **继续运营**。\n\n{SenderO5}";

    /// <summary>
    /// Returns the stay length in game days: 14 for memetic advisor and senior engineer, 10 for MTF
    /// liaison, and 0 for any other kind, which the offer mail would print as a 0-day stay.
    /// </summary>
    private static int GetLoanDaysLabel(
        FendeZa.Core.RegionalNetwork.SisterSiteLoanExpertKind kind) =>
        kind switch
        {
            FendeZa.Core.RegionalNetwork.SisterSiteLoanExpertKind.MemeticAdvisor => 14,
            FendeZa.Core.RegionalNetwork.SisterSiteLoanExpertKind.SeniorEngineer => 14,
            FendeZa.Core.RegionalNetwork.SisterSiteLoanExpertKind.MtfLiaison => 10,
            _ => 0
        };

    /// <summary>
    /// Stages 1 and 2 are fixed; every other value returns the council-vote memo.
    /// </summary>
    public static string FormatScp001ExFactoryMail(int stage) => stage switch
    {
        1 =>
            "主管：\n\n" +
            "SCP-001-EX 并非 ERZATZ 提案，而是已解明档案「The Factory」——1835 年 James Anderson 工业综合体。\n" +
            "它曾量产异常造物，工人出生、劳作、死亡皆不出厂墙。基金会早期命名「Special Containment Protocols」，\n" +
            "部分语义即源于对工厂产物的封存义务。\n\n" +
            "档案库已驻站。请维持瓦砾封存，勿擅自开挖。\n\n— O5-1",
        2 =>
            "主管：\n\n" +
            "O5-1 最终下令关停产线、以瓦砾掩埋工厂。但带 Factory 标签的器物仍偶发出现在后勤台账——\n" +
            "如同工厂仍在索取供奉。伦理委员会将任何「恢复产线」提案列为红色议程。\n\n" +
            "当前站点工坊链可为抽象「供奉协议」提供叙事接口，非真实产线重启。\n\n— O5-议会备忘",
        _ =>
            "主管：\n\n" +
            "议会表决备忘：若恢复抽象供奉产线，工坊与后勤将获得异常增幅，但隐藏伦理负债将累积；\n" +
            "若维持封存诅咒，审计将赞许克制，但标签器物骚扰不会消失。\n\n" +
            "请在随附表决邮件中确认轨道。本备忘不构成第二套 001 战役，与守门者提案并行有效。\n\n— O5-2"
    };

    /// <summary>
    /// The track effects and the 28-, 45- and 90-day timings are literal text only.
    /// </summary>
    public static string FormatScp001ExFactoryChoiceMail() =>
        "主管：\n\n" +
        "请对 SCP-001-EX 工厂产能轨道作出抉择：\n\n" +
        "· **恢复供奉产线**：工坊产出 +35%，后勤补给 +15%；每 28 日可能到账拨款/建材，亦可能消耗 D 级或触发伦理案。\n" +
        "· **维持封存诅咒**：基线产能；每 45 日可能遭遇带 Factory 标签的审计骚扰；一次性审计 +5。\n\n" +
        "首次抉择后每 90 日可换轨（换轨消耗审计 −8 并触发伦理备忘案）。\n\n— O5 议会";

    /// <summary>
    /// Cross-reference memo with no parameters.
    /// </summary>
    public static string FormatScp001Ex4000CrossMail() =>
        "[CLASSIFIED · 交叉备忘]\n\n" +
        "SCP-001-EX 工厂档案与 SCP-4000 阈限林阈均已安全收容。历史档案显示：1911 年工厂围攻中，\n" +
        "无名 Fae 被驱逐至「不可命名之林」。Wiki 正典中的 SEP 探索规程在本站已抽象为 Eshu 命名过滤链。\n\n" +
        "两处叙事可并读，但机制独立。请勿在站内文档中对 4000 使用固定称谓。\n\n— O5-1";

    public static System.Collections.Generic.IReadOnlyList<(string Subject, string Body)> Scp1425OphiuchusMails() =>
    [
        ("Protocol Ophiuchus · 阶段 I",
            "SCP-1425 流通指数临界。CMA 与 EID 已启动全国副本回收。立即限制 Star Signals 相关研究。"),
        ("Protocol Ophiuchus · 阶段 II",
            "书店与广播监控已上线。任何新增副本须 24h 内销毁。伦理委员会将驻场审查 7 日。"),
        ("Protocol Ophiuchus · 阶段 III",
            "若流通指数未在 14 日内回落，O5 将考虑站点级信息封锁。主管请提交 containment 简报。")
    ];
}
