/*
 * Tracks a single scp-127 loan record in world.Scp127. TryCheckout fills the record, Update
 * watches it for an overdue loan, and TryReturn, TriggerLossBreach and OnObjectRecovery clear it
 * through Reset. Update, checkout and the status label first require a secure, finished room
 * assigned to scp-127. The overdue alert, rating penalty and event fire once, and then the site
 * lockdown is set once, with two flags that keep both from repeating until a new checkout.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-127：活体枪——Level 2 授权登记借出；逾期锁定；遗失持枪者收容。
/// </summary>
public static class Scp127CheckoutSystem
{
    private const string Scp127Id = "scp-127";
    /// <summary>
    /// 2880 minutes is 48 in-game hours.
    /// </summary>
    private const long OverdueMinutes = 2880L;
    private const SecurityRank MinSecurityRank = SecurityRank.L2;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // While no secure scp-127 room exists, overdue checks are skipped, but elapsed time still
        // counts from CheckoutMinute.
        if (!Is127Contained(world))
        {
            return;
        }

        var state = world.Scp127;
        if (!state.CheckedOut || state.BorrowerId == null)
        {
            return;
        }

        var elapsed = world.GameMinute - state.CheckoutMinute;
        // For example, a loan checked out at minute 1000 first counts as overdue at minute 3880.
        if (elapsed < OverdueMinutes)
        {
            return;
        }

        if (!state.OverdueAlertSent)
        {
            state.OverdueAlertSent = true;
            CassieAlertHelper.Broadcast(world, "ARM-127-01", CassiePriority.Critical,
                "SCP-127 live firearm overdue. Site lockdown recommended.", "arm:127:01", 720);
            AuditSystem.AdjustRating(world, -5, "SCP-127 活体枪逾期未还");
            world.AddEvent("127 登记逾期", $"SCP-127 借用人 {state.BorrowerName ?? "未知"} 超过 48 小时未归还。",
                GameEventSeverity.Critical, GameEventCategory.Unknown);
        }

        // On the first overdue tick, lockdown is set in the same call as the alert; later ticks
        // stop at this check.
        if (state.LockdownTriggered)
        {
            return;
        }

        state.LockdownTriggered = true;
        world.Cassie.IsLockdownActive = true;
    }

    public static bool Is127Contained(GameWorld world) =>
        world.GetAllRooms().Any(r => r.AssignedScpId == Scp127Id && r.ContainmentStatus == ContainmentStatus.Secure && !r.IsUnderConstruction);

    public static bool TryCheckout(GameWorld world, StaffMember borrower, StaffMember witness)
    {
        if (!Is127Contained(world))
        {
            return false;
        }

        if (world.Scp127.CheckedOut)
        {
            return false;
        }

        if (borrower.Type != PersonnelType.Security)
        {
            return false;
        }

        // Relies on SecurityRank enum ordering, so any rank below L2 is refused.
        if (borrower.SecurityRank < SecurityRank.L2)
        {
            return false;
        }

        if (witness == null || witness.Type != PersonnelType.Security)
        {
            return false;
        }

        world.Scp127.CheckedOut = true;
        world.Scp127.BorrowerId = borrower.Id;
        world.Scp127.BorrowerName = borrower.Name;
        world.Scp127.CheckoutMinute = world.GameMinute;
        // Both flags are cleared so that each new loan gets its own overdue alert and lockdown.
        world.Scp127.OverdueAlertSent = false;
        world.Scp127.LockdownTriggered = false;
        world.AddEvent("127 登记借出", $"{borrower.Name} 在 {witness.Name} 见证下登记借出 SCP-127。",
            GameEventSeverity.Info, GameEventCategory.Unknown);
        return true;
    }

    public static bool TryReturn(GameWorld world)
    {
        if (!world.Scp127.CheckedOut)
        {
            return false;
        }

        world.Scp127.Reset();
        world.AddEvent("127 归还", "SCP-127 已登记归还武装库。", GameEventSeverity.Info, GameEventCategory.Unknown);
        return true;
    }

    public static void TriggerLossBreach(GameWorld world, PlacedStructure room)
    {
        world.Scp127.Reset();
        ScpBreachRouter.TriggerBreach(world, room, Scp127Id, "SCP-127 活体枪遗失，全站武装响应已启动。");
        // Lockdown is forced on whether or not the loan was overdue.
        if (!world.Cassie.IsLockdownActive)
        {
            world.Cassie.IsLockdownActive = true;
        }

        EthicsSystem.OpenResearchOversight(world, Scp127Id, "SCP-127 活体枪遗失");
    }

    public static string GetStatusLabel(GameWorld world)
    {
        if (!Is127Contained(world))
        {
            return "127 未收容";
        }

        if (!world.Scp127.CheckedOut)
        {
            return "在库 · 可登记借出";
        }

        // Whole hours, truncated: 2879 elapsed minutes shows as 47h.
        var hours = (int)((world.GameMinute - world.Scp127.CheckoutMinute) / 60L);
        return $"借出中 · {world.Scp127.BorrowerName} · {hours}h";
    }

    public static void OnObjectRecovery(GameWorld world) => world.Scp127.Reset();
}
