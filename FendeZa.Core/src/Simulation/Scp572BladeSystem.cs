/*
 * Tracks a single checkout of SCP-572 while it sits in a secure containment room. TryCheckout
 * records a holder and lowers the audit rating. While the blade is checked out, Update rolls once
 * per game day for a stunt that either seriously injures the holder or costs further rating.
 * TryReturn, OnObjectRecovery and TriggerLossBreach clear the checkout through Reset;
 * TriggerLossBreach also harms the holder and starts a breach.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-572 custody checkout and misuse simulation (FUN-212 / FUN-256).
/// </summary>
public static class Scp572BladeSystem
{
    private const string Scp572Id = "scp-572";
    private const SecurityRank MinSecurityRank = SecurityRank.L2;
    private const long MinutesPerDay = 1440;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (!Is572Contained(world))
            return;
        if (!world.Scp572.CheckedOut || world.Scp572.HolderId == null)
            return;

        // The day index is counted from minute 0. It is recorded before the holder lookup, so a
        // day is consumed even if no matching person is found.
        var day = (int)(world.GameMinute / MinutesPerDay);
        if (world.Scp572.LastStuntDay == day)
            return;
        world.Scp572.LastStuntDay = day;

        var holder = world.Personnel.FirstOrDefault(p => p.Id == world.Scp572.HolderId);
        if (holder == null)
            return;

        // 75% of rolls injure: Serious injury, 25 mental state lost (floored at 0) and a move to
        // medical. The other 25% cost 3 rating points instead.
        if (rng.NextDouble() < 0.75)
        {
            holder.Injury = InjuryLevel.Serious;
            holder.MentalState = Math.Max(0, holder.MentalState - 25);
            holder.State = PersonnelState.Medical;
            world.AddEvent(
                "572 stunt",
                $"{holder.Name} 持握 SCP-572 尝试危险 stunt 严重自伤。",
                GameEventSeverity.Critical);
        }
        else
        {
            AuditSystem.AdjustRating(world, -3, "SCP-572 违规 stunt 测试");
            world.AddEvent(
                "572 stunt",
                $"{holder.Name} 持握 SCP-572 进行违规 stunt，幸未重伤。",
                GameEventSeverity.Warning);
        }
    }

    public static bool Is572Contained(GameWorld world) =>
        world.GetAllRooms().Any(r =>
            r.AssignedScpId == Scp572Id
            && r.ContainmentStatus == Build.ContainmentStatus.Secure
            && !r.IsUnderConstruction);

    /// <summary>
    /// Borrowing requires L2+ security and at least one witness (FUN-212 / FUN-256).
    /// </summary>
    public static bool TryCheckout(
        GameWorld world,
        StaffMember borrower,
        StaffMember? witness)
    {
        // Conditions in order: contained, not already out, borrower is security of rank L2 or
        // above, and a non-null security witness. Any failure leaves state unchanged.
        if (!Is572Contained(world))
            return false;
        if (world.Scp572.CheckedOut)
            return false;
        if (borrower.Type != PersonnelType.Security)
            return false;
        if (borrower.SecurityRank < MinSecurityRank)
            return false;
        if (witness == null || witness.Type != PersonnelType.Security)
            return false;

        world.Scp572.CheckedOut = true;
        world.Scp572.HolderId = borrower.Id;
        world.Scp572.HolderName = borrower.Name;
        world.Scp572.CheckoutMinute = world.GameMinute;
        // Every successful checkout costs 8 rating points.
        AuditSystem.AdjustRating(world, -8, "SCP-572  curiosity 借出");
        world.AddEvent(
            "572 登记借出",
            $"{borrower.Name} 在 {witness.Name} 见证下登记借出 SCP-572（纯 curiosity）。",
            GameEventSeverity.Info);
        return true;
    }

    public static bool TryReturn(GameWorld world)
    {
        // Returns false when nothing is checked out; otherwise Reset clears the checkout.
        if (!world.Scp572.CheckedOut)
            return false;
        world.Scp572.Reset();
        world.AddEvent(
            "572 归还",
            "SCP-572 已归还高价值刀库。",
            GameEventSeverity.Info);
        return true;
    }

    public static void TriggerLossBreach(GameWorld world, Build.PlacedStructure room)
    {
        // The holder is looked up before Reset is called, since the lookup reads HolderId.
        var holder = world.Personnel.FirstOrDefault(p => p.Id == world.Scp572.HolderId);
        if (holder != null)
        {
            holder.ViolentEpisode = true;
            holder.MentalState = Math.Max(0, holder.MentalState - 35);
            holder.State = PersonnelState.Medical;
        }

        world.Scp572.Reset();
        // Reset runs before the breach, so the checkout is already cleared when the breach is
        // routed.
        ScpBreachRouter.TriggerBreach(world, room, Scp572Id,
            "SCP-572 血瘾之刃遗失，持握者可能暴力失控。");
        Cassie.CassieAlertHelper.Broadcast(
            world,
            "BLD-572-01",
            Cassie.CassiePriority.Critical,
            "SCP-572 blade breach. Holder may be violent — do not engage.",
            "bld:572:01",
            cooldownMinutes: 480);
    }

    public static string GetStatusLabel(GameWorld world) =>
        world.Scp572.CheckedOut
            ? $"借出 · {world.Scp572.HolderName ?? "未知"}"
            : "库内封存";

    /// <summary>
    /// After mandatory recovery containment, clear checkout so 572 can be returned and re-containmented.
    /// </summary>
    public static void OnObjectRecovery(GameWorld world)
    {
        world.Scp572.Reset();
    }
}
