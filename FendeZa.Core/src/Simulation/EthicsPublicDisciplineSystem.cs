/*
 * Keeps one running count of public disciplines on the world and derives all penalties from it. A
 * censure raises the count, and a disputed case that needs a hearing raises it twice. Recruit
 * penalty grows linearly with the count, while the mission multiplier only drops once the count
 * reaches 3. From 5 onward, each censure may file an archive mail and event, spaced at least 30
 * game days apart.
 */
namespace FendeZa.Core.Simulation;

/// <summary>
/// Public disciplinary record: O5-visible history driving recruit quality cost.
/// </summary>
public static class EthicsPublicDisciplineSystem
{
    public const float RecruitPenaltyPerDiscipline = 0.04f;
    public const float MissionRewardPenalty = 0.95f;

    public static void OnCensureRaised(GameWorld world, EthicsCase? ethicsCase, EthicsResolution resolution)
    {
        world.EthicsPublicDisciplineCount++;

        if (ethicsCase is not null &&
            resolution == EthicsResolution.Dispute &&
            ethicsCase.RequiresHearing)
        {
            // Disputing a hearing-required case counts as a second discipline.
            world.EthicsPublicDisciplineCount++;
        }

        TrySendDisciplineArchiveMail(world);
    }

    /// <summary>
    /// No cap is applied: 5 disciplines give 5 × 0.04 = 0.2, and 30 would give 1.2.
    /// </summary>
    public static float GetRecruitQualityPenalty(GameWorld world) =>
        world.EthicsPublicDisciplineCount * RecruitPenaltyPerDiscipline;

    /// <summary>
    /// A step, not a slope: counts 0–2 keep rewards at 1, and 3 or more give 0.95.
    /// </summary>
    public static float GetMissionRewardMultiplier(GameWorld world) =>
        world.EthicsPublicDisciplineCount >= 3
            ? MissionRewardPenalty
            : 1f;

    public static string GetStatusLabel(GameWorld world)
    {
        // For example, 3 disciplines give 0.12, which prints as 12.
        var recruitPct = (int)Math.Round(GetRecruitQualityPenalty(world) * 100f);
        return world.EthicsPublicDisciplineCount == 0
            ? "公开处分：无"
            : $"公开处分 {world.EthicsPublicDisciplineCount} 次 · 招募 A 档 −{recruitPct}%";
    }

    private static void TrySendDisciplineArchiveMail(GameWorld world)
    {
        if (world.EthicsPublicDisciplineCount < 5)
            return;

        // A negative last-mail day means none has been sent yet. For example, day 40 after a mail
        // on day 15 is only 25 days later, so it is skipped.
        if (world.LastEthicsDisciplineMailDay >= 0 &&
            world.GameDay - world.LastEthicsDisciplineMailDay < 30)
            return;

        world.LastEthicsDisciplineMailDay = world.GameDay;
        // The mail Id is built from the game day, and the 30-day spacing means no two mails share
        // an Id.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.ethics.discipline.archive.{world.GameDay}",
            Sender = "伦理委员会",
            Subject = "站点主管公开处分档案归档",
            Body = $"伦理委员会已将 {world.EthicsPublicDisciplineCount} 次训诫记录纳入 O5 可见档案。" +
                "\n后续招募质量与合同奖励可能受到影响。",
            GameMinute = world.GameMinute,
        });
        world.AddEvent("公开处分", "伦理训诫记录已归档至基金会公开处分档案。", Events.GameEventSeverity.Warning);
    }
}
