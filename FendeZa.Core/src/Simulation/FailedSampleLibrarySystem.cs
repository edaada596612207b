/*
 * Turns per-tech failed-sample counts in world.FailedSampleLibrary into research modifiers: a
 * capped accident-risk multiplier and a flat speed bonus when a failed tech is restarted. This
 * class never raises the counts itself. OnSampleAdded expects the count to be updated already, and
 * it notifies by mail and CASSIE only when a tech reaches its first sample. Completing the
 * archive-protocol tech zeroes every count, which also drops the speed bonus and the global Keter
 * bonus. After that, the protocol's permanent unlock cuts risk for SCP-linked techs.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>失败样本库：跨周目教训积累与软势能归档。</summary>
public static class FailedSampleLibrarySystem
{
    public const string ArchiveProtocolTechId = "tech.failed.sample.protocol";
    /// <summary>
    /// Each stored sample adds 8% accident risk, up to the stack cap.
    /// </summary>
    private const float PerSampleRiskBonus = 0.08f;
    private const int MaxSampleStacks = 3;
    private const float GlobalKeterRiskBonus = 1.05f;
    private const int GlobalKeterThreshold = 5;
    private const float RestartSpeedMultiplier = 1.12f;
    private const float ArchiveFamilyRiskMultiplier = 0.9f;

    public static int GetSampleCount(GameWorld world, string techId) =>
        world.FailedSampleLibrary.GetValueOrDefault(techId);

    public static int GetTotalSampleCount(GameWorld world) =>
        world.FailedSampleLibrary.Values.Sum();

    public static float GetAccidentRiskMultiplier(GameWorld world, string techId, ResearchThreatTier tier)
    {
        // Samples past 3 add nothing, so samples alone give at most 1.24.
        int samples = Math.Min(GetSampleCount(world, techId), MaxSampleStacks);
        float mult = 1f + PerSampleRiskBonus * samples;
        // The global bonus uses the sum over all techs, so 5 samples spread across several techs
        // still count, but only for Keter-tier or higher research.
        if (GetTotalSampleCount(world) >= GlobalKeterThreshold && tier >= ResearchThreatTier.Keter)
        {
            mult *= GlobalKeterRiskBonus;
        }

        // The archive reduction applies only to techs whose id parses as an SCP node. Example: 2
        // samples, Keter tier, 5 total samples and the protocol unlocked give 1.16 × 1.05 × 0.9 ≈
        // 1.096.
        if (ResearchNodeIds.TryParseScpId(techId, out string scpId)
            && world.UnlockedTechs.Contains(ArchiveProtocolTechId))
        {
            mult *= ArchiveFamilyRiskMultiplier;
        }

        return mult;
    }

    /// <summary>
    /// Any nonzero count gives the full 1.12 speed bonus; it does not stack with more samples.
    /// </summary>
    public static float GetResearchSpeedMultiplier(GameWorld world, string techId) =>
        GetSampleCount(world, techId) > 0 ? RestartSpeedMultiplier : 1f;

    public static bool IsArchiveProtocolVisible(GameWorld world) =>
        !world.UnlockedTechs.Contains(ArchiveProtocolTechId)
        && world.FailedSampleLibrary.Values.Any(c => c >= 2);

    public static void OnSampleAdded(GameWorld world, TechDefinition tech)
    {
        int count = GetSampleCount(world, tech.Id);
        // Only the first sample for a tech notifies, so repeated failures on the same tech stay
        // silent.
        if (count != 1)
        {
            return;
        }

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.failed.sample.{tech.Id}.{world.GameMinute}",
            Sender = "异常研究部",
            Subject = $"失败样本入库 — {tech.Name}",
            Body =
                $"灾难性实验事故已将 {tech.Name} 相关异常样本封存至失败样本库。\n\n" +
                "样本污染将提高该课题事故风险；再次立项时可从失败中汲取经验（研究速度提升）。\n" +
                "累计 ≥2 份样本时可研究「失败样本归档规程」以永久降低同 SCP 家族风险。",
            GameMinute = world.GameMinute
        });

        // The alert key includes the tech id, so each tech has its own key.
        CassieAlertHelper.Broadcast(
            world,
            "RSH-FAIL-01",
            CassiePriority.Warning,
            "Failed sample archived. Research hazard elevated for active project.",
            "rsh:fail:01:" + tech.Id,
            1440,
            5f);
    }

    public static void OnArchiveProtocolCompleted(GameWorld world, TechDefinition tech)
    {
        int cleared = 0;
        // The keys are copied first so that values can be written while the loop runs.
        foreach (string key in world.FailedSampleLibrary.Keys.ToList())
        {
            if (world.FailedSampleLibrary[key] > 0)
            {
                // Entries are zeroed rather than removed, and cleared counts only the entries that
                // were nonzero.
                world.FailedSampleLibrary[key] = 0;
                cleared++;
            }
        }

        world.AddEvent(
            "失败样本归档",
            $"失败样本归档规程已完成，已封存 {cleared} 项污染样本档案；同 SCP 家族课题事故率永久降低。",
            GameEventSeverity.Info,
            GameEventCategory.Research);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.failed.archive.{world.GameMinute}",
            Sender = "异常研究部",
            Subject = "失败样本归档规程 — 已生效",
            Body =
                "归档协议已写入站点 SOP。失败样本库计数已清零；同 SCP 家族课题事故率 ×0.9。",
            GameMinute = world.GameMinute
        });
    }

    /// <summary>
    /// Adds the protocol node behind the tech.research prerequisite at a cost of 6000. It must be
    /// registered before the tech can be researched or unlocked.
    /// </summary>
    public static void RegisterArchiveProtocolNode(TechRegistry registry) =>
        registry.Register(new TechDefinition
        {
            Id = ArchiveProtocolTechId,
            Name = "失败样本归档规程",
            Description = "建立失败样本库 SOP：完成时清零样本计数，同 SCP 家族课题事故率永久 ×0.9。",
            ResearchCost = 6000,
            PrerequisiteId = "tech.research",
            Category = "后勤",
            LayoutColumn = 3,
            LayoutRow = 3
        });
}
