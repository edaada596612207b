/*
 * Builds a Markdown summary of the site's containment procedures from the current GameWorld state.
 * Build collects the contained rooms once through GetContainedScps and passes that list to three
 * section writers. The writers append to one shared StringBuilder in a fixed order: site overview,
 * then per-SCP entries, then site-level procedures. Each SCP entry adds a measures checklist,
 * dynamic procedure status lines and a risk summary. Cross-contamination warnings are reduced to
 * one per unordered SCP pair.
 */
using System.Text;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Containment;

/// <summary>收容 SOP 文本摘要（Markdown），供离线导出。</summary>
public static class ContainmentSopDocumentBuilder
{
    public static string Build(GameWorld world, string gameVersion)
    {
        var sb = new StringBuilder();
        var day = world.GameDay;
        // ToList runs the lazy iterator once, so all three sections work from the same snapshot
        // and the overview count matches the number of entries written.
        var contained = GetContainedScps(world).ToList();

        sb.AppendLine($"# 站点收容标准操作规程摘要");
        sb.AppendLine();
        sb.AppendLine($"> 站点：SCP-CN-465 · 游戏日 **{day}** · 审计 **{world.SiteAuditRating}** · 导出版 **v{gameVersion}**");
        sb.AppendLine();

        // The order of these calls fixes the order of the sections in the exported text.
        AppendSiteOverview(sb, world, contained);
        AppendScpEntries(sb, world, contained);
        AppendSiteLevelProcedures(sb, world, contained);

        sb.AppendLine("---");
        sb.AppendLine();
        sb.AppendLine("*本摘要仅供玩家离线参考，非基金会正式文件。*");
        return sb.ToString();
    }

    private static void AppendSiteOverview(
        StringBuilder sb,
        GameWorld world,
        List<(PlacedStructure Room, ScpDefinition Scp)> contained)
    {
        sb.AppendLine("## 站点概览");
        sb.AppendLine();
        sb.AppendLine($"- 已收容 SCP：**{contained.Count}**");
        sb.AppendLine($"- 站点威胁等级：**{world.SiteThreatLevel}**");
        sb.AppendLine($"- 审计评级：**{world.SiteAuditRating}**");

        // Only the first eight pending tests are listed, and no count of the omitted ones is
        // written.
        var pending = DClassTestScheduleSystem.GetPendingTests(world).ToList();
        if (pending.Count > 0)
        {
            sb.AppendLine($"- 待执行 D 级测试：");
            foreach (var (id, name, status) in pending.Take(8))
                sb.AppendLine($"  - {name}（{id}）：{status}");
        }
        else
            sb.AppendLine("- 待执行 D 级测试：无紧急项");

        var issues = GetAllCrossContaminationIssues(world);
        if (issues.Count > 0)
        {
            sb.AppendLine("- 交叉污染警告：");
            foreach (var issue in issues.Take(8))
            {
                // When the registry returns null for an id, the raw id is printed in place of the
                // name.
                var scpA = world.ScpRegistry.Get(issue.ScpId)?.Name ?? issue.ScpId;
                var scpB = world.ScpRegistry.Get(issue.NeighborScpId)?.Name ?? issue.NeighborScpId;
                var tag = issue.BufferedByBioSeal ? "（bio-seal 缓冲）" : "";
                // The "0.#" format keeps at most one decimal, so 1.5 prints as "×1.5" and 2.0
                // prints as "×2".
                sb.AppendLine($"  - {scpA} ↔ {scpB}：×{issue.Multiplier:0.#}{tag}");
            }
        }
        else
            sb.AppendLine("- 交叉污染警告：无相邻不兼容配对");

        sb.AppendLine();
    }

    private static void AppendScpEntries(
        StringBuilder sb,
        GameWorld world,
        List<(PlacedStructure Room, ScpDefinition Scp)> contained)
    {
        sb.AppendLine("## SCP 收容条目（按威胁降序）");
        sb.AppendLine();

        // An empty site still gets the section heading, followed by a placeholder line.
        if (contained.Count == 0)
        {
            sb.AppendLine("*当前无已收容 SCP。*");
            sb.AppendLine();
            return;
        }

        // Entries are sorted by threat from highest to lowest, with name as the tie-break. For
        // example, threats A=5, B=5 and C=3 give the order A, B, C.
        foreach (var (room, scp) in contained.OrderByDescending(x => x.Scp.ThreatLevel).ThenBy(x => x.Scp.Name))
        {
            var floor = world.GetStructureFloor(room.InstanceId);
            sb.AppendLine($"### {scp.Name}");
            sb.AppendLine();
            sb.AppendLine($"- 编号：`{scp.Id}`");
            sb.AppendLine($"- 对象等级：**{scp.ObjectClass}** · 威胁 **{scp.ThreatLevel}**");
            sb.AppendLine($"- 位置：{floor} · `{room.DefinitionId}` · 状态 {room.ContainmentStatus}");
            sb.AppendLine($"- 供电：{(room.Powered ? "正常" : "断电")}");

            if (!string.IsNullOrWhiteSpace(scp.ContainmentProcedures))
            {
                sb.AppendLine("- 收容规程：");
                // Blank lines between '\n' separators are dropped. Trim strips a trailing '\r'
                // from CRLF text and any indentation before each line is quoted.
                foreach (var line in scp.ContainmentProcedures.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                    sb.AppendLine($"  > {line.Trim()}");
            }

            sb.AppendLine($"- 规程解锁：{ContainmentMeasureHelper.FormatUnlockStatus(world, scp.Id)}");
            AppendMeasures(sb, world, room, scp.Id);
            AppendDynamicProcedureStatus(sb, world, room, scp);
            AppendRiskSummary(sb, world, room, scp);
            sb.AppendLine();
        }
    }

    private static void AppendMeasures(StringBuilder sb, GameWorld world, PlacedStructure room, string scpId)
    {
        var required = ContainmentMeasureHelper.GetRequiredMeasures(world, scpId).ToList();
        if (required.Count == 0)
        {
            sb.AppendLine("- 收容措施：无专用措施定义");
            return;
        }

        sb.AppendLine("- 收容措施：");
        foreach (var def in required)
        {
            // Each required measure becomes a Markdown checkbox. It is ticked only if the room's
            // ActiveMeasureIds contains the measure's id.
            var done = room.ActiveMeasureIds.Contains(def.Id);
            var mark = done ? "x" : " ";
            sb.AppendLine($"  - [{mark}] {def.Name}（`{def.Id}`）");
        }
    }

    private static void AppendDynamicProcedureStatus(StringBuilder sb, GameWorld world, PlacedStructure room, ScpDefinition scp)
    {
        // Lines are collected first so that the "dynamic procedure status" heading is written only
        // when at least one line applies.
        var lines = new List<string>();

        if (ObservationRotationSystem.RequiresRotation(scp))
        {
            var rot = ObservationRotationSystem.GetRotationStatusLabel(world, scp.Id);
            if (!string.IsNullOrEmpty(rot))
                lines.Add($"观察轮换：{rot}");
        }

        // The Keter check ignores case, and temporary rooms never get the two-person verification
        // line.
        if (scp.ObjectClass.Equals("Keter", StringComparison.OrdinalIgnoreCase)
            && !TempContainmentHelper.IsTemporaryRoom(room))
            lines.Add("双人核验：Keter 专用单元进入须 2 名安保 200px 内确认");

        if (scp.Id == "scp-035")
            lines.Add("宿主轮换：" + Scp035HostRotationSystem.GetStatusLabel(world, room));

        // For 178, 914 and 055 the per-id match also requires a site-wide containment check to
        // pass before the line is added.
        if (scp.Id == "scp-178" && Scp178GogglesSystem.Is178Contained(world))
            lines.Add($"护目镜措施：{Scp178GogglesSystem.GetMeasureComplianceLabel(world)}");

        if (scp.Id == "scp-3199")
            lines.Add($"卵活性监测：{Scp3199EggScanSystem.GetStatusLabel(world, room)}");

        if (scp.Id == "scp-053")
            lines.Add($"053 成人暴露：{Scp053ProximitySystem.GetStatusLabel(world)}");

        if (scp.Id == "scp-054")
            lines.Add($"054 水文：{Scp054PlumbingSystem.GetStatusLabel(world)}");

        if (scp.Id == "scp-3002")
            lines.Add($"3002 使用者：{Scp3002WalkerSystem.GetStatusLabel(world)}");

        if (scp.Id == "scp-1425")
            lines.Add($"1425 流通：{Scp1425PublicationSystem.GetStatusLabel(world)}");

        if (scp.Id == "scp-966")
            lines.Add($"966 睡眠剥夺：{Scp966SleepDeprivationSystem.GetStatusLabel(world, room)}");

        if (scp.Id == "scp-066")
            lines.Add($"066 安全退距：{Scp066SafeDistanceSystem.GetSafeDistanceStatusLabel(world, room)}");

        if (scp.Id == "scp-914" && Scp914OutputSystem.Is914Contained(world))
            lines.Add($"914 双签审批：{Scp914ApprovalSystem.GetApprovalStatusLabel(world)}");

        if (scp.Id == "scp-055" && Scp055MemorySystem.Is055Contained(world))
            lines.Add($"逆模因档案：{Scp055MemorySystem.GetClearnessLabel(world.Scp055Memory.Clearness)}");

        if (scp.RequiresPeriodicDClassTest)
        {
            var test = DClassTestScheduleSystem.GetStatusLabel(world, scp.Id);
            if (!string.IsNullOrEmpty(test))
                lines.Add($"D 级测试：{test}");
        }

        if (TempContainmentHelper.IsTemporaryRoom(room))
        {
            // Degradation is evaluated against the world's current GameMinute and applies only to
            // temporary rooms.
            var deg = TempContainmentDegradationSystem.GetDegradationLabel(room, world.GameMinute);
            if (!string.IsNullOrEmpty(deg))
                lines.Add($"临时降级：{deg}");
        }

        if (lines.Count == 0)
            return;

        sb.AppendLine("- 动态规程状态：");
        foreach (var line in lines)
            sb.AppendLine($"  - {line}");
    }

    private static void AppendRiskSummary(StringBuilder sb, GameWorld world, PlacedStructure room, ScpDefinition scp)
    {
        // An empty risk list writes nothing, not even the heading.
        var lines = ScpBreachRiskSummary.GetForRoom(world, room, scp);
        if (lines.Count == 0)
            return;

        sb.AppendLine("- 风险摘要：");
        foreach (var line in lines.Take(12))
        {
            // Satisfied items are marked ✓ and unmet items !, with at most twelve items written.
            var mark = line.Satisfied ? "✓" : "!";
            sb.AppendLine($"  - [{mark}] **{line.Label}**：{line.Detail}");
        }
    }

    private static void AppendSiteLevelProcedures(
        StringBuilder sb,
        GameWorld world,
        List<(PlacedStructure Room, ScpDefinition Scp)> contained)
    {
        sb.AppendLine("## 站点级规程");
        sb.AppendLine();
        // These two lines are written unconditionally, while the 2521 and 4000 lines below depend
        // on the world's UI filter state.
        sb.AppendLine("- **Keter 双人核验**：非临时间 Keter 单元进入须 2 名安保同时确认（CASSIE `ACC-KTR-01`）");
        sb.AppendLine("- **079 广播隔离**：须断网机房 + `faraday-cage` 措施（CASSIE `NET-079-01/02`）");
        if (Scp2521TextBanSystem.ShouldFilterUi(world))
            sb.AppendLine("- **2521 文字禁令**：全站 UI/邮件须过滤编号明文（CASSIE `INF-2521-01`）");
        if (Scp4000NamingSystem.ShouldFilterUi(world))
            sb.AppendLine("- **4000 Eshu 规程**：禁止固定称谓，须轮换花式描述（CASSIE `NOM-4000-01`）");

        sb.AppendLine("- **交叉污染禁止配对**：");
        // Only the first ten incompatible pairs from the registry are printed, whether or not
        // those SCPs are on site.
        foreach (var (a, b) in ContainmentCompatibilityRegistry.GetAllIncompatiblePairs().Take(10))
            sb.AppendLine($"  - `{a}` + `{b}`");

        sb.AppendLine("- **观察轮换 SCP**：173 / 096 / 650 等须 8 游戏小时轮班");
        sb.AppendLine("- **066 安全退距**：播放期非必要人员退至 **450px** 外，危险区 **300px**");
        // The acoustic dampening line appears only if at least one contained SCP has
        // RequiresAcousticDampeningAdjacency set.
        if (contained.Any(c => c.Scp.RequiresAcousticDampeningAdjacency))
            sb.AppendLine("- **声学阻尼**：939/087/066 邻近须 `corridor.acoustic.damp`");

        sb.AppendLine();
    }

    private static IEnumerable<(PlacedStructure Room, ScpDefinition Scp)> GetContainedScps(GameWorld world)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId))
                continue;
            // A breached room is skipped only when its ObjectFailureKind is None. A breached room
            // with a failure kind set is still reported as contained.
            if (room.ContainmentStatus == ContainmentStatus.Breach
                && room.ObjectFailureKind == ObjectFailureKind.None)
                continue;
            // Rooms whose assigned id is not in the registry are dropped silently.
            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp != null)
                yield return (room, scp);
        }
    }

    private static List<CrossContaminationIssue> GetAllCrossContaminationIssues(GameWorld world)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var list = new List<CrossContaminationIssue>();

        foreach (var room in world.GetAllRooms())
        {
            // Unlike GetContainedScps, every breached room is skipped here, whatever its
            // ObjectFailureKind.
            if (string.IsNullOrEmpty(room.AssignedScpId) || room.ContainmentStatus == ContainmentStatus.Breach)
                continue;
            foreach (var issue in ContainmentCrossContaminationSystem.GetIssuesForRoom(world, room, room.AssignedScpId!))
            {
                // The key is order-independent, so each pair is counted once whichever room
                // reports it. For example, ("scp-173", "scp-096") and ("scp-096", "scp-173") both
                // become "scp-096|scp-173", because "scp-096" sorts first ordinally.
                var pairKey = string.CompareOrdinal(issue.ScpId, issue.NeighborScpId) < 0
                    ? issue.ScpId + "|" + issue.NeighborScpId
                    : issue.NeighborScpId + "|" + issue.ScpId;
                // When two rooms report the same pair, only the first issue found is kept, along
                // with its multiplier.
                if (seen.Add(pairKey))
                    list.Add(issue);
            }
        }

        // Sorting by multiplier from highest to lowest means the eight warnings shown in the
        // overview are the strongest ones.
        return list.OrderByDescending(i => i.Multiplier).ToList();
    }
}
