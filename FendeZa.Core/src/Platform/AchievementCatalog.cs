/*
 * Defines the fixed achievement list. Each entry links a platform API name and a display name to
 * the event kind that triggers it. Some entries are progress achievements with a target value. A
 * separate ordinal set names the achievements that stay locked until the tutorial is done.
 * SteamAchievementTracker reads both when events are reported.
 */
namespace FendeZa.Core.Platform;

public static class AchievementCatalog
{
    /// <summary>
    /// Notify picks entries by Trigger, so a kind unlocks every entry that lists it. Here each kind
    /// appears once.
    /// </summary>
    public static IReadOnlyList<AchievementDefinition> All { get; } =
    [
        new() { ApiName = "ACH_CONTAIN_FIRST",       DisplayName = "首次收容",         Trigger = AchievementEventKind.FirstContainment },
        new() { ApiName = "ACH_RENEWAL_M1",          DisplayName = "续约·收容规模",     Trigger = AchievementEventKind.RenewalMilestone1 },
        new() { ApiName = "ACH_RENEWAL_M2",          DisplayName = "续约·零突破纪律",   Trigger = AchievementEventKind.RenewalMilestone2, IsProgress = true, ProgressMax = 30 },
        new() { ApiName = "ACH_RENEWAL_M3",          DisplayName = "续约·伦理清白",     Trigger = AchievementEventKind.RenewalMilestone3 },
        new() { ApiName = "ACH_RENEWAL_COMPLETE",    DisplayName = "多阶段续约完成",    Trigger = AchievementEventKind.RenewalComplete },
        new() { ApiName = "ACH_ZERO_BREACH_60",      DisplayName = "60 日零突破",       Trigger = AchievementEventKind.ZeroBreach60, IsProgress = true, ProgressMax = 60 },
        new() { ApiName = "ACH_ZERO_BREACH_90",      DisplayName = "90 日零突破",       Trigger = AchievementEventKind.ZeroBreach90, IsProgress = true, ProgressMax = 90 },
        new() { ApiName = "ACH_VICTORY",              DisplayName = "站点续约成功",       Trigger = AchievementEventKind.Victory },
        new() { ApiName = "ACH_CONTRACT_CHAIN",       DisplayName = "合同链完成",         Trigger = AchievementEventKind.ContractChainComplete },
        new() { ApiName = "ACH_NUCLEAR_SURVIVOR",     DisplayName = "核后幸存者",         Trigger = AchievementEventKind.NuclearSurvivor },
        new() { ApiName = "ACH_IRON_DISCIPLINE",      DisplayName = "铁律主管",           Trigger = AchievementEventKind.IronDiscipline },
        new() { ApiName = "ACH_GOC_AVERTED",          DisplayName = "回避 GOC 打击",      Trigger = AchievementEventKind.GocAverted },
        new() { ApiName = "ACH_MTF_RECALL",           DisplayName = "战术召回大师",       Trigger = AchievementEventKind.MtfRecallSuccess, IsProgress = true, ProgressMax = 10 },
        new() { ApiName = "ACH_ETHICS_CLEAN",         DisplayName = "伦理清白纪录",       Trigger = AchievementEventKind.EthicsCleanRun },
        new() { ApiName = "ACH_TUTORIAL_DONE",        DisplayName = "完成基础教程",       Trigger = AchievementEventKind.TutorialComplete },
        new() { ApiName = "ACH_SISTER_TRANSFER",      DisplayName = "姐妹站点押运",       Trigger = AchievementEventKind.SisterSiteTransfer },
        new() { ApiName = "ACH_LOCAL_WARHEAD",        DisplayName = "局部弹头授权",       Trigger = AchievementEventKind.WarheadLocalStrike },
        new() { ApiName = "ACH_DAILY_CHALLENGE",      DisplayName = "每日挑战完成",       Trigger = AchievementEventKind.DailyChallengeComplete },
        new() { ApiName = "ACH_IRONMAN_COMPLETE",     DisplayName = "Ironman 主管",      Trigger = AchievementEventKind.IronmanComplete },
    ];

    /// <summary>
    /// Matching is ordinal, so names must equal the catalog ApiName strings exactly. Entries listed
    /// here are held in PendingUnlocks while the tutorial is unfinished.
    /// </summary>
    public static readonly HashSet<string> TutorialGatedAchievementIds
        = new(StringComparer.Ordinal)
        {
            "ACH_VICTORY",
            "ACH_IRON_DISCIPLINE",
            "ACH_ZERO_BREACH_90",
            "ACH_RENEWAL_COMPLETE",
            "ACH_CONTRACT_CHAIN",
            "ACH_IRONMAN_COMPLETE",
        };
}
