/*
 * Turns on-site D-class personnel into research output and handles their monthly turnover. Update
 * pairs D-class with SCP-assigned rooms, at most one worker per room, and adds research for each
 * pair every minute. On an exact month boundary it removes one D-class and passes the loss on to
 * route clearing, the audit rating, an ethics report and the monthly report counter.
 * ReplenishMonthly runs on the same boundary. It checks supply delays and ethics gating, then buys
 * D-class up to a target headcount, but only if the balance covers the whole batch.
 */
using System;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;
/// <summary>D级劳务与测试层：每个 SCP 房间配 1 名 D 级做实验。</summary>
public static class DClassLaborSystem
{
    private const int LaborCostPerTick = 1;
    private const int ResearchBonusPerTick = 15;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (!world.DClassLaborEnabled) return;
        var dOnSite = world.Personnel.Where(p => p.Type == PersonnelType.DClass).ToList();
        if (dOnSite.Count == 0) return;
        int assignedScpRooms = world.GetAllRooms()
            .Count(r => !string.IsNullOrEmpty(r.AssignedScpId));
        if (assignedScpRooms == 0) return;

        // Surplus D-class or surplus rooms add nothing. For example, 10 minutes with 2 workers and
        // a multiplier of 1 gives 10 × 2 × 15 = 300 points, and the int cast truncates any
        // fraction.
        int workers = Math.Min(dOnSite.Count, assignedScpRooms);
        world.ResearchPoints += (int)(deltaMinutes * workers * ResearchBonusPerTick
            * LogisticsSystem.GetDClassResearchMultiplier(world));

        // 43200 minutes is 30 days of 1440 minutes. The loss happens only when a tick lands
        // exactly on that minute, and it takes the first D-class in list order.
        if (world.GameMinute % 43200L == 0 && workers > 0)
        {
            var casualty = dOnSite[0];
            world.Personnel.Remove(casualty);
            EntityPositionSystem.ClearStaffRoute(casualty.Id);
            world.AddEvent("D级损耗", casualty.Name + " 在执行高危测试任务中损耗。",
                GameEventSeverity.Warning, GameEventCategory.Unknown);
            AuditSystem.AdjustRating(world, -8, "D级测试损耗");
            EthicsSystem.OpenCasualtyReport(world, casualty.Name);
            DClassMonthlyReportSystem.RecordCasualty(world);
        }
    }

    public static void ReplenishMonthly(GameWorld world)
    {
        // Minute 0 is excluded so that a fresh game does not replenish at its start.
        if (world.GameMinute <= 0 || world.GameMinute % 43200L != 0) return;
        DClassSourceSystem.ClearReplenishDelayIfExpired(world);
        DClassSourceSystem.OnMonthlyTick(world);
        // When the source channel is delayed, the month is skipped before any purchase or source
        // declaration.
        if (DClassSourceSystem.IsReplenishDelayed(world))
        {
            world.AddEvent("D级供应", "转籍渠道延迟，本月 D 级补充跳过。",
                GameEventSeverity.Warning, GameEventCategory.Unknown);
            return;
        }
        if (DClassSourceSystem.NeedsSourceDeclaration(world))
            DClassSourceSystem.TryOpenSourceDeclarationCase(world);
        int capacity = StaffQuotaSystem.GetHousingCapacity(world, dClassOnly: true);
        int housed = StaffQuotaSystem.GetHousedCount(world, dClassOnly: true);
        int gateBBonus = GateSystem.GetGateBDClassBonus(world);
        // Tops the housed count up to 3 plus the Gate B bonus; e.g. bonus 2 with 1 housed adds 4.
        // This is limited to the spare capacity.
        int toAdd = Math.Max(0, Math.Min(capacity - housed, 3 + gateBBonus - housed));
        if (toAdd == 0 || capacity <= housed) return;
        // Ethics gating stops the purchase and files an expansion check instead, and nothing is
        // charged.
        if (!EthicsSystem.CanAddDClass(world))
        {
            EthicsSystem.RequestDClassExpansionCheck(world);
            return;
        }
        // The base price is 6000 per head below audit rating 50, otherwise 5000, then scaled by
        // the Gate B and source multipliers. For example, 5000 × 1.2 × 1.0 with toAdd 3 costs
        // 18000.
        decimal unit = world.SiteAuditRating < 50 ? 6000 : 5000;
        unit *= GateSystem.GetGateBDClassCostMultiplier(world);
        unit *= DClassSourceSystem.GetReplenishUnitCostMultiplier(world);
        decimal cost = toAdd * unit;
        // The purchase is all-or-nothing: if the balance cannot cover the whole batch, no D-class
        // are added that month.
        if (world.Balance < cost) return;
        world.Balance -= cost;
        for (int i = 0; i < toAdd; i++)
        {
            // Names count up from D-9000 using the current D-class headcount, which grows by one
            // on each pass of the loop.
            int n = 9000 + world.Personnel.Count(p => p.Type == PersonnelType.DClass);
            var staff = new StaffMember
            {
                Name = $"D-{n}",
                Type = PersonnelType.DClass,
                Salary = 0,
            };
            DClassSpecializationSystem.RollOnHire(staff);
            world.Personnel.Add(staff);
            EntityPositionSystem.InitializeSingleStaff(world, staff);
        }
        world.AddEvent("D级补充", $"月度补充 {toAdd} 名 D 级人员，费用 ¥{cost:N0}。",
            GameEventSeverity.Info, GameEventCategory.Unknown);
        if (GateSystem.HasGateB(world) && toAdd > 0)
            world.AddEvent("GATE B", "副入口运抵额外 D 级编制已登记。", GameEventSeverity.Info, GameEventCategory.Unknown);
    }
}
