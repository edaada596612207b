/*
 * Raises a degradation level for each occupied temporary containment room once it has been held
 * too long, and turns that same elapsed time into a breach risk multiplier and a status label.
 * Elapsed time is always measured from 20 minutes before the room's
 * TempContainmentExpiresAtMinute, so Update, GetBreachRiskMultiplier and GetDegradationLabel all
 * agree on the stage a room is in. Update raises TempDegradationLevel, capped at 100, and calls
 * TryWarning to send repeated alerts. ResetForRoom clears only the level and leaves the expiry
 * minute unchanged.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 2026-05-15 临时收容间：滞留过久则威胁持续上升与突破风险升高。
/// </summary>
public static class TempContainmentDegradationSystem
{
    private const int CreepingStartMinutes = 10;
    private const int WarningStartMinutes = 15;
    private const int CriticalStartMinutes = 18;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // A zero or negative step changes nothing, so a paused or repeated tick cannot lower or
        // raise levels.
        if (deltaMinutes <= 0) return;

        foreach (var room in world.GetAllRooms())
        {
            if (!TempContainmentHelper.IsTemporaryContainment(world.RoomRegistry.GetRoom(room.DefinitionId)))
                continue;
            // Empty rooms and rooms with no expiry set are left unchanged, including any level
            // they already hold.
            if (string.IsNullOrEmpty(room.AssignedScpId) || room.TempContainmentExpiresAtMinute <= 0)
                continue;

            // For example, expiry 120 and world minute 112 give elapsed 112 - 100 = 12, which is
            // already in the creeping stage.
            var elapsed = world.GameMinute - (room.TempContainmentExpiresAtMinute - 20);
            if (elapsed < CreepingStartMinutes)
            {
                // Before minute 10 the level is forced back to 0, which also makes
                // GetDegradationLabel return an empty string.
                room.TempDegradationLevel = 0;
                continue;
            }

            // Integer division: a 1-minute step adds 1, a 3-minute step adds 5 and a 6-minute step
            // adds 10.
            var rate = 5 * deltaMinutes / 3; // ~5 points per 3 minutes in degraded state
            room.TempDegradationLevel = Math.Min(100, room.TempDegradationLevel + rate);

            TryWarning(world, room, elapsed);
        }
    }

    public static float GetBreachRiskMultiplier(PlacedStructure room, long gameMinute)
    {
        if (room.TempContainmentExpiresAtMinute <= 0)
            return 1f;
        var elapsed = gameMinute - (room.TempContainmentExpiresAtMinute - 20);
        if (elapsed < CreepingStartMinutes)
            return 1f;
        if (elapsed >= CriticalStartMinutes)
            return 3.0f;
        if (elapsed >= WarningStartMinutes)
            return 2.0f;
        // Linear ramp of 0.15 per minute: elapsed 10 gives 1.0 and 14 gives 1.6, then the value
        // jumps to 2.0 at 15 and 3.0 at 18.
        return 1f + 0.15f * (elapsed - CreepingStartMinutes);
    }

    public static string GetDegradationLabel(PlacedStructure room, long gameMinute)
    {
        if (room.TempDegradationLevel <= 0)
            return string.Empty;
        var elapsed = gameMinute - (room.TempContainmentExpiresAtMinute - 20);
        if (elapsed >= CriticalStartMinutes)
            return $"临时降级临界（{room.TempDegradationLevel}%）— 突破风险 ×3";
        if (elapsed >= WarningStartMinutes)
            return $"临时降级警告（{room.TempDegradationLevel}%）— 须立即转移";
        return $"临时降级（{room.TempDegradationLevel}%）— 威胁缓慢上升";
    }

    public static void ResetForRoom(PlacedStructure room)
    {
        room.TempDegradationLevel = 0;
    }

    private static void TryWarning(GameWorld world, PlacedStructure room, long elapsedMinutes)
    {
        if (elapsedMinutes < WarningStartMinutes) return;

        // Warnings fire only on ticks where elapsed is an exact multiple of 15, such as 15, 30 or
        // 45.
        var mod = elapsedMinutes % 15;
        if (mod != 0) return;

        // The lookup may return null, so the alert and mail fall back to the raw id or a generic
        // word.
        var scp = world.ScpRegistry.Get(room.AssignedScpId);
        CassieAlertHelper.Broadcast(world, "TMP-DEG-01", CassiePriority.Warning,
            $"Temporary containment degradation for {scp?.Name ?? room.AssignedScpId}. Transfer to dedicated cell.",
            $"tmp:deg:{room.InstanceId}");

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.temp.deg.{room.InstanceId}.{world.GameMinute}",
            Sender = "站点安保部",
            Subject = "临时收容降级警告",
            Body = $"{scp?.Name ?? "异常"} 在临时收容间滞留过久，威胁等级持续上升。请立即押送至专用收容单元，否则可能触发突破。",
            GameMinute = world.GameMinute,
        });
        world.AddEvent("临时降级", $"{scp?.Name ?? room.AssignedScpId} 临时收容威胁上升（{room.TempDegradationLevel}%），须限期转移。", GameEventSeverity.Warning);
    }
}
