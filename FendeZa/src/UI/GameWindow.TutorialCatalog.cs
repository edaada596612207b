/*
 * Defines three fixed step lists (a 20-step basic walkthrough, an 8-step MTF track and a 7-step
 * ethics track) and routes every per-track lookup through a switch on TutorialTrack. Any value
 * other than MtfAdvanced or EthicsAdvanced falls through to the basic list and to GameWorld's own
 * TutorialStep and TutorialFinished, while the two advanced tracks keep their progress on
 * world.NarrativeCampaign. Callers store progress with SetTrackStep, read it back clamped with
 * GetTrackStep, and close a track with MarkTrackFinished, which also rewinds the stored index to
 * zero. GetStepPhase turns an index into a phase label.
 */
using System;
using System.Collections.Generic;
using FendeZa.Core.Platform;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

/// <summary>
/// Holds no state of its own: the step lists are built once in static initializers and every
/// progress value lives on the GameWorld passed in, so the same catalog serves any loaded world.
/// </summary>
public static class TutorialCatalog
{
    /// <summary>
    /// Basic track, indices 0 to 19. The stored TutorialStep is a plain position in this list, and
    /// GetStepPhase's thresholds are written against these positions, so inserting, removing or
    /// reordering steps shifts what a saved index points to and which phase label each step shows.
    /// Only the pause step (8), the corridor placement step (12) and the quick-save step (18) set
    /// AllowManualAdvance to false, and only the last step (19) uses the NextButton trigger.
    /// </summary>
    public static IReadOnlyList<TutorialStepDef> Steps { get; } =
    [
        new TutorialStepDef
        {
            // Step 0 highlights nothing and runs OnEnter = OpenBriefing; the only other entry in
            // this list with an OnEnter action is step 12, which uses OpenBuildWithCorridor. Body
            // holds one string per paragraph: every step here has two, except the power, threat
            // and audit step (2), which has three.
            Title = "欢迎，站点主管",
            Body = new[]
            {
                "O5 任命你掌管这座站点。遮罩会镂空高亮该点的地方，高亮外暂时点不到。",
                "本教程会讲清顶栏与面板里每个关键数字干什么；随时可在「设置」重看或跳过。",
            },
            Task = "点击「下一步」开始",
            Highlight = TutorialHighlight.None,
            OnEnter = TutorialEnterAction.OpenBriefing,
        },
        new TutorialStepDef
        {
            Title = "运行日与余额",
            Body = new[]
            {
                "「运行日」是站点日历：合同期限、周拨款、月结算都按它走；暂停时数字会偏琥珀色。",
                "「余额」是手头现金：建造、招聘、MTF、罚款都从这里扣。≤¥5 万偏黄、≤¥1 万偏红；跌到 −¥10 万会破产出局（重组缓冲期可到 −¥20 万）。",
            },
            Task = "看清运行日与余额，再点「下一步」",
            Highlight = TutorialHighlight.StatsBar,
        },
        new TutorialStepDef
        {
            Title = "电力·威胁·审计",
            Body = new[]
            {
                "「电力」写发电/消耗：发电≥消耗才安全；不够会甩负荷，收容室断电易突破，且可能扣审计。",
                "「威胁」1–10：失控 SCP、逾期上报等抬高它；偏高时 CASSIE 更激进，运营评分也吃亏。",
                "「审计」0–100：≥80 拨款约 +8%、MTF 略便宜、突破略缓和；＜50 拨款 −15%、突破更凶、MTF 更贵。",
            },
            Task = "对照顶栏三色数字后点「下一步」",
            Highlight = TutorialHighlight.StatsBar,
        },
        new TutorialStepDef
        {
            Title = "作战简报与邮件",
            Body = new[]
            {
                "简报卡片会重复威胁、审计、电力，并多一项「人员」：在编数 / 编制需求——缺人观察岗与建造会拖后腿。",
                "审计旁常标拨款档（+8%/标准/−15%）；下方「通讯」有邮件。先打开 O5 任命函。",
            },
            Task = "打开任命函并关闭邮件窗口",
            Highlight = TutorialHighlight.BriefingPanel,
            HighlightTab = DepartmentTab.Briefing,
            Trigger = TutorialTrigger.MailOpened,
        },
        new TutorialStepDef
        {
            Title = "通讯区",
            Body = new[]
            {
                "邮件列表在通讯区，未读会标出来；合同催办、财政预警、逾期上报多从这里来。",
                "O5 合同卡上会看到剩余天数、进度（当前/目标）与奖惩——到期未完成通常伤审计与拨款。",
            },
            Task = "了解通讯与合同数字后点「下一步」",
            Highlight = TutorialHighlight.MailRow,
            HighlightTab = DepartmentTab.Briefing,
        },
        new TutorialStepDef
        {
            Title = "站点地图",
            Body = new[]
            {
                "中央是整座站点的俯视图。",
                "滚轮缩放；中键拖动或 WASD 平移；左键点选房间、人员或 SCP。",
            },
            Task = "试试缩放或平移，再点「下一步」",
            Highlight = TutorialHighlight.MapViewport,
        },
        new TutorialStepDef
        {
            Title = "三层楼切换",
            Body = new[]
            {
                "站点分地表、中层、深层。建造与收容常跨层。",
                "切换楼层只改你看到的层，不影响模拟与数值结算。",
            },
            Task = "点一下楼层标签感受切换，再点「下一步」",
            Highlight = TutorialHighlight.FloorTabs,
        },
        new TutorialStepDef
        {
            Title = "选中与详情",
            Body = new[]
            {
                "左键选中后，详情侧栏（手机在底部面板）会显示等级、状态条等——例如人员饥饿/疲劳、房间收容等级。",
                "SCP 详情常见「威胁」与「需收容等级」：房间等级必须 ≥ 需求，否则易突破。右键人员可下令或解雇。",
            },
            Task = "了解详情数字后点「下一步」",
            Highlight = TutorialHighlight.DetailPanel,
        },
        new TutorialStepDef
        {
            Title = "时间与暂停",
            Body = new[]
            {
                "顶栏 1x / 2x / 3x 只改模拟流速，不改数值含义；空格（手机点暂停）切换暂停。",
                "规划建造、读邮件、应付突破前先暂停更稳——暂停后仍可点面板与下建造单。",
            },
            Task = "按空格（或点暂停）一次",
            Highlight = TutorialHighlight.TimeControls,
            Trigger = TutorialTrigger.PauseToggled,
            AllowManualAdvance = false,
        },
        new TutorialStepDef
        {
            Title = "财政：钱从哪来",
            Body = new[]
            {
                "「当前余额」同顶栏。月拨款来自基金会：周补给约池子的 18%，月绩效约 28% 再加减成。",
                "运营评分（审计/电力/收容/连通/后勤/威胁加权）决定基础绩效池；审计系数再 ×+8%/标准/−15%。预计月支出含维护、工资、电费与风险附加。",
            },
            Task = "打开「财政」看余额与拨款",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Finance,
            Trigger = TutorialTrigger.OpenTab,
        },
        new TutorialStepDef
        {
            Title = "财政：库存数字",
            Body = new[]
            {
                "净水 / 口粮 / 医疗耗材 / 综合补给直接影响后勤分与士气；界面会在偏低时警告（净水约＜20、口粮＜30、医疗＜25 起黄）。",
                "建材影响施工；口粮配给（标准/紧缩/战时）在省粮与士气间权衡。弹药等消耗多在 MTF 派遣费用里体现。",
            },
            Task = "扫一眼库存条后点「下一步」",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Finance,
        },
        new TutorialStepDef
        {
            Title = "建造面板",
            Body = new[]
            {
                "每个设施卡片标价格与工期：扣余额、占工时，工程师到场后才开工。",
                "走廊连通房间，也影响电力与人员路径；标准走廊开销约 ¥500 量级。",
            },
            Task = "打开「建造」看一眼设施标价",
            Highlight = TutorialHighlight.BuildPalette,
            HighlightTab = DepartmentTab.Build,
            Trigger = TutorialTrigger.OpenTab,
        },
        new TutorialStepDef
        {
            Title = "放置走廊",
            Body = new[]
            {
                "已为你选中标准走廊。在空闲格左键放置一段（R 旋转）。",
                "放置只是下单：余额与施工队列会立刻记下，完工要等工程师。",
            },
            Task = "在地图上成功放置一段走廊",
            Highlight = TutorialHighlight.MapViewport,
            HighlightTab = DepartmentTab.Build,
            Trigger = TutorialTrigger.BuildPlaced,
            AllowManualAdvance = false,
            OnEnter = TutorialEnterAction.OpenBuildWithCorridor,
        },
        new TutorialStepDef
        {
            Title = "人事编制",
            Body = new[]
            {
                "招聘卡标一次性雇佣费（科研约 ¥1.5 万、安保 ¥1.2 万、工程师 ¥1.4 万、医护 ¥1.3 万、D 级约 ¥5 千）。",
                "「编制需求」由房间决定：在编＜需求时岗位空转。宿舍有容量上限；月薪汇总进财政「人员工资」。站点士气偏低会拖效率。",
            },
            Task = "打开「人事」看费用与编制",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Personnel,
            Trigger = TutorialTrigger.OpenTab,
        },
        new TutorialStepDef
        {
            Title = "SCP 收容",
            Body = new[]
            {
                "列表常见：Object Class、个体威胁、需收容等级、状态（已收容/待分配/失控第 N 天）。",
                "收容室等级须 ≥ 需求；失控个体会大幅抬站点威胁。开局已收容 SCP-999。上报拖延（约 14/28/42 日档）会升级处罚。",
            },
            Task = "打开「收容」对照列表数字",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Containment,
            Trigger = TutorialTrigger.OpenTab,
        },
        new TutorialStepDef
        {
            Title = "科技研究",
            Body = new[]
            {
                "研究树节点消耗研究进度/前置；真正产出需要科研中心与实验室通电。",
                "研究配额加成会进月拨款；高风险课题还可能先过伦理门，否则立项被挡。",
            },
            Task = "打开「科研」",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Research,
            Trigger = TutorialTrigger.OpenTab,
        },
        new TutorialStepDef
        {
            Title = "伦理委员会",
            Body = new[]
            {
                "面板显示训诫等级与审计（如 审计 N/100 · 训诫档位）。训诫累积伤审计与续约观感。",
                "D 级启用/超配额、高风险研究都要伦理数字过关；细节可在设置开伦理进阶教程。",
            },
            Task = "打开「伦理」看训诫与审计",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Ethics,
            Trigger = TutorialTrigger.OpenTab,
        },
        new TutorialStepDef
        {
            Title = "C.A.S.S.I.E",
            Body = new[]
            {
                "权限档常与审计挂钩：审计越高，可手动执行的协议越多。",
                "突破时看威胁与失控计数，配合封锁/MTF；系统也会按态势自动响应。",
            },
            Task = "打开「CASSIE」",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Cassie,
            Trigger = TutorialTrigger.OpenTab,
        },
        new TutorialStepDef
        {
            Title = "快速存档",
            Body = new[]
            {
                "随时存档能救命。PC 用 Ctrl+S；手机点顶栏「存档」。",
                "每 2 个运行日会自动存档；「设置」可手动存读档。关键决策前后各存一次更稳。",
            },
            Task = "完成一次快速存档",
            Highlight = TutorialHighlight.QuickSave,
            Trigger = TutorialTrigger.QuickSaved,
            AllowManualAdvance = false,
        },
        new TutorialStepDef
        {
            Title = "培训完成",
            Body = new[]
            {
                "记住三条红线：余额别砸穿 −¥10 万；电力别长期赤字；威胁别放任失控堆高。",
                "审计尽量推到 80+ 吃拨款加成。设置里可重看本教程与 MTF/伦理进阶。祝你好运，主管。",
            },
            Task = "点击「完成」",
            Highlight = TutorialHighlight.None,
            Trigger = TutorialTrigger.NextButton,
        },
    ];

    /// <summary>
    /// MTF track, indices 0 to 7; GetStepPhase labels steps 0–3 and 4–7 as its two phases. Only the
    /// entry step sets a Trigger (OpenTab on the Personnel tab). No step sets AllowManualAdvance or
    /// OnEnter, and unlike the basic track's last step, the final step here sets no NextButton
    /// trigger.
    /// </summary>
    public static IReadOnlyList<TutorialStepDef> MtfAdvancedSteps { get; } =
    [
        new TutorialStepDef
        {
            // The Personnel tab is highlighted on steps 0 to 2, the Finance tab on step 5 and the
            // Cassie tab on step 6; steps 3, 4 and 7 highlight nothing.
            Title = "MTF 入口",
            Body = new[] { "机动特遣队在「人事」页的 MTF 子面板管理。", "进阶教程不挡主流程，可随时在设置重看。" },
            Task = "打开「人事」",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Personnel,
            Trigger = TutorialTrigger.OpenTab,
        },
        new TutorialStepDef
        {
            Title = "编队与编制",
            Body = new[]
            {
                "每支编队有编制上限，须凑满并处于待命才能派遣。",
                "缺人、受伤或在途时按钮会灰掉——先补员再派。",
            },
            Task = "点击「下一步」",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Personnel,
        },
        new TutorialStepDef
        {
            Title = "装备 loadout",
            Body = new[]
            {
                "breach 侧重火力清场；contain 侧重再收容；memetic 针对认知危害。",
                "选错会抬伤亡、拉低召回成功率；审计低时派遣倍率更贵（可到约 ×1.3）。",
            },
            Task = "点击「下一步」",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Personnel,
        },
        new TutorialStepDef
        {
            Title = "派遣与召回",
            Body = new[]
            {
                "单次派遣底价大约 ¥15 万量级，再乘审计系数；另耗弹药。紧急弹药补给约 ¥8,000。",
                "召回有指挥延迟。突破扩大前尽早派，拖太久代价指数上升。",
            },
            Task = "点击「下一步」",
            Highlight = TutorialHighlight.None,
        },
        new TutorialStepDef
        {
            Title = "协同双队",
            Body = new[]
            {
                "双突破时可同时派两支编队，费用与耗材叠加计算。",
                "先确认余额与弹药够，再点协同派遣。",
            },
            Task = "点击「下一步」",
            Highlight = TutorialHighlight.None,
        },
        new TutorialStepDef
        {
            Title = "突破演习",
            Body = new[]
            {
                "「财政」/MTF 侧可申请联合演习，花费约 ¥8.5 万量级：花预算、无真实伤亡。",
                "演习能降低真突破开场混乱，适合闲时练手。",
            },
            Task = "点击「下一步」",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Finance,
        },
        new TutorialStepDef
        {
            Title = "突破应对清单",
            Body = new[]
            {
                "推荐顺序：暂停 → CASSIE 封锁 → 选对 loadout 派遣 → 盯邮件与伤亡。",
                "别只顾着点地图，先把协议和编队准备好。",
            },
            Task = "点击「下一步」",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Cassie,
        },
        new TutorialStepDef
        {
            Title = "MTF 教程完成",
            Body = new[] { "你已掌握编队、装备与派遣要点。真突破时沉着按清单执行。" },
            Task = "点击「完成」",
            Highlight = TutorialHighlight.None,
        },
    ];

    /// <summary>
    /// Ethics track, indices 0 to 6; GetStepPhase labels steps 0–3 and 4–6 separately. As in the
    /// MTF list, only the entry step carries a Trigger, here OpenTab on the Ethics tab.
    /// </summary>
    public static IReadOnlyList<TutorialStepDef> EthicsAdvancedSteps { get; } =
    [
        new TutorialStepDef
        {
            // Steps 0 to 2 and step 5 highlight the Ethics tab, step 4 points at the Research tab
            // instead, and steps 3 and 6 highlight nothing.
            Title = "伦理入口",
            Body = new[] { "「伦理」汇总待决案件、训诫等级与 D 级听证。", "可选教程，不影响主线推进。" },
            Task = "打开「伦理」",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Ethics,
            Trigger = TutorialTrigger.OpenTab,
        },
        new TutorialStepDef
        {
            Title = "案件队列",
            Body = new[]
            {
                "事件、事故与投诉会进入待决列表，拖延会抬高训诫。",
                "先处理高优先级重案，再清日常。",
            },
            Task = "点击「下一步」",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Ethics,
        },
        new TutorialStepDef
        {
            Title = "听证会陈述",
            Body = new[]
            {
                "重案须选陈述：务实派偏稳定运营，人道派偏保护人员，拒绝介入最省事但风险高。",
                "选择会影响训诫、审计评分与后续事件。",
            },
            Task = "点击「下一步」",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Ethics,
        },
        new TutorialStepDef
        {
            Title = "D 级劳工",
            Body = new[]
            {
                "启用 D 级须伦理批准；超过配额要额外听证。",
                "测试与消耗须留档，否则突击审查容易训诫。",
            },
            Task = "点击「下一步」",
            Highlight = TutorialHighlight.None,
        },
        new TutorialStepDef
        {
            Title = "研究伦理门",
            Body = new[]
            {
                "高风险课题立项前须伦理批准；委员可对指定课题一票否决。",
                "强行推进可能换来短期进度，但审计与续约会受伤。",
            },
            Task = "点击「下一步」",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Research,
        },
        new TutorialStepDef
        {
            Title = "训诫与审计",
            Body = new[]
            {
                "训诫累积会反映在审计与 O5 观感上，严重时影响续约。",
                "把伦理当日常流程，而不是出事才打开的面板。",
            },
            Task = "点击「下一步」",
            Highlight = TutorialHighlight.NavTab,
            HighlightTab = DepartmentTab.Ethics,
        },
        new TutorialStepDef
        {
            Title = "伦理教程完成",
            Body = new[] { "保持伦理清白，有助于续约、审计评级与站点长期运转。" },
            Task = "点击「完成」",
            Highlight = TutorialHighlight.None,
        },
    ];

    /// <summary>
    /// The discard arm makes Basic and any unlisted enum value resolve to Steps, matching the
    /// fallbacks in the other track switches below. For example,
    /// GetSteps(TutorialTrack.EthicsAdvanced).Count is 7 and GetSteps(TutorialTrack.Basic).Count is
    /// 20.
    /// </summary>
    public static IReadOnlyList<TutorialStepDef> GetSteps(TutorialTrack track) => track switch
    {
        TutorialTrack.MtfAdvanced => MtfAdvancedSteps,
        TutorialTrack.EthicsAdvanced => EthicsAdvancedSteps,
        _ => Steps,
    };

    /// <summary>
    /// Reads only the stored finished flag and ignores the step index, so a track counts as
    /// finished even though MarkTrackFinished leaves its index at 0.
    /// </summary>
    public static bool IsTrackFinished(GameWorld world, TutorialTrack track) => track switch
    {
        TutorialTrack.MtfAdvanced => world.NarrativeCampaign.MtfTutorialFinished,
        TutorialTrack.EthicsAdvanced => world.NarrativeCampaign.EthicsTutorialFinished,
        _ => world.TutorialFinished,
    };

    /// <summary>
    /// Returns the stored index for the track, clamped into the range of that track's list. Callers
    /// can therefore index GetSteps(track) directly even when the saved value is out of range.
    /// </summary>
    public static int GetTrackStep(GameWorld world, TutorialTrack track)
    {
        // Picks the raw stored value with the same three-way routing as GetSteps, so the index and
        // the list always come from the same track.
        var step = track switch
        {
            TutorialTrack.MtfAdvanced => world.NarrativeCampaign.MtfTutorialStep,
            TutorialTrack.EthicsAdvanced => world.NarrativeCampaign.EthicsTutorialStep,
            _ => world.TutorialStep,
        };
        var count = GetSteps(track).Count;
        // Math.Clamp throws when its minimum exceeds its maximum, so an empty list returns 0
        // before any clamp against count - 1, which would be -1. On the basic track, a stored 25
        // becomes 19 and a stored -3 becomes 0; on the MTF track, a stored 9 becomes 7.
        return count <= 0 ? 0 : Math.Clamp(step, 0, count - 1);
    }

    /// <summary>
    /// Stores the value as given, with no range check; out-of-range values are tolerated because
    /// GetTrackStep clamps on the way out. Writing a step does not touch the track's finished flag.
    /// </summary>
    public static void SetTrackStep(GameWorld world, TutorialTrack track, int step)
    {
        switch (track)
        {
            case TutorialTrack.MtfAdvanced:
                world.NarrativeCampaign.MtfTutorialStep = step;
                break;
            case TutorialTrack.EthicsAdvanced:
                world.NarrativeCampaign.EthicsTutorialStep = step;
                break;
            default:
                world.TutorialStep = step;
                break;
        }
    }

    /// <summary>
    /// Sets the finished flag and rewinds the stored index to 0, so a later GetTrackStep returns
    /// the first step if the track is shown again.
    /// </summary>
    public static void MarkTrackFinished(GameWorld world, TutorialTrack track)
    {
        switch (track)
        {
            case TutorialTrack.MtfAdvanced:
                world.NarrativeCampaign.MtfTutorialFinished = true;
                world.NarrativeCampaign.MtfTutorialStep = 0;
                break;
            case TutorialTrack.EthicsAdvanced:
                world.NarrativeCampaign.EthicsTutorialFinished = true;
                world.NarrativeCampaign.EthicsTutorialStep = 0;
                break;
            default:
                world.TutorialFinished = true;
                world.TutorialStep = 0;
                // Only the basic track notifies SteamAchievementTracker. The call comes after
                // TutorialFinished and TutorialStep are set, so it receives a world already marked
                // finished.
                SteamAchievementTracker.OnTutorialCompleted(world);
                break;
        }
    }

    /// <summary>
    /// Maps a raw index to a phase label without clamping, so negative values take the first label
    /// and values past the end take the last. The track parameter defaults to Basic, and any track
    /// other than the two advanced ones uses the basic table.
    /// </summary>
    public static string GetStepPhase(int stepIndex, TutorialTrack track = TutorialTrack.Basic)
    {
        // Each advanced track splits after index 3: MTF steps 0–3 and ethics steps 0–3 form the
        // first phase, and the remaining steps form the second.
        if (track is TutorialTrack.MtfAdvanced)
            return stepIndex <= 3 ? "MTF 基础" : "MTF 实战";
        if (track is TutorialTrack.EthicsAdvanced)
            return stepIndex <= 3 ? "伦理流程" : "伦理进阶";
        // Arms are tested in order, so each threshold is an inclusive upper bound. Index 4 (the
        // mail area step) is still 认识界面, index 12 (corridor placement) is 经营基础, and indices 18 and
        // 19 fall to 收尾.
        return stepIndex switch
        {
            <= 4 => "认识界面",
            <= 8 => "地图与时间",
            <= 13 => "经营基础",
            <= 17 => "部门面板",
            _ => "收尾",
        };
    }
}
