/*
 * Can open an anonymous-tip ethics case and later settles it. Update acts on day-boundary minutes,
 * skips while a tip case is pending, and rolls once per 45-day window at a chance raised by low
 * morale, infiltration pressure or censure. RollOutcome picks a false report, a CI lead or a real
 * violation from percentage bands, and ApplyOutcome applies the matching audit, morale or pressure
 * change or opens a follow-up case. _lastCheckDay is static state shared across worlds and
 * restored by Reset.
 */
using FendeZa.Core.Cassie;

namespace FendeZa.Core.Simulation;

public static class EthicsAnonymousTipSystem
{
    public const int CheckIntervalDays = 45;
    private const float BaseChance = 0.08f;
    private const int MinutesPerDay = 1440;
    private const int CassieCooldownMinutes = 12 * 60;

    /// <summary>
    /// Starting at -45 lets the first check run on day 0, since 0 − (−45) = 45 is not under the
    /// interval.
    /// </summary>
    private static int _lastCheckDay = -45;

    public static void Reset() => _lastCheckDay = -45;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;
        if (world.GameMinute % MinutesPerDay != 0)
            return;
        if (EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.AnonymousTip))
            return;
        // With a last check on day 10, days 11 to 54 skip and day 55 checks. A last-check day
        // later than the current day, for example after switching to an earlier save without
        // Reset, allows a check at once.
        if (world.GameDay >= _lastCheckDay && world.GameDay - _lastCheckDay < CheckIntervalDays)
            return;

        // The day is recorded before the roll, so a failed roll still uses up the whole 45-day
        // window.
        _lastCheckDay = world.GameDay;
        var chance = BaseChance;
        // Example: morale 40 with censure level 1 gives 0.08 + 0.12 + 0.05 = 0.25.
        if (world.SiteMorale < 45f || world.CiInfiltrationPressure >= 40f)
            chance += 0.12f;
        if (world.EthicsCensureLevel >= 1)
            chance += 0.05f;

        if (Random.Shared.NextDouble() >= chance)
            return;

        OpenTipCase(world);
    }

    public static void OpenTipCase(GameWorld world)
    {
        // This guard keeps direct callers to at most one pending tip case, the same rule Update
        // applies.
        if (EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.AnonymousTip))
            return;

        EthicsSystem.OpenAnonymousTipCase(world);
        Announce(world, "ETH-09", "内部匿名举报渠道收到新线索，伦理委员会要求回应。");
    }

    public static AnonymousTipOutcome RollOutcome(GameWorld world)
    {
        // The roll is split into bands: below falseChance is a false report, the next ciChance
        // values are a CI lead, and the rest is a real violation. Example: pressure 50 gives bands
        // 0–19, 20–54 and 55–99; morale 60 with pressure 20 and no mod gives 0–39, 40–49 and
        // 50–99.
        var ciChance = world.CiInfiltrationPressure >= 50 || world.ChaosInsurgencyModActive ? 35 : 10;
        var falseChance = world.SiteMorale >= 55 && world.CiInfiltrationPressure < 30 ? 40 : 20;
        var roll = Random.Shared.Next(100);
        if (roll < falseChance)
            return AnonymousTipOutcome.FalseReport;
        if (roll < falseChance + ciChance)
            return AnonymousTipOutcome.CiLead;
        return AnonymousTipOutcome.RealViolation;
    }

    public static void ApplyOutcome(GameWorld world, AnonymousTipOutcome outcome)
    {
        switch (outcome)
        {
            case AnonymousTipOutcome.FalseReport:
                AuditSystem.AdjustRating(world, -2, "匿名举报误报");
                world.SiteMorale = Math.Max(0f, world.SiteMorale - 1f);
                world.AddEvent("匿名举报", "深入调查未发现实质违规，疑似误报或恶意举报。",
                    Events.GameEventSeverity.Info);
                break;
            case AnonymousTipOutcome.CiLead:
                world.CiInfiltrationPressure = Math.Max(0f, world.CiInfiltrationPressure - 15f);
                world.Mails.Add(new MailMessage
                {
                    Id = $"mail.ethics.tip.ci.{world.GameMinute}",
                    Sender = "伦理委员会",
                    Subject = "内部审查 — 异常通讯线索",
                    Body = "匿名举报经交叉核实，发现疑似混沌分裂者渗透通讯痕迹。\n" +
                           "安保部已启动内部审查，渗透压力下降。",
                    GameMinute = world.GameMinute,
                });
                world.AddEvent("匿名举报", "内部审查发现异常通讯线索，CI 渗透压力下降。",
                    Events.GameEventSeverity.Warning);
                break;
            case AnonymousTipOutcome.RealViolation:
                // Takes only the first follow-up that applies: hidden Marshall Carter debt, then
                // hidden black-market debt, then a D-class casualty report, and otherwise a −3
                // audit penalty.
                if (world.MarshallCarter.HiddenMcdDebt > 0m &&
                    !EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.MarshallCarterTrade))
                    EthicsSystem.OpenMarshallCarterTrade(world);
                else if (world.Logistics.HiddenBlackMarketDebt > 0m &&
                    !EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.BlackMarketProcurement))
                    EthicsSystem.OpenBlackMarketProcurement(world);
                else if (world.DClassLaborEnabled)
                    EthicsSystem.OpenCasualtyReport(world, "匿名线报 D 级");
                else
                    AuditSystem.AdjustRating(world, -3, "匿名举报查实违规");
                world.AddEvent("匿名举报", "调查证实存在规程违规，已启动后续伦理程序。",
                    Events.GameEventSeverity.Warning);
                break;
        }
        // Reached for every outcome value, including any value the switch does not handle.
        Announce(world, "ETH-10", "匿名举报调查已结案。");
    }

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
