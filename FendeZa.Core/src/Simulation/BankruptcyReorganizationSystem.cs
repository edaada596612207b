/*
 * Offers a one-time financial reorganization when the balance falls below -50,000 and lets the
 * player accept or decline it. Update runs on each call: it first clears an expired buffer, then
 * raises the pending offer with a mail and a critical event. TryAccept and TryDecline settle the
 * offer through the shared Finance flags. Accepting starts a 180-day buffer, during which the
 * query methods report a looser bankruptcy threshold and a 0.85 income multiplier. Once an offer
 * is accepted, ReorganizationUsed blocks any further offer. A declined offer leaves Used false, so
 * Update offers again while the balance stays below the threshold.
 */
namespace FendeZa.Core.Simulation;

/// <summary>
/// O5 财政重组拯救（破产布局·补充改动）：破产预警时给出一次性拯救方案，6 个月缓冲期内拨款 -15%。
/// </summary>
public static class BankruptcyReorganizationSystem
{
    private const decimal OfferThreshold = -50_000m;     // 余额低于此值触发方案
    private const decimal GameOverThreshold = -100_000m; // 低于此值未接受方案则破产
    private const decimal BufferGameOverThreshold = -200_000m; // 重组缓冲期内的破产阈值
    private const int BufferDays = 180;                  // 6 个月缓冲
    private const int MinutesPerGameDay = 1440;

    /// <summary>重组缓冲期内拨款修正。</summary>
    public const decimal ReorganizationIncomeMultiplier = 0.85m;

    public static void Update(GameWorld world)
    {
        // Once the game has an outcome nothing here runs, including clearing an expired buffer.
        if (world.Outcome != GameOutcome.Playing)
            return;

        // 缓冲期到期后解除重组状态
        if (world.Finance.ReorganizationActive && world.GameMinute > world.Finance.ReorganizationUntilMinute)
        {
            // The comparison is strict, so the buffer is still active at exactly
            // ReorganizationUntilMinute and ends on the first call after it.
            world.Finance.ReorganizationActive = false;
            world.AddEvent("重组缓冲结束", "6 个月财政重组缓冲期已结束，站点须恢复常规财务纪律。",
                FendeZa.Core.Events.GameEventSeverity.Warning);
        }

        // The expiry check has to come before this return, because Used is always true while a
        // buffer is active and would otherwise skip the clearing.
        if (world.Finance.ReorganizationUsed || world.Finance.ReorganizationOfferPending)
            return;

        // A balance of exactly -50,000 does not trigger the offer; -50,001 does.
        if (world.Balance >= OfferThreshold)
            return;

        // Pending stays set until TryAccept or TryDecline clears it, so one low-balance spell
        // produces one mail. The mail Id carries the current minute, which keeps repeated offers
        // distinct.
        world.Finance.ReorganizationOfferPending = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.reorg.offer.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "财政危机 — 站点重组方案",
            Body = "站点财政濒临破产。O5 议会提供一次性「缩编站点」方案：裁减编制、接受审计处罚，换取 6 个月财政缓冲（期间拨款 -15%）。请在简报面板确认或拒绝。拒绝则按常规破产规程处理。",
            GameMinute = world.GameMinute
        });
        world.AddEvent("破产预警", "财政濒临破产，O5 提供站点重组方案（简报面板可确认）。",
            FendeZa.Core.Events.GameEventSeverity.Critical);
    }

    public static bool CanAccept(GameWorld world)
        => world.Finance.ReorganizationOfferPending && !world.Finance.ReorganizationUsed;

    public static bool CanDecline(GameWorld world)
        => world.Finance.ReorganizationOfferPending;

    public static bool TryAccept(GameWorld world)
    {
        // Accept and decline both require a pending offer; accept additionally refuses once the
        // single reorganization has been used.
        if (!CanAccept(world))
            return false;

        world.Finance.ReorganizationOfferPending = false;
        world.Finance.ReorganizationUsed = true;
        world.Finance.ReorganizationActive = true;
        // The cast to long happens before the multiply: 180 × 1440 = 259,200 minutes, so an
        // acceptance at minute 10,000 runs until minute 269,200.
        world.Finance.ReorganizationUntilMinute = world.GameMinute + (long)BufferDays * MinutesPerGameDay;

        // 一次性裁员缩编（O5 方案核心）
        var staff = world.Personnel
            .Where(p => p.Type != Personnel.PersonnelType.DClass)
            .OrderBy(p => p.Health)
            .Take(2)
            .ToList();
        // The layoff takes the two non-D-class personnel with the lowest Health. It removes fewer
        // if fewer exist, and staff.Count reports the real number in the event text.
        foreach (var p in staff)
            world.Personnel.Remove(p);

        AuditSystem.AdjustRating(world, -10, "站点缩编重组");
        // The threat level rises by one and is capped at 10.
        world.SiteThreatLevel = Math.Min(10, world.SiteThreatLevel + 1);

        world.AddEvent(
            "站点重组",
            $"已接受 O5 缩编方案：裁减 {staff.Count} 人，获得 6 个月财政缓冲。",
            FendeZa.Core.Events.GameEventSeverity.Warning);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.reorg.accept.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "站点重组方案已生效",
            Body = "缩编方案已生效。缓冲期内月拨款 ×0.85，破产阈值临时放宽。请在此窗口内恢复财政健康。",
            GameMinute = world.GameMinute
        });
        return true;
    }

    public static bool TryDecline(GameWorld world)
    {
        if (!CanDecline(world))
            return false;
        // Declining only clears the pending flag and does not mark the reorganization as used.
        world.Finance.ReorganizationOfferPending = false;
        world.AddEvent("重组方案拒绝", "已拒绝 O5 缩编方案，站点须按常规财政纪律运营。",
            FendeZa.Core.Events.GameEventSeverity.Warning);
        return true;
    }

    /// <summary>重组缓冲期内是否阻止破产（阈值放宽至 -200,000）。</summary>
    public static bool ShouldPreventBankruptcy(GameWorld world)
    {
        // Both conditions must hold. During the buffer a balance of -150,000 is protected and
        // -250,000 is not, and outside the buffer this always returns false.
        return world.Finance.ReorganizationActive && world.Balance >= BufferGameOverThreshold;
    }

    /// <summary>当前破产阈值（缓冲期内放宽到 -200,000）。</summary>
    public static decimal GetEffectiveBankruptcyThreshold(GameWorld world)
        => world.Finance.ReorganizationActive ? BufferGameOverThreshold : GameOverThreshold;

    /// <summary>重组缓冲期内拨款乘数 0.85。</summary>
    public static decimal GetIncomeMultiplier(GameWorld world)
        => world.Finance.ReorganizationActive ? ReorganizationIncomeMultiplier : 1m;

    public static string GetStatusLabel(GameWorld world)
    {
        if (world.Finance.ReorganizationOfferPending)
            return "待决：O5 缩编重组方案";
        if (world.Finance.ReorganizationActive)
        {
            // Integer division floors the result to whole days; for example, 3,000 minutes left
            // shows 2. Max keeps the figure at 0 if the deadline has passed before Update clears
            // the flag.
            var remaining = Math.Max(0, (world.Finance.ReorganizationUntilMinute - world.GameMinute) / MinutesPerGameDay);
            return $"重组缓冲中 · 剩余 {remaining} 日 · 拨款 -15%";
        }
        // An empty label means there is neither a pending offer nor an active buffer.
        return "";
    }
}
