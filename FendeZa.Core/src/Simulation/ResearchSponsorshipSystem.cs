/*
 * Runs an internal research sponsorship cycle whose state lives on world.Finance. Update posts an
 * offer on cycle day 15 when audit and state allow it. TryAccept turns the pending offer into an
 * active department and records research points and the unlocked count as KPI baselines.
 * OnBioScpBreach flags listed breaches during a bio contract. EvaluateMonthlyKpi either renews the
 * contract by resetting the baselines or ends it with an audit hit and a 30-day cooldown. The
 * multiplier getters expose the active contract's speed bonus to research code.
 */
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>内部研究赞助：月15日邀约、签约、月结 KPI（ADR-010）。</summary>
public static class ResearchSponsorshipSystem
{
    private const int OfferIntervalDays = 30;
    /// <summary>
    /// Offers fall on days where GameDay % 30 == 15, such as days 15, 45 and 75.
    /// </summary>
    private const int OfferDayOfCycle = 15;
    private const int MinAuditForOffer = 55;
    private const int CooldownDays = 30;
    private const int KpiResearchPointsTarget = 400;
    private const int KpiAuditTarget = 65;
    private const int MinutesPerGameDay = 1440;

    private static readonly string[] BioScpIds = ["scp-008", "scp-610", "scp-409"];

    public static void Update(GameWorld world)
    {
        // Acts only on a tick landing exactly on a day boundary. If the clock steps past the
        // boundary, that day's check does not happen.
        if (world.GameMinute % MinutesPerGameDay != 0)
            return;

        if (world.GameDay % OfferIntervalDays != OfferDayOfCycle)
            return;

        if (world.SiteAuditRating < MinAuditForOffer)
            return;

        if (world.Finance.ActiveSponsorship is not null)
            return;

        if (world.Finance.SponsorshipOfferPending)
            return;

        // A negative cooldown day means no cooldown.
        if (world.Finance.SponsorshipCooldownUntilDay >= 0 && world.GameDay < world.Finance.SponsorshipCooldownUntilDay)
            return;

        // While this flag is set, Update posts no further offers and CanAcceptOffer permits
        // signing.
        world.Finance.SponsorshipOfferPending = true;
        // The body quotes fixed targets, while EvaluateMonthlyKpi and the progress label read
        // theirs from HeadquartersAuditTeamSystem.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.sponsorship.offer.{world.GameDay}",
            Sender = "异常研究部",
            Subject = "基金会内部研究赞助邀约",
            Body = "基金会内部部门向本站发出研究赞助协议邀约：\n"
                   + "· Dept-7 生物研究局 — 生物 SCP 观察 ×1.25，KPI：本月无 008/610/409 突破\n"
                   + "· Dept-ARC 应用物理 — 科技树在研 ×1.20，KPI：解锁 ≥1 节点或累计 ≥400 研究点\n"
                   + "· Dept-Anom 异常材料 — 全站观察 ×1.15，KPI：月结审计 ≥65\n\n"
                   + "请在财政面板「财政深化」区选择签约部门。未达标将终止协议并扣审计。",
            GameMinute = world.GameMinute
        });
        world.AddEvent("研究赞助邀约", "基金会内部部门发出研究赞助协议邀约（财政面板可签约）。", GameEventSeverity.Info);
    }

    public static void OnBioScpBreach(GameWorld world, string scpId)
    {
        // Breaches are recorded only under a bio contract and only for the listed ids, compared
        // case-insensitively. EvaluateMonthlyKpi reads the flag.
        if (world.Finance.ActiveSponsorship != ResearchSponsorshipDepartment.BioResearch)
            return;

        if (!BioScpIds.Contains(scpId, StringComparer.OrdinalIgnoreCase))
            return;

        world.Finance.SponsorshipBioBreachThisMonth = true;
    }

    public static bool CanAcceptOffer(GameWorld world) =>
        world.Finance.SponsorshipOfferPending && world.Finance.ActiveSponsorship is null;

    /// <summary>
    /// Accepts any department while an offer is pending and no contract is active.
    /// </summary>
    public static bool TryAccept(GameWorld world, ResearchSponsorshipDepartment department)
    {
        if (!CanAcceptOffer(world))
            return false;

        world.Finance.SponsorshipOfferPending = false;
        world.Finance.ActiveSponsorship = department;
        world.Finance.SponsorshipSignedDay = world.GameDay;
        // The baselines let the applied physics KPI measure only gains made after signing.
        world.Finance.SponsorshipKpiBaselineResearchPoints = world.ResearchPoints;
        world.Finance.SponsorshipKpiBaselineUnlockedTechs = world.UnlockedTechs.Count;
        world.Finance.SponsorshipBioBreachThisMonth = false;

        world.AddEvent("研究赞助签约", $"已与 {GetDepartmentLabel(department)} 签署研究赞助协议。", GameEventSeverity.Info);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.sponsorship.sign.{world.GameMinute}",
            Sender = "异常研究部",
            Subject = $"研究赞助协议 — {GetDepartmentLabel(department)}",
            Body = $"协议已生效。{GetSpeedLabel(department)}。月度 KPI：{GetKpiLabel(department)}。",
            GameMinute = world.GameMinute
        });
        return true;
    }

    /// <summary>
    /// Does nothing without a contract. The caller decides when a month has ended.
    /// </summary>
    public static void EvaluateMonthlyKpi(GameWorld world)
    {
        if (world.Finance.ActiveSponsorship is null)
            return;

        ResearchSponsorshipDepartment dept = world.Finance.ActiveSponsorship.Value;
        // An unrecognised department counts as a failure and is terminated.
        bool kpiMet = dept switch
        {
            ResearchSponsorshipDepartment.BioResearch => !world.Finance.SponsorshipBioBreachThisMonth,
            ResearchSponsorshipDepartment.AppliedPhysics => EvaluateAppliedPhysicsKpi(world),
            ResearchSponsorshipDepartment.AnomalousMaterials => world.SiteAuditRating >= GetKpiAuditTarget(world),
            _ => false
        };

        if (kpiMet)
        {
            // On a pass, the baselines move to the current values so each month is judged on its
            // own gains. For example, baseline 1000 and current 1450 gives a delta of 450; against
            // a 400 target that passes, and 1450 becomes the new baseline.
            world.Finance.SponsorshipBioBreachThisMonth = false;
            world.Finance.SponsorshipKpiBaselineResearchPoints = world.ResearchPoints;
            world.Finance.SponsorshipKpiBaselineUnlockedTechs = world.UnlockedTechs.Count;
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.sponsorship.kpi.pass.{world.GameDay}",
                Sender = "异常研究部",
                Subject = "研究赞助 KPI 达标",
                Body = $"{GetDepartmentLabel(dept)} 赞助协议本月 KPI 已达标，协议自动续期。",
                GameMinute = world.GameMinute
            });
            return;
        }

        // Any failed KPI ends the contract immediately.
        TerminateSponsorship(world, dept, "月度 KPI 未达标");
    }

    public static float GetTechTreeMultiplier(GameWorld world) =>
        world.Finance.ActiveSponsorship == ResearchSponsorshipDepartment.AppliedPhysics ? 1.2f : 1f;

    /// <summary>
    /// Bio gives 1.25 only for the listed SCPs. Anomalous materials gives 1.15 for every SCP.
    /// Applied physics leaves observation at 1.
    /// </summary>
    public static float GetScpObservationMultiplier(GameWorld world, string scpId)
    {
        if (world.Finance.ActiveSponsorship is null)
            return 1f;

        return world.Finance.ActiveSponsorship.Value switch
        {
            ResearchSponsorshipDepartment.BioResearch when IsBioScp(scpId) => 1.25f,
            ResearchSponsorshipDepartment.AnomalousMaterials => 1.15f,
            _ => 1f
        };
    }

    public static string GetStatusLabel(GameWorld world)
    {
        // A pending offer is reported before cooldown or contract state.
        if (world.Finance.SponsorshipOfferPending)
            return "研究赞助：待选部门（财政面板签约）";

        if (world.Finance.ActiveSponsorship is null)
        {
            if (world.Finance.SponsorshipCooldownUntilDay >= 0 && world.GameDay < world.Finance.SponsorshipCooldownUntilDay)
            {
                // For example, a cooldown until day 70 on day 52 shows 18 days left.
                int remain = world.Finance.SponsorshipCooldownUntilDay - world.GameDay;
                return $"研究赞助：冷却中 · 剩余 {remain} 日";
            }

            return "研究赞助：无活跃协议";
        }

        ResearchSponsorshipDepartment dept = world.Finance.ActiveSponsorship.Value;
        return $"研究赞助 · {GetDepartmentShortLabel(dept)} · {GetSpeedLabel(dept)} · KPI：{GetKpiProgressLabel(world, dept)}";
    }

    /// <summary>
    /// The default arm covers AnomalousMaterials and any other value. The same pattern holds for
    /// the label methods below.
    /// </summary>
    public static string GetDepartmentLabel(ResearchSponsorshipDepartment dept) => dept switch
    {
        ResearchSponsorshipDepartment.BioResearch => "Dept-7 生物研究局",
        ResearchSponsorshipDepartment.AppliedPhysics => "Dept-ARC 应用物理",
        _ => "Dept-Anom 异常材料"
    };

    public static string GetDepartmentShortLabel(ResearchSponsorshipDepartment dept) => dept switch
    {
        ResearchSponsorshipDepartment.BioResearch => "Dept-7",
        ResearchSponsorshipDepartment.AppliedPhysics => "Dept-ARC",
        _ => "Dept-Anom"
    };

    public static string GetSpeedLabel(ResearchSponsorshipDepartment dept) => dept switch
    {
        ResearchSponsorshipDepartment.BioResearch => "生物 SCP 观察 ×1.25",
        ResearchSponsorshipDepartment.AppliedPhysics => "科技树在研 ×1.20",
        _ => "全站观察 ×1.15"
    };

    public static string GetKpiLabel(ResearchSponsorshipDepartment dept) => dept switch
    {
        ResearchSponsorshipDepartment.BioResearch => "本月无 008/610/409 突破",
        ResearchSponsorshipDepartment.AppliedPhysics => "解锁 ≥1 节点或累计 ≥400 研究点",
        _ => "月结审计 ≥65"
    };

    private static string GetKpiProgressLabel(GameWorld world, ResearchSponsorshipDepartment dept) => dept switch
    {
        ResearchSponsorshipDepartment.BioResearch =>
            world.Finance.SponsorshipBioBreachThisMonth ? "008/610/409 已突破 ✗" : "无生物突破 ✓",
        ResearchSponsorshipDepartment.AppliedPhysics =>
            EvaluateAppliedPhysicsKpi(world)
                ? "研究产出达标 ✓"
                : $"进度 {world.ResearchPoints - world.Finance.SponsorshipKpiBaselineResearchPoints}/{GetKpiResearchPointsTarget(world)} 点",
        _ => world.SiteAuditRating >= GetKpiAuditTarget(world)
            ? $"审计 {world.SiteAuditRating} ✓"
            : $"审计 {world.SiteAuditRating}/{GetKpiAuditTarget(world)}"
    };

    private static int GetKpiAuditTarget(GameWorld world) =>
        HeadquartersAuditTeamSystem.GetKpiAuditTarget(world);

    private static int GetKpiResearchPointsTarget(GameWorld world) =>
        HeadquartersAuditTeamSystem.GetKpiResearchPointsTarget(world);

    /// <summary>
    /// Unlocking one node passes regardless of points. Otherwise the point gain since the baseline
    /// must reach the target.
    /// </summary>
    private static bool EvaluateAppliedPhysicsKpi(GameWorld world)
    {
        int researchDeltaPoints = world.ResearchPoints - world.Finance.SponsorshipKpiBaselineResearchPoints;
        int deltaUnlocked = world.UnlockedTechs.Count - world.Finance.SponsorshipKpiBaselineUnlockedTechs;
        return deltaUnlocked >= 1 || researchDeltaPoints >= GetKpiResearchPointsTarget(world);
    }

    private static bool IsBioScp(string scpId) =>
        BioScpIds.Contains(scpId, StringComparer.OrdinalIgnoreCase);

    private static void TerminateSponsorship(GameWorld world, ResearchSponsorshipDepartment dept, string reason)
    {
        world.Finance.ActiveSponsorship = null;
        world.Finance.SponsorshipSignedDay = -1;
        world.Finance.SponsorshipBioBreachThisMonth = false;
        // For example, terminating on day 60 blocks signing until day 90, so the day-75 offer is
        // skipped and the next one comes on day 105.
        world.Finance.SponsorshipCooldownUntilDay = world.GameDay + CooldownDays;

        AuditSystem.AdjustRating(world, -8, "研究赞助 KPI 违约");

        world.AddEvent("研究赞助终止", $"{GetDepartmentLabel(dept)} 协议已终止：{reason}。", GameEventSeverity.Warning);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.sponsorship.kpi.fail.{world.GameDay}",
            Sender = "异常研究部",
            Subject = "研究赞助协议终止",
            Body = $"{GetDepartmentLabel(dept)} 赞助协议因 {reason} 已终止。审计档案已更新。{CooldownDays} 日内不可重新签约。",
            GameMinute = world.GameMinute
        });
    }
}
