/*
 * Keeps a score per director style axis, fed by mission outcomes through RecordDecision, and
 * derives a dominant style after every change. The dominant style picks the label and description
 * text and the weight multiplier used when choosing missions. Update sends a style assessment mail
 * at most about once every thirty game days.
 */
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>管理层风格评测与合同偏见；月度邮件摘要。</summary>
public static class FendeZaReputationSystem
{
    private const int MaxScore = 100;
    private const int MinutesPerGameDay = 1440;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;
        // Passes only when GameMinute is an exact multiple of 43200 (30 × 1440), so a tick that
        // steps over that minute sends nothing.
        if (world.GameMinute % (MinutesPerGameDay * 30L) != 0)
            return;

        TryMonthlyStyleMail(world);
    }

    public static void RecordDecision(GameWorld world, DirectorStyleAxis axis, int weight)
    {
        var scores = world.HrDeep.DirectorStyleScores;
        // A missing axis counts as 0, and the sum is clamped to 0..100: 99 + 3 gives 100, and 1 −
        // 2 gives 0.
        scores[axis] = Math.Clamp(scores.GetValueOrDefault(axis) + weight, 0, MaxScore);
        RecalculateDominant(world);
    }

    public static void OnMissionComplete(GameWorld world, ActiveMission mission, bool success)
    {
        if (success)
        {
            // Success adds 3 to the axis matched by mission type, and unlisted types fall to
            // Bureaucratic.
            var axis = mission.Type switch
            {
                MissionType.SecurityStaff or MissionType.HeadcountGrant
                    => DirectorStyleAxis.Aggressive,
                MissionType.NoBreachDays or MissionType.ObservationCompliance
                    => DirectorStyleAxis.Ethical,
                MissionType.MaintainBalance => DirectorStyleAxis.Pragmatic,
                _ => DirectorStyleAxis.Bureaucratic
            };
            RecordDecision(world, axis, 3);
        }
        else
        {
            // Any failure takes 2 from Bureaucratic, whatever the mission type.
            RecordDecision(world, DirectorStyleAxis.Bureaucratic, -2);
        }
    }

    public static string GetStyleLabel(GameWorld world) =>
        GetAxisLabel(world.HrDeep.DominantDirectorStyle);

    public static string GetStyleDescription(GameWorld world)
    {
        return world.HrDeep.DominantDirectorStyle switch
        {
            DirectorStyleAxis.Ethical => "强调规程与伦理合规，O5 倾向观察/零突破类合同。",
            DirectorStyleAxis.Aggressive => "强调武力与编制扩张，O5 倾向安保/扩编合同。",
            DirectorStyleAxis.Bureaucratic => "强调 KPI 与流程，O5 邮件更表格化。",
            _ => "强调效率与资源调配，O5 倾向财政/收容扩容合同。"
        };
    }

    public static string GetAxisLabel(DirectorStyleAxis axis) => axis switch
    {
        DirectorStyleAxis.Ethical => "伦理型主管",
        DirectorStyleAxis.Aggressive => "强硬型主管",
        DirectorStyleAxis.Bureaucratic => "官僚型主管",
        _ => "务实型主管"
    };

    /// <summary>主管风格对合同遴选权重倍率。</summary>
    public static float GetMissionWeight(GameWorld world, MissionType type)
    {
        // Only a matching style and type pair gives 2.5, 2 or 1.8; every other pair yields 1.
        return world.HrDeep.DominantDirectorStyle switch
        {
            DirectorStyleAxis.Ethical when type is MissionType.NoBreachDays or MissionType.ObservationCompliance => 2.5f,
            DirectorStyleAxis.Aggressive when type is MissionType.SecurityStaff or MissionType.HeadcountGrant => 2.5f,
            DirectorStyleAxis.Pragmatic when type is MissionType.MaintainBalance => 2.5f,
            DirectorStyleAxis.Pragmatic when type is MissionType.ContainScp => 2f,
            DirectorStyleAxis.Bureaucratic when type is MissionType.ResearchTech => 2f,
            DirectorStyleAxis.Bureaucratic when type is MissionType.MaintainBalance => 1.8f,
            _ => 1f
        };
    }

    private static void RecalculateDominant(GameWorld world)
    {
        var scores = world.HrDeep.DirectorStyleScores;
        var max = scores.Values.DefaultIfEmpty(0).Max();
        if (max <= 0)
        {
            world.HrDeep.DominantDirectorStyle = DirectorStyleAxis.Pragmatic;
            return;
        }

        var top = scores.Where(kv => kv.Value == max).Select(kv => kv.Key).ToList();
        world.HrDeep.DominantDirectorStyle =
            top.Contains(DirectorStyleAxis.Pragmatic) ? DirectorStyleAxis.Pragmatic : top[0];
    }

    private static void TryMonthlyStyleMail(GameWorld world)
    {
        // A negative last-mail day means no mail has been sent yet; otherwise at least 30 game
        // days must have passed.
        if (world.HrDeep.LastDirectorStyleMailDay >= 0 &&
            world.GameDay - world.HrDeep.LastDirectorStyleMailDay < 30)
            return;
        // Needs at least 5 points summed across all axes before any assessment is sent.
        if (world.HrDeep.DirectorStyleScores.Values.Sum() < 5)
            return;

        world.HrDeep.LastDirectorStyleMailDay = world.GameDay;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.director.style.{world.GameDay}",
            Sender = "O5 议会",
            Subject = "站点主管风格评估（人事档案摘要）",
            Body = NarrativeCatalog.FormatDirectorStyleAssessment(
                GetStyleLabel(world),
                GetStyleDescription(world)),
            GameMinute = world.GameMinute
        });
    }
}
