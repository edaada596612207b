/*
 * Holds a fixed, in-memory list of codex entry definitions and the lookups that tie game progress
 * to them. Get finds an entry by its Id string. GetCodexIdForMilestone and GetCodexIdForOriginAct
 * turn a milestone or an origin act number into one of those Id strings, which callers then
 * unlock. RequiresMemeticReader uses an entry's flags to decide whether it must open in the
 * memetic reader instead of the plain view. The Id literals in the two switch methods must match
 * the Ids in All exactly, or an unlock records an id that Get cannot resolve.
 */
using System.Collections.Generic;
using System.Linq;
namespace FendeZa.Core.Simulation;
public static class NarrativeCodexCatalog
{
    /// <summary>
    /// Built once by the static initializer and shared by every caller. Each entry passes Id,
    /// title, clearance level and body by position, then UnlockHint by name. Some entries also pass
    /// a non-Standard DisplayMode and RequiresMemeticAck by name. Entries whose ids begin with
    /// codex.npc, codex.former_director, codex.o5, codex.site or codex.classified are not returned
    /// by either mapping method below.
    /// </summary>
    public static IReadOnlyList<CodexEntryDef> All { get; } =
    [
        new("codex.origin.act1", "SITE-CN-422 封存摘要", "Level 3",
            "站点代号 SITE-CN-422 于 ██/██/20██ 因分区审计失败被降级重组。\n上一任主管 [DATA EXPUNGED] 的任期档案已封存；O5 议会批准以 SCP-CN-465 名义重启运营。\n本摘要仅供新任主管了解代号沿革，不构成对前任的正式处分记录。",
            UnlockHint: "完成起源章第一幕"),
        new("codex.origin.act2", "CN-465 重分类备忘录", "Level 3",
            "经基金会分区审计，原 422 编制升格为 CN 序列站点。\n升格原因：三层设施骨架完成、C.A.S.S.I.E 节点上线、首批 Safe 级收容稳定。\n升格不意味着审计豁免；月度 KPI 与伦理审查标准同步上调。",
            UnlockHint: "完成起源章第二幕"),
        new("codex.origin.act3", "主管任期宪章（摘要）", "Level 4",
            "465 站点主管任期无固定终点。O5 合同、续约里程碑与监管协议均为运营节点，非终局。\n主管须在财政、收容、伦理三轴维持可审计平衡；重大危机时可选站点转移、GOC 监管或 Ω 善后等续营路径。\nSecure. Contain. Protect. — 站点持续运营优先于单次 KPI 达标。",
            UnlockHint: "完成起源章第三幕", DisplayMode: CodexDisplayMode.Classified, RequiresMemeticAck: true),
        new("codex.ending.renewal", "多阶段续约完成档案", "Level 4",
            "O5 多阶段续约合同全部达成。站点列入标准续约轨道。\n拨款与审计奖励已入账；主管职务继续，无强制离任时间表。",
            UnlockHint: "达成续约弧里程碑", DisplayMode: CodexDisplayMode.Classified, RequiresMemeticAck: true),
        new("codex.ending.transfer", "姐妹站点转运记录", "Level 3",
            "部分编内人员与高兼容 SCP 已转运至 Site-██ 暂存。\n465 保留主要编制与 HCZ 骨架；月拨款下调反映转运后的编制缩减。\n转运为续营方案，非站点关闭。",
            UnlockHint: "接受站点转移续营"),
        new("codex.ending.goc_supervision", "GOC 监管协议备忘", "Level 4",
            "全球超自然联盟 PHYSICS Division 打击授权已撤销，改为驻站监管模式。\n108 理事会保留对外行动否决权；本站核武单发权限受限。\n站点在监管下继续收容与研究，主管职务保留。",
            UnlockHint: "接受 GOC 监管续营", DisplayMode: CodexDisplayMode.Classified, RequiresMemeticAck: true),
        new("codex.ending.omega", "Ω 协议善后重建令", "Level 5",
            "OMEGA 级广域中和已执行。基金会授权 30 日重建窗口。\n辐射/污染扇区须完成 MTF 侦察与工程净化后方可扩建。\n编内幸存者继续履行收容职责；站点未从基金会名册除名。",
            UnlockHint: "Ω 协议续营里程碑", DisplayMode: CodexDisplayMode.Redacted, RequiresMemeticAck: true),
        new("codex.npc.research.1", "科研主管周报 — 课题优先级", "Level 2",
            "Dr. ███（异常研究部）：建议将模因防火墙节点置于伦理批准队列之前。\n914 产出须双签；未签批批次不得进入 HCZ 耗材链。",
            UnlockHint: "收到科研主管邮件"),
        new("codex.npc.research.2", "科研主管备忘 — 914 调度", "Level 2",
            "Dr. ███：Very Fine 档实验须单独归档。任何产物异常化事件须在 24 小时内提交伦理案。",
            UnlockHint: "收到科研主管邮件"),
        new("codex.npc.security.1", "安保队长巡检 — 观察空岗", "Level 2",
            "Capt. ███（站点安保部）：173/096 观察轮换表存在空档，请人事补员或启用 CASSIE 自动填充。\n突破后 72 小时内须完成岗位复盘。",
            UnlockHint: "收到安保队长邮件"),
        new("codex.npc.security.2", "安保队长备忘 — MTF 召回后", "Level 2",
            "Capt. ███：外勤编队返回后须完成弹药盘点与 mental 评估，方可重新列入待命序列。",
            UnlockHint: "收到安保队长邮件"),
        new("codex.former_director.1", "上一任主管日志 — 片段 A", "Level 3",
            "[422 时代] 审计评级连续三月低于 45。O5 警告函已送达。\n我在总控室抽屉里留下这份备忘，以防下一任需要知道：分区认证不是形式主义。",
            UnlockHint: "拆除遗留行政区设施"),
        new("codex.former_director.2", "上一任主管日志 — 片段 B", "Level 3",
            "[422 时代] 伦理训诫两次。D 级测试记录未归档，被突击审查揪出。\n我不认为 465 会更容易 — 只是代号换了。",
            UnlockHint: "拆除遗留行政区设施"),
        new("codex.former_director.complete", "上一任主管离任摘要", "Level 4",
            "前任主管因审计崩溃与伦理重案被 O5 撤职；站点重组后由您接任。\n本档案仅供历史参考，不预示您的任期结局。465 可在同等危机下选择续营路径。",
            UnlockHint: "集齐三份上一任主管日志", DisplayMode: CodexDisplayMode.Classified, RequiresMemeticAck: true),
        new("codex.o5.vote", "O5 议会续任表决摘要", "Level 4",
            "O5 理事会 13 席对站点主管续任举行抽象表决。表决结果不触发离任。\n主管可选择续任陈述、观察期请求或弃权；后果限于 audit 微调与 O5 函件语气。\n站点继续常规运营，Secure. Contain. Protect.",
            UnlockHint: "完成 O5 议会投票", DisplayMode: CodexDisplayMode.Classified, RequiresMemeticAck: true),
        new("codex.site.subdesignation", "站点副代号登记档案", "Level 3",
            "副代号为 O5 行政处一次性 flavor 登记，不改变主代号 SCP-CN-465。\n写入内部通讯、CASSIE 与档案库；无 gameplay buff 或 debuff。",
            UnlockHint: "完成副代号登记"),
        new("codex.classified.scp5000.summary", "SCP-5000 分级档案摘要", "Level 5",
            "[CLASSIFIED] Why?\n基金会曾试图终结人类痛苦。档案以邮件分段送达，无 jump scare。\n阅读须在模因文档阅读器中完成反模因确认。伦理评估后站点继续运营。\n完整五部分见 O5 邮件链；本摘要仅供 codex 归档。",
            UnlockHint: "收到 SCP-5000 档案链", DisplayMode: CodexDisplayMode.Redacted, RequiresMemeticAck: true),
        new("codex.regional.merge", "站点编制合并档案", "Level 3",
            "与 Site-19 编制合并为抽象行政整合，465 主设施继续独立运营。\n一次性拨款与编制上限已调整；伦理委员会轻量审查。",
            UnlockHint: "接受站点编制合并"),
        new("codex.regional.backup_evac", "备用站撤离续营记录", "Level 3",
            "濒临失控阈值时，部分 SCP 与编内人员撤离至 Site-██ 备用站。\n465 保留主骨架继续收容。此为 soft lose 续营，非站点关闭。",
            UnlockHint: "接受备用站撤离续营"),
    ];

    /// <summary>
    /// Scans the list with ordinal string equality. A null or empty id returns null without
    /// scanning, and an unknown id also returns null. If two entries shared an Id, the earlier one
    /// would win.
    /// </summary>
    public static CodexEntryDef? Get(string id)
        => string.IsNullOrEmpty(id) ? null : All.FirstOrDefault(e => e.Id == id);

    /// <summary>
    /// True when the entry sets RequiresMemeticAck or uses any DisplayMode other than Standard.
    /// Only an entry with the flag false and Standard mode, such as codex.origin.act1, opens
    /// without the reader.
    /// </summary>
    public static bool RequiresMemeticReader(CodexEntryDef entry)
        => entry.RequiresMemeticAck || entry.DisplayMode != CodexDisplayMode.Standard;

    /// <summary>
    /// Only six milestones map to an entry. Any other value, for example
    /// StandardOperationsComplete, yields null, which UnlockCodexForMilestone treats as nothing to
    /// unlock.
    /// </summary>
    public static string? GetCodexIdForMilestone(NarrativeMilestone milestone)
        => milestone switch
        {
            NarrativeMilestone.RenewalArcComplete => "codex.ending.renewal",
            NarrativeMilestone.SiteTransferContinuity => "codex.ending.transfer",
            NarrativeMilestone.GocSupervisionContinuity => "codex.ending.goc_supervision",
            NarrativeMilestone.OmegaContinuitySurvived => "codex.ending.omega",
            NarrativeMilestone.RegionalMergeComplete => "codex.regional.merge",
            NarrativeMilestone.BackupEvacuationContinuity => "codex.regional.backup_evac",
            _ => null,
        };

    /// <summary>
    /// Acts are numbered from 1; zero, negative numbers and anything above 3 return null.
    /// </summary>
    public static string? GetCodexIdForOriginAct(int act) => act switch
    {
        1 => "codex.origin.act1",
        2 => "codex.origin.act2",
        3 => "codex.origin.act3",
        _ => null,
    };
}
