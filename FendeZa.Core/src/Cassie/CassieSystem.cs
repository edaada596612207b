namespace FendeZa.Core.Cassie;

/// <summary>
/// C.A.S.S.I.E（Containment Assistive Security System for Incident Evaluation）
/// — 内部紧急情况中央自主服务系统。
/// Game 3「紧急响应」核心：实体突破 → 广播升级 → 自主调度/封锁 → 状态与日志联动。
/// </summary>
public static class CassieSystem
{
    public const string Acronym = "C.A.S.S.I.E";
    public const string FullName = "内部紧急情况中央自主服务系统";
    public const string BroadcastPrefix = "站内广播";
    public const string StartupAnnouncementCode = "FAC-00";

    /// <summary>广播格式化：有标题时以单个空格连接标题与正文。</summary>
    public static string FormatBroadcast(string? headline, string message)
    {
        if (!string.IsNullOrEmpty(headline))
            return $"{headline} {message}";
        return message;
    }
}
