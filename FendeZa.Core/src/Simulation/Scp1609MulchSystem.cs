/*
 * Tracks whether SCP-1609's containment room still has its mulch-cover measure and turns a lapse
 * into a breach with a theft alert. Update and TriggerMulchRemoval both go through
 * TriggerTeleportTheft, which sets the shared TheftTriggered latch in world.Scp1609. Update fires
 * only while that latch is clear and the removal lock has expired. OnObjectRecovery clears the
 * latch, re-adds the measure and starts a fresh 30-day lock.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-1609：mulch 覆盖失效 → 异常瞬移 + 库存失窃。</summary>
public static class Scp1609MulchSystem
{
    private const string Scp1609Id = "scp-1609";
    private const string MulchMeasureId = "measure.scp-1609.mulch-cover";
    /// <summary>
    /// Lock length in days. OnObjectRecovery multiplies it by 1440 minutes per day, so the lock is
    /// 43,200 game minutes.
    /// </summary>
    private const long RemovalLockDays = 30;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != Scp1609Id ||
                room.ContainmentStatus != ContainmentStatus.Secure)
                continue;

            var mulch = IsMulchActive(world, room);
            // The flag is written once per matching room, so with more than one secure SCP-1609
            // room it reflects whichever room the loop visits last.
            world.Scp1609.MulchCoverActive = mulch;

            // The TheftTriggered latch keeps a missing cover from firing a new breach on every
            // tick until a recovery resets it.
            if (!mulch && world.GameMinute >= world.Scp1609.MulchRemovalLockUntilMinute &&
                !world.Scp1609.TheftTriggered)
            {
                TriggerTeleportTheft(world, room, "mulch 覆盖措施失效或被移除");
            }
        }
    }

    public static bool Is1609Contained(GameWorld world) =>
        world.GetAllRooms().Any(r =>
            r.AssignedScpId == Scp1609Id && r.ContainmentStatus == ContainmentStatus.Secure &&
            !r.IsUnderConstruction);

    public static bool IsMulchActive(GameWorld world, PlacedStructure room) =>
        room.ActiveMeasureIds.Contains(MulchMeasureId) &&
        ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp1609Id);

    public static void TriggerMulchRemoval(GameWorld world, PlacedStructure room, string reason)
    {
        // Manual removal is refused while the post-recovery lock runs. Unlike Update, this path
        // does not check TheftTriggered.
        if (world.GameMinute < world.Scp1609.MulchRemovalLockUntilMinute)
            return;
        TriggerTeleportTheft(world, room, reason);
    }

    public static void OnObjectRecovery(GameWorld world, PlacedStructure room)
    {
        world.Scp1609.TheftTriggered = false;
        world.Scp1609.MulchCoverActive = true;
        world.Scp1609.MulchRemovalLockUntilMinute = world.GameMinute + RemovalLockDays * 1440;
        if (!room.ActiveMeasureIds.Contains(MulchMeasureId))
            room.ActiveMeasureIds.Add(MulchMeasureId);
        // Recovery also raises a medical inventory-audit discrepancy attributed to internal theft.
        world.Logistics.AuditDiscrepancyActive = true;
        world.Logistics.AuditCategory = InventoryAuditCategory.Medical;
        world.Logistics.AuditCause = InventoryAuditCause.InternalTheft;
        world.AddEvent("1609 复位", "SCP-1609 mulch 覆盖已恢复，须完成库存审计后方可解除措施锁定。");
    }

    public static string GetStatusLabel(GameWorld world, PlacedStructure room)
    {
        if (!IsMulchActive(world, room))
            return "mulch 未覆盖 · 失窃风险极高";
        if (world.Scp1609.MulchRemovalLockUntilMinute > world.GameMinute)
        {
            // Integer division floors the result to whole days. For example, 2,000 minutes left
            // shows 1 day, and anything under 1,440 minutes shows 0 even though the lock is still
            // active.
            var days = (int)((world.Scp1609.MulchRemovalLockUntilMinute - world.GameMinute) / 1440);
            return $"mulch 已覆盖 · 措施锁定 {days} 日";
        }
        return "mulch 已覆盖 · 正常";
    }

    private static void TriggerTeleportTheft(GameWorld world, PlacedStructure room, string reason)
    {
        world.Scp1609.TheftTriggered = true;
        world.Scp1609.MulchCoverActive = false;
        ScpBreachRouter.TriggerBreach(world, room, Scp1609Id,
            $"SCP-1609 {reason}，异常瞬移失窃。");
        Cassie.CassieAlertHelper.Broadcast(world, "OBJ-1609-01", Cassie.CassiePriority.Critical,
            "SCP-1609 mulch cover breach. Asset teleported — theft protocol.", "obj:1609:01", 360);
    }
}
