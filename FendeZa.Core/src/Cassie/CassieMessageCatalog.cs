/*
 * Maps alert keys and event codes to paired Chinese and English texts, and rewrites announcements
 * into English. Every lookup compares the locale with "en" only, so any other value, including
 * "zh" or null, gets the Chinese text. Headlines come from the announcement's priority and
 * messages from the template for its code. An announcement whose code has no template keeps its
 * own text or gets a fixed English line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeZa.Core.Cassie;

/// <summary>C.A.S.S.I.E. 播报本地化（zh-CN / en-US）。</summary>
public static class CassieMessageCatalog
{
    /// <summary>
    /// Headline texts keyed by severity word. Ordinal comparison makes the keys case-sensitive, so
    /// "Critical" misses and falls back to the notice text.
    /// </summary>
    private static readonly Dictionary<string, (string Zh, string En)> Headlines = new(StringComparer.Ordinal)
    {
        ["critical"] = ("严重。", "Critical."),
        ["warning"] = ("警告。", "Warning."),
        ["notice"] = ("注意。", "Notice."),
        ["emergency"] = ("紧急通报。", "Emergency bulletin."),
        ["routine"] = ("例行通报。", "Routine bulletin."),
        ["notification"] = ("通知。", "Notification."),
    };

    /// <summary>
    /// Message templates keyed by announcement code. None of them holds a format placeholder, so
    /// GetMessage returns them unchanged even when arguments are passed.
    /// </summary>
    private static readonly Dictionary<string, (string Zh, string En)> Templates = new(StringComparer.Ordinal)
    {
        ["FAC-00"] = ("C.A.S.S.I.E 系统上线。站点自主安全响应已就绪。", "C.A.S.S.I.E online. Autonomous site security response ready."),
        ["ACT-02"] = ("全站紧急封锁已启动。非战斗人员请就地避险。", "Site-wide lockdown engaged. Non-combat personnel shelter in place."),
        ["ACT-03"] = ("全站紧急封锁已解除。恢复正常勤务编组。", "Site-wide lockdown lifted. Resume normal duty assignments."),
        ["ACT-04"] = ("已引导非战斗人员进入避险状态。", "Non-combat personnel guided to shelter-in-place."),
        ["ACT-01"] = ("安保部队正在响应失控异常。", "Security forces responding to loose anomalies."),
        ["CNT-03"] = ("站点内检测到未收容异常实体。安保部队正在响应。", "Uncontained anomalous entities detected. Security responding."),
        ["OBJ-FAIL-01"] = ("收容失效物品/装置。请就地封存或复位。", "Containment object failure. Seal or reset in place."),
        ["PWR-01"] = ("站点电力供应不足。请检查发电机与中继网络。", "Site power deficit. Check generators and relay network."),
        ["PWR-02"] = ("站点电力供应已恢复至正常水平。", "Site power supply restored to normal levels."),
        ["PWR-ANOM-01"] = ("异常耗电曲线持续偏高。排查 CI 渗透或 SCP-457 蔓延。", "Abnormal power draw sustained. Investigate CI infiltration or SCP-457 spread."),
        ["AUTH-01"] = ("O5 限制：低审计站点禁止单弹头齐射指令。", "O5 restriction: single warhead commands blocked at low audit."),
        ["AUTH-02"] = ("O5 限制：禁止 O5 齐射与协同 MTF 指令。", "O5 restriction: O5 salvo and coordinated MTF blocked."),
        ["AUTH-03"] = ("O5 紧急权限：仅允许基础封锁与避险指令。", "O5 emergency tier: basic lockdown and shelter only."),
        ["SYS-CAS-01"] = ("C.A.S.S.I.E 主节点离线，切换冗余节点。", "C.A.S.S.I.E primary offline. Failing over to backup node."),
        ["SYS-CAS-02"] = ("冗余节点在线。部分高级协议受限。", "Backup node online. Advanced protocols limited."),
        ["SYS-CAS-03"] = ("主节点电力恢复，冗余切换解除。", "Primary node power restored. Failover cleared."),
        ["SYS-CAS-04"] = ("主节点修复完成。全功能 C.A.S.S.I.E 恢复。", "Primary node repaired. Full C.A.S.S.I.E capability restored."),
        ["LCK-FAT-01"] = ("封锁疲劳：近期误报累积，人员效率下降。", "Lockdown fatigue: false alarms reducing staff efficiency."),
        ["LCK-FAT-02"] = ("封锁疲劳严重：自动封锁冷却延长。", "Severe lockdown fatigue: auto-lockdown cooldown extended."),
        ["ACK-WAVE-01"] = ("请编内人员确认收到最新指令。", "All staff confirm receipt of latest directive."),
        ["ACK-LATE-01"] = ("广播应答延误。站点响应效率下降。", "Broadcast acknowledgment overdue. Response efficiency reduced."),
        ["ACK-OK-01"] = ("全站广播应答完成。", "Site-wide broadcast acknowledgment complete."),
        ["DEC-01"] = ("全站紧急封锁协议已启动。非战斗人员请就地避险。", "Site-wide lockdown protocol engaged. Non-combat personnel shelter in place."),
        ["DEC-02"] = ("通讯欺骗协议周期结束。", "Deception protocol cycle ended."),
        ["DEC-03"] = ("欺骗协议与真实危机响应冲突。O5 将审查此次通讯误导。", "Deception protocol conflicts with real crisis response. O5 review initiated."),
        ["SCR-EX"] = ("自定义协议脚本已执行。", "Custom protocol script executed."),
        ["SCR-SUG"] = ("自定义协议建议已生成。", "Custom protocol suggestion generated."),
    };

    /// <summary>
    /// An unknown key yields the notice headline in the chosen language instead of failing.
    /// </summary>
    public static string GetHeadline(string key, string locale) =>
        Headlines.TryGetValue(key, out var row)
            ? locale == "en" ? row.En : row.Zh
            : locale == "en" ? "Notice." : "注意。";

    /// <summary>
    /// Only four priorities have their own headline. Every other value, such as Attention, falls to
    /// the notice text.
    /// </summary>
    public static string GetHeadlineForPriority(CassiePriority priority, string locale) =>
        priority switch
        {
            CassiePriority.Critical => GetHeadline("critical", locale),
            CassiePriority.Emergency => GetHeadline("emergency", locale),
            CassiePriority.Warning => GetHeadline("warning", locale),
            CassiePriority.Routine => GetHeadline("routine", locale),
            _ => GetHeadline("notice", locale)
        };

    public static bool HasTemplate(string code) => Templates.ContainsKey(code);

    public static string GetMessage(string code, string locale, params object[] args)
    {
        // A missing code comes back as the code in brackets, for example "[ACT-PWR-01]", and the
        // result is the same for both locales.
        if (!Templates.TryGetValue(code, out var row))
            return locale == "en" ? $"[{code}]" : $"[{code}]";

        var template = locale == "en" ? row.En : row.Zh;
        // With no arguments the raw template is returned and never passes through string.Format.
        return args.Length == 0 ? template : string.Format(template, args);
    }

    public static bool TryLocalizeAnnouncement(CassieAnnouncement source, string locale, out CassieAnnouncement localized)
    {
        // Set before any exit so that a false return hands back the original announcement.
        localized = source;
        // Only "en" gets past these two checks. "zh" and any other locale return false and leave
        // localized as the source.
        if (locale is not "en" and not "zh")
            return false;

        if (locale == "zh")
            return false;

        // A known code takes its English template; otherwise the source message goes through
        // TransliterateFallback.
        var message = Templates.ContainsKey(source.Code)
            ? GetMessage(source.Code, locale)
            : TransliterateFallback(source.Message);

        // Builds a new announcement instead of editing the source. The headline is rebuilt from
        // the priority, so a custom source headline is dropped, while code, priority, timing and
        // action are copied.
        localized = new CassieAnnouncement
        {
            Code = source.Code,
            Headline = GetHeadlineForPriority(source.Priority, locale),
            Message = message,
            Priority = source.Priority,
            GameMinute = source.GameMinute,
            HoldSeconds = source.HoldSeconds,
            AutonomousAction = source.AutonomousAction
        };
        return true;
    }

    public static string GetPreviewLine(string locale) =>
        locale == "en"
            ? "Attention. Site lockdown protocol engaged."
            : "注意。全站封锁协议已启动。";

    private static string TransliterateFallback(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
            return message;

        // Text made only of ASCII characters, for example "Breach in LCZ", is kept as it is. A
        // single character at 128 or above replaces the whole text with the generic line below.
        if (message.All(c => c < 128))
            return message;

        return "Attention. Site directive broadcast.";
    }
}
