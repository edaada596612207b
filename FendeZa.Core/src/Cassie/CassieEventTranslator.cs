/*
 * Turns a game event into a C.A.S.S.I.E broadcast by matching its title exactly and choosing a
 * code, headline, priority and on-screen hold time. The message text is either fixed, the event
 * message unchanged, or the part after a separator taken by ExtractAfter, with a fallback when
 * that part is missing. Breach and breach-escalation events go to helpers that read the SCP name
 * or stage number out of the message. The world is only read for balance figures. A null result
 * means the event gets no announcement, so callers must handle it.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Cassie;

public static class CassieEventTranslator
{
    public static CassieAnnouncement Translate(GameWorld world, GameEvent evt)
    {
        // Copied so every announcement carries the event's own time rather than the current world
        // minute.
        long minute = evt.GameMinute;
        // Titles are matched exactly; any variation in wording or spacing falls through to the
        // null return.
        switch (evt.Title)
        {
            case "站点就绪":
                return new CassieAnnouncement
                {
                    Code = "FAC-00",
                    Headline = "系统上线。",
                    Message = "C.A.S.S.I.E 内部紧急情况中央自主服务系统已上线。经由站内广播网络发布全站通报，授权范围内可执行有限自主灾害处置。SCP-CN-465 全站紧急事件响应已接入。",
                    Priority = CassiePriority.Routine,
                    GameMinute = minute,
                    HoldSeconds = 9f
                };
            case "收容失效":
                return TranslateBreach(world, evt, minute);
            case "安保压制":
                return new CassieAnnouncement
                {
                    Code = "CNT-04",
                    Headline = "通知。",
                    Message = ExtractAfter(evt.Message, '，') ?? evt.Message,
                    Priority = CassiePriority.Attention,
                    GameMinute = minute,
                    HoldSeconds = 5f
                };
            // Built exactly like the security-suppression case, with the same code, priority and
            // hold time.
            case "危机解除":
                return new CassieAnnouncement
                {
                    Code = "CNT-04",
                    Headline = "通知。",
                    Message = ExtractAfter(evt.Message, '，') ?? evt.Message,
                    Priority = CassiePriority.Attention,
                    GameMinute = minute,
                    HoldSeconds = 5f
                };
            case "收容分配":
                return new CassieAnnouncement
                {
                    Code = "CNT-02",
                    Headline = "通知。",
                    Message = evt.Message,
                    Priority = CassiePriority.Routine,
                    GameMinute = minute,
                    HoldSeconds = 4f
                };
            case "设备故障":
                return new CassieAnnouncement
                {
                    Code = "MNT-01",
                    Headline = "注意。",
                    Message = "经由站内广播：检测到设施维护异常。C.A.S.S.I.E 已自动生成维护工单并通知工程组。",
                    Priority = CassiePriority.Attention,
                    GameMinute = minute,
                    HoldSeconds = 4f,
                    AutonomousAction = "生成维护工单"
                };
            case "基金会审计":
                return new CassieAnnouncement
                {
                    Code = "ADM-01",
                    Headline = "注意。",
                    Message = "O5 议会审查组即将抵达。请确保收容文档与财政记录完整。",
                    Priority = CassiePriority.Warning,
                    GameMinute = minute,
                    HoldSeconds = 6f
                };
            case "异常研究简报":
                return new CassieAnnouncement
                {
                    Code = GetResearchStageCode(evt.Message),
                    Headline = "通知。",
                    Message = ExtractAfter(evt.Message, '，') ?? evt.Message,
                    Priority = CassiePriority.Attention,
                    GameMinute = minute,
                    HoldSeconds = 5f
                };
            case "研究完成":
                return new CassieAnnouncement
                {
                    Code = "RND-01",
                    Headline = "通知。",
                    Message = ExtractAfter(evt.Message, '：') ?? evt.Message,
                    Priority = CassiePriority.Attention,
                    GameMinute = minute,
                    HoldSeconds = 5f
                };
            case "研究开始":
                return new CassieAnnouncement
                {
                    Code = "RND-02",
                    Headline = "通知。",
                    Message = ExtractAfter(evt.Message, '：') ?? evt.Message,
                    Priority = CassiePriority.Routine,
                    GameMinute = minute,
                    HoldSeconds = 3f
                };
            case "周补给款":
                return new CassieAnnouncement
                {
                    Code = "FIN-02",
                    Headline = "通知。",
                    Message = $"周补给款已入账。当前余额 ¥{world.Balance:N0}。",
                    Priority = CassiePriority.Routine,
                    GameMinute = minute,
                    HoldSeconds = 3f
                };
            case "异常上报":
                return new CassieAnnouncement
                {
                    Code = "RPT-01",
                    Headline = "注意。",
                    Message = ExtractAfter(evt.Message, ' ') ?? evt.Message,
                    Priority = CassiePriority.Attention,
                    GameMinute = minute,
                    HoldSeconds = 4f
                };
            case "月度结算":
                // An announcement is made only when the balance is below one month of expenses.
                // For example, 50,000 against 80,000 expenses gives FIN-03.
                if (world.Balance < world.MonthlyExpenses)
                {
                    return new CassieAnnouncement
                    {
                        Code = "FIN-03",
                        Headline = "注意。",
                        Message = $"月度结算完成。本月净增 ¥{world.LastMonthlyNetGain:N0}，当前余额 ¥{world.Balance:N0}，低于单月支出水平。",
                        Priority = CassiePriority.Warning,
                        GameMinute = minute,
                        HoldSeconds = 5f
                    };
                }

                // A healthy balance leaves the switch and reaches the null return, so settlements
                // are normally silent.
                break;
            case "建造完成":
                return new CassieAnnouncement
                {
                    Code = "BLD-01",
                    Headline = "通知。",
                    Message = ExtractAfter(evt.Message, ' ') ?? "新设施建造完毕，已纳入站点网络。",
                    Priority = CassiePriority.Routine,
                    GameMinute = minute,
                    HoldSeconds = 3f
                };
            case "新合同":
                return new CassieAnnouncement
                {
                    Code = "ADM-02",
                    Headline = "注意。",
                    Message = "O5 指令合同已下发：" + evt.Message + "。请查阅简报邮件。",
                    Priority = CassiePriority.Attention,
                    GameMinute = minute,
                    HoldSeconds = 5f
                };
            case "合同完成":
                return new CassieAnnouncement
                {
                    Code = "ADM-03",
                    Headline = "通知。",
                    Message = ExtractAfter(evt.Message, '—')?.Trim() ?? evt.Message,
                    Priority = CassiePriority.Routine,
                    GameMinute = minute,
                    HoldSeconds = 4f
                };
            case "合同失败":
                return new CassieAnnouncement
                {
                    Code = "ADM-04",
                    Headline = "注意。",
                    Message = ExtractAfter(evt.Message, '—')?.Trim() ?? evt.Message,
                    Priority = CassiePriority.Warning,
                    GameMinute = minute,
                    HoldSeconds = 6f
                };
            case "MTF 返程":
                return new CassieAnnouncement
                {
                    Code = "MTF-01",
                    Headline = "通知。",
                    Message = evt.Message,
                    Priority = CassiePriority.Attention,
                    GameMinute = minute,
                    HoldSeconds = 5f
                };
            case "重新收容":
                return new CassieAnnouncement
                {
                    Code = "CNT-05",
                    Headline = "通知。",
                    Message = ExtractAfter(evt.Message, '，') ?? evt.Message,
                    Priority = CassiePriority.Attention,
                    GameMinute = minute,
                    HoldSeconds = 6f,
                    AutonomousAction = "完成重新收容"
                };
            case "伦理问询":
                return new CassieAnnouncement
                {
                    Code = "ETH-01",
                    Headline = "注意。",
                    Message = "伦理委员会就站点测试劳务计划发出问询。请查阅邮件。",
                    Priority = CassiePriority.Warning,
                    GameMinute = minute,
                    HoldSeconds = 5f
                };
            case "伦理审查":
                return new CassieAnnouncement
                {
                    Code = "ETH-02",
                    Headline = "注意。",
                    Message = ExtractAfter(evt.Message, '：') ?? "伦理委员会开启新审查案。请前往伦理面板。",
                    Priority = CassiePriority.Warning,
                    GameMinute = minute,
                    HoldSeconds = 5f
                };
            case "伦理训诫":
                return new CassieAnnouncement
                {
                    Code = "ETH-03",
                    Headline = "注意。",
                    Message = ExtractAfter(evt.Message, '：') ?? evt.Message,
                    Priority = CassiePriority.Warning,
                    GameMinute = minute,
                    HoldSeconds = 6f
                };
            case "伦理调查":
                return new CassieAnnouncement
                {
                    Code = "ETH-04",
                    Headline = "注意。",
                    Message = evt.Message,
                    Priority = CassiePriority.Warning,
                    GameMinute = minute,
                    HoldSeconds = 6f
                };
            case "D 级伦理批准":
                return new CassieAnnouncement
                {
                    Code = "ETH-05",
                    Headline = "通知。",
                    Message = "伦理委员会已批准 D 级测试劳务计划。",
                    Priority = CassiePriority.Attention,
                    GameMinute = minute,
                    HoldSeconds = 5f
                };
            case "伦理听证":
                return new CassieAnnouncement
                {
                    Code = "ETH-06",
                    Headline = "注意。",
                    Message = ExtractAfter(evt.Message, '：') ?? "伦理委员会传唤听证。须先提交陈述再回应。",
                    Priority = CassiePriority.Warning,
                    GameMinute = minute,
                    HoldSeconds = 6f
                };
            case "听证陈述":
                return new CassieAnnouncement
                {
                    Code = "ETH-07",
                    Headline = "通知。",
                    Message = ExtractAfter(evt.Message, '：') ?? "听证陈述已记录。",
                    Priority = CassiePriority.Attention,
                    GameMinute = minute,
                    HoldSeconds = 4f
                };
            case "D 级编制听证":
                return new CassieAnnouncement
                {
                    Code = "ETH-08",
                    Headline = "注意。",
                    Message = ExtractAfter(evt.Message, '：') ?? "D 级编制已达伦理上限，须完成听证。",
                    Priority = CassiePriority.Warning,
                    GameMinute = minute,
                    HoldSeconds = 6f
                };
            case "内部审查":
                return new CassieAnnouncement
                {
                    Code = "SEC-01",
                    Headline = "注意。",
                    Message = "内部安保部对重收容区外围设施进行例行审查。",
                    Priority = CassiePriority.Attention,
                    GameMinute = minute,
                    HoldSeconds = 4f
                };
            case "混沌分裂者渗透":
                return new CassieAnnouncement
                {
                    Code = "CI-01",
                    Headline = "紧急通报。",
                    Message = "检测到外部渗透迹象。全体安保立即响应，非战斗人员就地避险。",
                    Priority = CassiePriority.Critical,
                    GameMinute = minute,
                    HoldSeconds = 8f
                };
            case "外围警戒":
                return new CassieAnnouncement
                {
                    Code = "CI-02",
                    Headline = "注意。",
                    Message = "站点外围发现疑似混沌分裂者侦察活动，已被安保驱散。",
                    Priority = CassiePriority.Warning,
                    GameMinute = minute,
                    HoldSeconds = 5f
                };
            case "信息泄露":
                return new CassieAnnouncement
                {
                    Code = "SEC-02",
                    Headline = "紧急通报。",
                    Message = "检测到敏感异常信息泄露。C.A.S.S.I.E 已启动全站封锁。",
                    Priority = CassiePriority.Critical,
                    GameMinute = minute,
                    HoldSeconds = 7f
                };
            case "审计变动":
                return new CassieAnnouncement
                {
                    Code = "ADM-05",
                    Headline = "注意。",
                    Message = evt.Message,
                    Priority = CassiePriority.Attention,
                    GameMinute = minute,
                    HoldSeconds = 4f
                };
            case "基金会审查":
                return new CassieAnnouncement
                {
                    Code = "ADM-06",
                    Headline = "注意。",
                    Message = evt.Message,
                    Priority = CassiePriority.Warning,
                    GameMinute = minute,
                    HoldSeconds = 6f
                };
            case "突破升级":
                // World state is not needed; the stage comes from the message alone.
                return TranslateBreachEscalation(evt, minute);
            case "MTF 紧急召回":
                return new CassieAnnouncement
                {
                    Code = "MTF-02",
                    Headline = "紧急通报。",
                    Message = evt.Message,
                    Priority = CassiePriority.Critical,
                    GameMinute = minute,
                    HoldSeconds = 7f
                };
        }

        // Reached by every unmatched title and by a monthly settlement that is not low.
        return null;
    }

    /// <summary>
    /// Stage defaults to 1. It is read from the digits right after the stage marker. For example, a
    /// stage of 3 gives CNT-08, the urgent headline, Critical priority and a 7-second hold.
    /// </summary>
    private static CassieAnnouncement TranslateBreachEscalation(GameEvent evt, long minute)
    {
        int stage = 1;
        // Only the first occurrence of the marker is parsed.
        int marker = evt.Message.IndexOf("阶段 ", StringComparison.Ordinal);
        if (marker >= 0)
        {
            int start = marker + "阶段 ".Length;
            int end = start;
            while (end < evt.Message.Length && char.IsDigit(evt.Message[end]))
            {
                end++;
            }

            if (end > start)
            {
                // A digit run too large for int fails TryParse, which sets stage to 0. That maps
                // to CNT-06 with Attention priority, the same as stage 1.
                int.TryParse(evt.Message[start..end], out stage);
            }
        }

        // Stages above 5 fall back to CNT-06 like stage 1, but still get the urgent headline,
        // Critical priority and 7-second hold through the ≥ 3 checks below.
        string code = stage switch
        {
            2 => "CNT-07",
            3 => "CNT-08",
            4 => "CNT-09",
            5 => "CNT-10",
            _ => "CNT-06",
        };
        return new CassieAnnouncement
        {
            Code = code,
            Headline = stage >= 3 ? "紧急通报。" : "注意。",
            Message = $"收容突破升级：{ExtractAfter(evt.Message, '：') ?? evt.Message}",
            Priority = stage >= 4 ? CassiePriority.Critical : stage >= 3 ? CassiePriority.Critical : CassiePriority.Attention,
            GameMinute = minute,
            HoldSeconds = stage >= 3 ? 7f : 5f
        };
    }

    private static CassieAnnouncement TranslateBreach(GameWorld world, GameEvent evt, long minute)
    {
        // The SCP name is the text before the first space. A message with no space, or one
        // starting with a space, gets the generic unknown-anomaly name.
        string scp = ExtractBefore(evt.Message, ' ') ?? "未知异常";
        // Any occurrence of the power-cut substring selects the power-loss variant: code CNT-PWR
        // and a message asking for power to be restored.
        bool powerLoss = evt.Message.Contains("断电");
        return new CassieAnnouncement
        {
            Code = powerLoss ? "CNT-PWR" : "CNT-03",
            Headline = "紧急通报。",
            Message = powerLoss
                ? $"经由站内广播：{scp} 收容单元电力中断，突破收容。请恢复供电；C.A.S.S.I.E 正在调度有限自主响应。"
                : $"经由站内广播：{scp} 已突破收容。全体安保立即响应，非战斗人员就地避险。",
            Priority = CassiePriority.Critical,
            GameMinute = minute,
            HoldSeconds = 8f
        };
    }

    /// <summary>
    /// Builds RND-0 plus a single digit from the number after the reached-stage marker. For
    /// example, stage 4 gives RND-04, and stage 12 is clamped to RND-09.
    /// </summary>
    private static string GetResearchStageCode(string message)
    {
        int marker = message.IndexOf("达阶段 ", StringComparison.Ordinal);
        if (marker < 0)
        {
            return "RND-03";
        }

        int start = marker + "达阶段 ".Length;
        int end = start;
        while (end < message.Length && char.IsDigit(message[end]))
        {
            end++;
        }

        // No digits after the marker, or an overflowing number, both yield the default RND-03.
        if (end <= start || !int.TryParse(message[start..end], out int stage))
        {
            return "RND-03";
        }

        // The clamp keeps the code to one digit, and stage 0 becomes RND-01.
        return $"RND-0{Math.Clamp(stage, 1, 9)}";
    }

    /// <summary>
    /// Returns null both when the separator is missing and when it is the first character, so
    /// callers never get an empty name.
    /// </summary>
    private static string ExtractBefore(string text, char separator)
    {
        int index = text.IndexOf(separator);
        return index <= 0 ? null : text[..index];
    }

    /// <summary>
    /// Returns the trimmed text after the first separator. Null means the separator is missing or
    /// is the last character. Text that is only whitespace after it yields an empty string, not
    /// null, so the caller's fallback is skipped.
    /// </summary>
    private static string ExtractAfter(string text, char separator)
    {
        int index = text.IndexOf(separator);
        return index < 0 || index >= text.Length - 1 ? null : text[(index + 1)..].Trim();
    }
}
