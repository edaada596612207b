/*
 * Opens a one-time committee-schism case and applies the side the director picks. TryTrigger needs
 * all of these: no earlier resolution, no pending schism case, day 60 or later, censure level 2 or
 * higher, an audit rating below 45, and at least two pending hearing cases. ApplySide ends future
 * triggers and opens a 30-day bias window. The getters return modifiers only while the matching
 * bias is set and that window has not ended.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>伦理委员会分歧事件。</summary>
public static class EthicsCommitteeSchismSystem
{
    public const int BiasDurationDays = 30;
    private const int MinutesPerDay = 1440;
    private const int CassieCooldownMinutes = 12 * 60;

    public static void TryTrigger(GameWorld world)
    {
        if (world.EthicsSchismResolved)
            return;
        if (EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.CommitteeSchism))
            return;
        if (world.GameDay < 60)
            return;
        if (world.EthicsCensureLevel < 2)
            return;
        if (world.SiteAuditRating >= 45)
            return;

        var hearing = EthicsSystem.GetPendingCases(world).Count(c => c.RequiresHearing);
        if (hearing < 2)
            return;

        EthicsSystem.OpenCommitteeSchismCase(world);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "ETH-SCH-01",
            Headline = "伦理紧急通告",
            Message = "伦理委员会内部出现严重分歧，站点主管须选边表态。",
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute,
        }, "eth.schism", CassieCooldownMinutes);
    }

    public static void ApplySide(GameWorld world, EthicsResolution resolution)
    {
        // Set before the switch, so any resolution value, including ones no case handles, stops
        // future triggers.
        world.EthicsSchismResolved = true;
        // 30 × 1440 = 43200 minutes. The window is set even on refusal, where the bias is None, so
        // each getter's faction check decides the effect.
        world.EthicsCommitteeBiasUntilMinute = world.GameMinute + (long)BiasDurationDays * MinutesPerDay;

        switch (resolution)
        {
            case EthicsResolution.SidePragmatist:
                world.EthicsCommitteeFactionBias = EthicsCommitteeFactionBias.Pragmatist;
                AuditSystem.AdjustRating(world, -3, "伦理委员会分裂 — 务实派");
                world.Mails.Add(new MailMessage
                {
                    Id = $"mail.ethics.schism.prag.{world.GameMinute}",
                    Sender = "伦理委员会",
                    Subject = "伦理委员会分裂 — 务实派声明",
                    Body = "你选择了务实派委员立场。" +
                           "未来 30 游戏日内研究伦理批准加速，D 级伦理压力降低，但 O5 对站点审计态度趋严。",
                    GameMinute = world.GameMinute,
                });
                break;
            case EthicsResolution.SideHumanitarian:
                world.EthicsCommitteeFactionBias = EthicsCommitteeFactionBias.Humanitarian;
                world.Mails.Add(new MailMessage
                {
                    Id = $"mail.ethics.schism.hum.{world.GameMinute}",
                    Sender = "伦理委员会",
                    Subject = "伦理委员会分裂 — 人道派声明",
                    Body = "你选择了人道派委员立场。" +
                           "未来 30 游戏日内训诫阈值提高、强制休假保护加强，但伦理对高危研究的否决概率上升。",
                    GameMinute = world.GameMinute,
                });
                break;
            case EthicsResolution.RefuseEngagement:
                world.EthicsCommitteeFactionBias = EthicsCommitteeFactionBias.None;
                AuditSystem.AdjustRating(world, -6, "拒绝回应伦理委员会分裂");
                EthicsSystem.StartInvestigationPublic(world, days: 14);
                world.Mails.Add(new MailMessage
                {
                    Id = $"mail.ethics.schism.refuse.{world.GameMinute}",
                    Sender = "O5 议会",
                    Subject = "O5 议会 — 伦理危机未决",
                    Body = "站点主管拒绝在伦理委员会分裂事件中表态。\n" +
                           "O5 议会对此极为不满，已下令启动 14 日专项调查。",
                    GameMinute = world.GameMinute,
                });
                break;
        }
    }

    public static float GetDClassEthicsPressureMultiplier(GameWorld world)
    {
        if (world.EthicsCommitteeFactionBias != EthicsCommitteeFactionBias.Pragmatist)
            return 1f;
        if (world.GameMinute >= world.EthicsCommitteeBiasUntilMinute)
            return 1f;
        return 0.8f;
    }

    public static float GetResearchApprovalSpeedMultiplier(GameWorld world)
    {
        if (world.EthicsCommitteeFactionBias != EthicsCommitteeFactionBias.Pragmatist)
            return 1f;
        if (world.GameMinute >= world.EthicsCommitteeBiasUntilMinute)
            return 1f;
        return 1.25f;
    }

    /// <summary>
    /// The humanitarian side also raises the censure threshold in EthicsAdvisorSystem and the
    /// auto-leave threshold in EthicsMandatoryLeaveSystem during the same window.
    /// </summary>
    public static float GetPassiveVetoChanceBonus(GameWorld world)
    {
        if (world.EthicsCommitteeFactionBias != EthicsCommitteeFactionBias.Humanitarian)
            return 0f;
        if (world.GameMinute >= world.EthicsCommitteeBiasUntilMinute)
            return 0f;
        return 0.15f;
    }
}
