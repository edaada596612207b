/*
 * Runs a hired ethics advisor who stays on site for a fixed number of days. TryRequest checks
 * CanRequest, charges the fee, marks the advisor active with an expiry day and lengthens any
 * running investigation. While the advisor is active, the getters lower research during
 * investigations and add +1 to the censure threshold and the audit bonus. Update acts only on
 * day-boundary minutes: it ends the stay at expiry and starts a cooldown. All of this state lives
 * in world.HrDeep.EthicsAdvisor.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>外聘伦理顾问驻场。</summary>
public static class EthicsAdvisorSystem
{
    public const int HireCost = 18000;
    public const int StayDays = 14;
    public const int CooldownDays = 30;
    public const int InvestigationExtensionDays = 7;
    private const float AdvisorResearchMultiplier = 0.92f;
    private const int MinutesPerGameDay = 1440;
    private const int CassieCooldownMinutes = 12 * 60;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;
        // Only ticks that end exactly on a multiple of 1440 minutes reach the expiry check.
        if (world.GameMinute % MinutesPerGameDay != 0)
            return;
        CheckExpiry(world);
    }

    public static bool CanRequest(GameWorld world)
    {
        if (!EthicsSystem.HasEthicsOffice(world))
            return false;
        if (world.HrDeep.EthicsAdvisor.Active)
            return false;
        // The cooldown day itself still blocks a request: with a cooldown until day 70, requests
        // open on day 71.
        if (world.HrDeep.EthicsAdvisor.CooldownUntilDay >= world.GameDay)
            return false;
        if (world.Balance < HireCost)
            return false;
        // Beyond the office, an idle advisor, a finished cooldown and enough funds, the advisor
        // needs work to do: an active investigation or a pending case that requires a hearing.
        return EthicsSystem.IsUnderInvestigation(world) ||
               EthicsSystem.GetPendingCases(world).Any(c => c.RequiresHearing);
    }

    public static bool TryRequest(GameWorld world)
    {
        if (!CanRequest(world))
            return false;

        world.Balance -= HireCost;
        var ea = world.HrDeep.EthicsAdvisor;
        ea.Active = true;
        ea.SignedDay = world.GameDay;
        // Example: signed on day 10, the advisor leaves when CheckExpiry first runs on day 24 or
        // later.
        ea.ExpiresDay = world.GameDay + StayDays;

        // The 7 matches InvestigationExtensionDays: 7 × 1440 = 10080 minutes are added to the
        // investigation's end.
        if (EthicsSystem.IsUnderInvestigation(world))
            world.EthicsInvestigationUntilMinute += 7 * MinutesPerGameDay;

        world.AddEvent(
            "伦理顾问",
            $"外聘伦理顾问已驻站 {StayDays} 日，调查期延长但训诫幅度降低。",
            GameEventSeverity.Info);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.ethics.advisor.sign.{world.GameMinute}",
            Sender = "伦理委员会",
            Subject = "伦理顾问驻场确认",
            Body =
                $"伦理委员会外聘顾问已抵达 {NarrativeCatalog.FormatSiteReference()}。\n" +
                $"驻站 {StayDays} 游戏日：调查期研究 ×{AdvisorResearchMultiplier:0.00}；" +
                "训诫升级阈值 +1；「质疑权限」审计惩罚再 −1。",
            GameMinute = world.GameMinute,
        });
        Announce(world, "ETH-11", "伦理顾问已驻场。调查程序将延长，训诫幅度下调。");
        return true;
    }

    /// <summary>
    /// Returns 0.92 only while the advisor is active and an investigation is running; otherwise it
    /// returns 1.
    /// </summary>
    public static float GetResearchMultiplier(GameWorld world)
    {
        if (!world.HrDeep.EthicsAdvisor.Active)
            return 1f;
        if (!EthicsSystem.IsUnderInvestigation(world))
            return 1f;
        return AdvisorResearchMultiplier;
    }

    /// <summary>
    /// The bonuses stack: an active advisor plus an unexpired humanitarian committee bias gives 2.
    /// </summary>
    public static int GetCensureThresholdBonus(GameWorld world)
    {
        var bonus = world.HrDeep.EthicsAdvisor.Active ? 1 : 0;
        if (world.EthicsCommitteeFactionBias == EthicsCommitteeFactionBias.Humanitarian &&
            world.GameMinute < world.EthicsCommitteeBiasUntilMinute)
            bonus++;
        return bonus;
    }

    public static int GetChallengeAuthorityAuditBonus(GameWorld world) =>
        world.HrDeep.EthicsAdvisor.Active ? 1 : 0;

    public static string GetStatusLabel(GameWorld world)
    {
        var ea = world.HrDeep.EthicsAdvisor;
        if (ea.Active)
            return $"伦理顾问驻站中（剩余 {Math.Max(0, ea.ExpiresDay - world.GameDay)} 日）";
        // Example: with a cooldown until day 70, day 62 shows 8 days left.
        if (ea.CooldownUntilDay >= 0 && world.GameDay < ea.CooldownUntilDay)
            return $"顾问冷却中（{ea.CooldownUntilDay - world.GameDay} 日后可再申请）";
        return CanRequest(world) ? "可申请伦理顾问驻场" : "暂无伦理顾问";
    }

    private static void CheckExpiry(GameWorld world)
    {
        var ea = world.HrDeep.EthicsAdvisor;
        if (!ea.Active)
            return;
        if (world.GameDay < ea.ExpiresDay)
            return;

        ea.Active = false;
        // The cooldown is counted from the day the expiry is processed, e.g. day 24 + 30 = 54.
        ea.CooldownUntilDay = world.GameDay + CooldownDays;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.ethics.advisor.expire.{world.GameDay}",
            Sender = "伦理委员会",
            Subject = "伦理顾问离站",
            Body = "外聘伦理顾问合同期满，已离站。",
            GameMinute = world.GameMinute,
        });
        Announce(world, "ETH-12", "伦理顾问合同期满，已离站。");
        world.AddEvent("伦理顾问", "外聘伦理顾问已离站。", GameEventSeverity.Info);
    }

    /// <summary>
    /// The lowercased code, such as "eth-11", is passed as the queue key together with a 720-minute
    /// cooldown.
    /// </summary>
    private static void Announce(GameWorld world, string code, string message) =>
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "伦理通告",
            Message = message,
            Priority = CassiePriority.Routine,
            GameMinute = world.GameMinute,
        }, code.ToLowerInvariant(), CassieCooldownMinutes);
}
