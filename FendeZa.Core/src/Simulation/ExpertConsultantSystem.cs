/*
 * Manages an externally hired memetic consultant whose whole state lives in
 * world.HrDeep.Consultant. On each day boundary, Update may post an offer and ends an expired
 * contract. TryAccept charges the fee and activates the consultant for 14 days, and expiry then
 * starts a 30-day cooldown. While the consultant is active, the getters supply a 1.15 research
 * multiplier for SCPs that need a memetic room and a 0.15 casualty reduction, and monthly
 * settlement adds 2 to the audit rating.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class ExpertConsultantSystem
{
    public const int HireCost = 25_000;
    public const int StayDays = 14;
    public const int CooldownDays = 30;
    private const int MinAuditForOffer = 65;
    private const int OfferDayOfMonth = 20;
    private const int MinutesPerGameDay = 1440;
    private const int CassieCooldownMinutes = 720;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;
        // Only a step that ends exactly on a multiple of 1440 runs the daily checks.
        if (world.GameMinute % MinutesPerGameDay != 0)
            return;

        // The offer check runs before expiry. On the day a contract ends it still sees Active and
        // skips, and the new cooldown then blocks later offers.
        TryOfferConsultant(world);
        CheckExpiry(world);
    }

    public static void OnMonthlySettlement(GameWorld world)
    {
        if (!world.HrDeep.Consultant.Active)
            return;
        AuditSystem.AdjustRating(world, +2, "外聘模因顾问协助审查");
    }

    public static float GetMemeticResearchMultiplier(GameWorld world, string scpId)
    {
        if (!world.HrDeep.Consultant.Active)
            return 1f;
        // An unknown SCP id gets no bonus.
        var def = world.ScpRegistry.Get(scpId);
        if (def is null || !def.RequiresMemeticRoom)
            return 1f;
        return 1.15f;
    }

    public static float GetMemeticCasualtyReductionBonus(GameWorld world)
    {
        if (!world.HrDeep.Consultant.Active)
            return 0f;
        return 0.15f;
    }

    public static bool CanAccept(GameWorld world)
    {
        if (!world.HrDeep.Consultant.OfferPending)
            return false;
        if (world.HrDeep.Consultant.Active)
            return false;
        // A balance of exactly 25,000 is enough.
        return world.Balance >= HireCost;
    }

    public static bool TryAccept(GameWorld world)
    {
        if (!CanAccept(world))
            return false;

        // Money is deducted only after every check has passed, so a refusal leaves the state
        // unchanged.
        world.Balance -= HireCost;
        var state = world.HrDeep.Consultant;
        state.OfferPending = false;
        state.Active = true;
        state.SignedDay = world.GameDay;
        // For example, signing on day 40 gives expiry on day 54, and CheckExpiry ends the contract
        // on the first day boundary with GameDay at 54 or later.
        state.ExpiresDay = world.GameDay + StayDays;
        FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Pragmatic, 3);

        world.AddEvent("专家顾问", $"外聘模因顾问已驻站 {StayDays} 日，模因研究加速、伤亡减免提升。");
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.consultant.sign.{world.GameMinute}",
            Sender = "异常研究部",
            Subject = "外聘模因顾问驻站确认",
            Body = $"Dept-Anom 外聘模因顾问已抵达 {NarrativeCatalog.FormatSiteReference()}。" +
                   $"\n驻站期限：{StayDays} 游戏日。" +
                   "\n效果：模因 SCP 观察研究 ×1.15；模因事件伤亡减免 +15%；月结审计 +2。",
            GameMinute = world.GameMinute
        });
        Announce(world, "HR-CNS-01", "外聘模因顾问已驻站。模因研究协议加速生效。");
        return true;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        var c = world.HrDeep.Consultant;
        if (c.Active)
            return $"模因顾问驻站中（剩余 {Math.Max(0, c.ExpiresDay - world.GameDay)} 日）";
        if (c.OfferPending)
            return "模因顾问邀约待确认（人事深化区可申请）";
        // A negative CooldownUntilDay means no cooldown has been set.
        if (c.CooldownUntilDay >= 0 && world.GameDay < c.CooldownUntilDay)
            return $"顾问冷却中（{c.CooldownUntilDay - world.GameDay} 日后可再邀约）";
        return "暂无外聘顾问";
    }

    private static void TryOfferConsultant(GameWorld world)
    {
        var state = world.HrDeep.Consultant;
        if (state.Active || state.OfferPending)
            return;
        if (world.SiteAuditRating < MinAuditForOffer)
            return;
        // Offers can only fall on days 20, 50, 80 and so on, where GameDay % 30 equals 20.
        if (world.GameDay % CooldownDays != OfferDayOfMonth)
            return;
        if (state.CooldownUntilDay >= 0 && world.GameDay < state.CooldownUntilDay)
            return;

        // Stops the same day from producing a second offer.
        if (state.LastOfferDay == world.GameDay)
            return;

        state.OfferPending = true;
        state.LastOfferDay = world.GameDay;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.consultant.offer.{world.GameDay}",
            Sender = "异常研究部",
            Subject = "外聘模因顾问驻站邀约",
            Body = $"Dept-Anom 可向本站派遣外聘模因顾问。" +
                   $"\n费用：¥{HireCost:N0}（一次性）。" +
                   $"\n驻站 {StayDays} 日：模因研究 ×1.15、模因伤亡 −15%、月结审计 +2。" +
                   "\n请在人事面板「人事深化」区确认申请。",
            GameMinute = world.GameMinute
        });
        world.AddEvent("专家顾问", "基金会发出外聘模因顾问驻站邀约。");
    }

    private static void CheckExpiry(GameWorld world)
    {
        var state = world.HrDeep.Consultant;
        if (!state.Active)
            return;
        if (world.GameDay < state.ExpiresDay)
            return;

        state.Active = false;
        // For example, expiring on day 54 sets cooldown until day 84. Day 80 is then blocked, so
        // the next eligible offer day is 110.
        state.CooldownUntilDay = world.GameDay + CooldownDays;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.consultant.expire.{world.GameDay}",
            Sender = "异常研究部",
            Subject = "外聘模因顾问离站",
            Body = "外聘模因顾问合同期满，已离站。模因研究加速与审查协助已终止。",
            GameMinute = world.GameMinute
        });
        Announce(world, "HR-CNS-02", "外聘模因顾问合同期满，已离站。");
        world.AddEvent("专家顾问", "外聘模因顾问已离站。");
    }

    /// <summary>
    /// The cooldown key is the lower-cased code, so each announcement code has its own 720-minute
    /// cooldown.
    /// </summary>
    private static void Announce(GameWorld world, string code, string message)
    {
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "人事通告",
            Message = message,
            Priority = CassiePriority.Routine,
            GameMinute = world.GameMinute
        }, code.ToLowerInvariant(), CassieCooldownMinutes);
    }
}
