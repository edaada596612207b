/*
 * Rolls random site events on each simulation step and records them as event-log entries and
 * mails. A static counter of elapsed minutes enables O5 mails after 4320. Threat-level thresholds
 * enable internal-review and foundation-audit rolls. Device faults are spaced at least 1440 game
 * minutes apart, and after day 10 a Chaos Insurgency roll may raise threat, start a lockdown or
 * trigger EMP aftermath. This state is static and shared, so Reset or RestoreState must run when a
 * game starts or loads, and the two getters expose it for saving.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class EventSystem
{
    private const int DeviceFaultMinIntervalMinutes = 1440;
    private const double DeviceFaultChancePerMinute = 0.00015;
    /// <summary>
    /// Adds up the deltaMinutes passed to Update, independent of the game clock; only Reset and
    /// RestoreState set it back.
    /// </summary>
    private static int _tickCounter;
    /// <summary>
    /// A value of -1 means no device fault has happened yet.
    /// </summary>
    private static long _lastDeviceFaultGameMinute = -1;

    public static void Reset()
    {
        _tickCounter = 0;
        _lastDeviceFaultGameMinute = -1;
    }

    public static void RestoreState(int tickCounter, long lastDeviceFaultGameMinute = -1)
    {
        // A negative saved counter is clamped to zero.
        _tickCounter = Math.Max(0, tickCounter);
        _lastDeviceFaultGameMinute = lastDeviceFaultGameMinute;
    }

    public static int GetTickCounter() => _tickCounter;

    public static long GetLastDeviceFaultGameMinute() => _lastDeviceFaultGameMinute;

    public static void Update(GameWorld world, Random rng, int deltaMinutes)
    {
        _tickCounter += deltaMinutes;

        // The chance grows linearly with step length: a 10-minute step gives 0.2, and a step of 50
        // minutes or more always passes.
        if (_tickCounter > 4320 && rng.NextDouble() < 0.02 * deltaMinutes)
        {
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.random.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "O5 议会批示",
                Body = "致 SCP-CN-465 主管：\n\n请加强站点安保巡查，近期全球异常活动频率上升。所有收容规程须严格执行。\n\n此致，\nO5 议会",
                GameMinute = world.GameMinute
            });
            world.AddEvent("新邮件", "收到 O5 议会批示。", GameEventSeverity.Info);
        }

        TryDeviceFaultEvent(world, rng, deltaMinutes);

        // At threat level 5 or higher, each elapsed minute adds 0.008 to the review chance.
        if (world.SiteThreatLevel >= 5 && rng.NextDouble() < 0.008 * deltaMinutes)
        {
            world.AddEvent("内部审查", "内部安保部对重收容区外围设施进行例行审查。", GameEventSeverity.Warning);
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.internalsec.{world.GameMinute}",
                Sender = "内部安保部",
                Subject = "设施安全审查通知",
                Body = "站点 SCP-CN-465 主管：\n\n内部安保部将于本周期内对重收容区外围设施进行例行审查。请确保所有门禁记录与监控日志完整。\n\n内部安保部",
                GameMinute = world.GameMinute
            });
        }

        if (world.SiteThreatLevel >= 7 && rng.NextDouble() < 0.01 * deltaMinutes)
        {
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.audit.{world.GameMinute}",
                Sender = "O5 议会",
                Subject = "O5 议会审查组抵达通知",
                Body = NarrativeCatalog.FormatFoundationAuditMail(),
                GameMinute = world.GameMinute
            });
            AuditSystem.StartFoundationReview(world, 7);
        }

        // The Chaos Insurgency roll only starts after day 10; this is the last block, so returning
        // early skips nothing else.
        if (world.GameDay <= 10)
            return;
        double ciChance = 0.003 * deltaMinutes;
        if (rng.NextDouble() >= ciChance)
            return;

        var securityCount = world.Personnel.Count(p => p.Type == PersonnelType.Security);
        // With the mod active, a successful roll at most logs a perimeter warning, half the time
        // and only with fewer than three security staff. It never changes threat or lockdown.
        if (world.ChaosInsurgencyModActive)
        {
            if (securityCount < 3 && rng.NextDouble() < 0.5)
                world.AddEvent("外围警戒", "安保部队在站点外围驱散疑似混沌分裂者侦察活动。", GameEventSeverity.Warning);
            return;
        }
        // Fewer than three security staff means a threat bonus, a critical event and a lockdown.
        // Both branches then have a 30% chance of EMP aftermath.
        if (securityCount < 3)
        {
            world.SiteThreatBonus += 1;
            world.AddEvent("混沌分裂者渗透", "检测到外部渗透迹象，安保编制不足！", GameEventSeverity.Critical);
            world.Cassie.IsLockdownActive = true;

            if (rng.NextDouble() < 0.3)
                EmpAftermathSystem.TriggerFromCiAttack(world);
        }
        else
        {
            world.AddEvent("安保警报", "疑似混沌分裂者侦察活动，已被安保驱散。", GameEventSeverity.Warning);
            if (rng.NextDouble() < 0.3)
                EmpAftermathSystem.TriggerFromCiAttack(world);
        }
    }

    private static void TryDeviceFaultEvent(GameWorld world, Random rng, int deltaMinutes)
    {
        // Before the first fault, the game minute itself counts as elapsed time, so no fault can
        // occur before minute 1440.
        var minutesSinceLastFault = _lastDeviceFaultGameMinute < 0
            ? world.GameMinute
            : world.GameMinute - _lastDeviceFaultGameMinute;
        if (minutesSinceLastFault < DeviceFaultMinIntervalMinutes)
            return;

        var chance = DeviceFaultChancePerMinute * deltaMinutes;
        if (rng.NextDouble() >= chance)
            return;

        // The fault minute is stored before logging, so the next fault waits at least 1440
        // minutes.
        _lastDeviceFaultGameMinute = world.GameMinute;
        world.AddEvent("设备故障", "复合通道 UPS 已切换备用电源，工程组已收到维护工单。", GameEventSeverity.Warning);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.fault.{world.GameMinute}",
            Sender = "设施工程部",
            Subject = "设施维护工单",
            Body = NarrativeCatalog.FormatDeviceFaultMail(),
            GameMinute = world.GameMinute
        });
    }
}
