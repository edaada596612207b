/*
 * Decides whether a containment room needs two security staff on hand, and tracks one pending
 * check per room in world.ContainmentProcedures.DualAuthPending. A window opens when exactly one
 * guard stands near a Keter room, or when a Serpent's Hand intrusion starts. Update clears a
 * window once two guards are near, and fails it when its end minute passes. A failed window lowers
 * the audit rating and sends a critical CASSIE alert. It then either notifies the theft system or
 * triggers an SCP breach. A guard counts as near only when on the room's floor and less than
 * ProximityRange from the room's centre.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.SerpentsHand;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>Keter 双人门禁核验（系统.md）。</summary>
public static class DualAuthAccessSystem
{
    /// <summary>
    /// Map units from the room centre; staff on another floor never fall inside this range.
    /// </summary>
    private const float ProximityRange = 200f;
    /// <summary>
    /// Both window lengths are added straight to world.GameMinute, so a window lasts that many game
    /// minutes; the longer one applies only when the room has the "dual-auth-safe" measure.
    /// </summary>
    private const int DefaultWindowSeconds = 30;
    private const int ExtendedWindowSeconds = 60;

    /// <summary>
    /// Returns true only for a non-temporary room tagged Containment whose SCP has ObjectClass
    /// exactly "Keter"; an unknown room definition or an unassigned room gives false.
    /// </summary>
    public static bool RequiresDualAuth(GameWorld world, PlacedStructure room, ScpDefinition? scp = null)
    {
        if (TempContainmentHelper.IsTemporaryRoom(room))
        {
            return false;
        }

        var def = world.RoomRegistry.GetRoom(room.DefinitionId);
        if (def == null || !def.Tags.HasFlag(RoomTags.Containment))
        {
            return false;
        }

        // The lookup runs only when the caller passed no scp, so a passed definition overrides the
        // room's own assignment.
        scp ??= string.IsNullOrEmpty(room.AssignedScpId) ? null : world.ScpRegistry.Get(room.AssignedScpId);
        return scp?.ObjectClass == "Keter";
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
        {
            return;
        }

        // Iterates a copy because entries are removed inside the loop, which would break a foreach
        // over the live list.
        foreach (var pending in world.ContainmentProcedures.DualAuthPending.ToList())
        {
            var room = world.FindStructure(pending.RoomId);
            if (room == null)
            {
                world.ContainmentProcedures.DualAuthPending.Remove(pending);
                continue;
            }

            // Two guards satisfy the window silently here; unlike TryConfirmDualAuth, no event is
            // logged.
            if (CountSecurityNear(world, room) >= 2)
            {
                world.ContainmentProcedures.DualAuthPending.Remove(pending);
                continue;
            }

            // Presence is checked before expiry, so a second guard arriving on the final tick
            // still clears the window; at exactly WindowEndsAtMinute the window fails.
            if (world.GameMinute >= pending.WindowEndsAtMinute)
            {
                FailDualAuth(world, room, pending);
                world.ContainmentProcedures.DualAuthPending.Remove(pending);
            }
        }

        // Runs after expired windows are removed, so a room still holding one guard can get a
        // fresh window in the same call.
        ScanForSoloAccess(world);
    }

    /// <summary>
    /// Returns true for rooms that need no dual auth, false for a missing room or fewer than two
    /// guards near; on success every pending entry for the room is dropped.
    /// </summary>
    public static bool TryConfirmDualAuth(GameWorld world, Guid roomId)
    {
        var room = world.FindStructure(roomId);
        if (room == null)
        {
            return false;
        }

        var scp = string.IsNullOrEmpty(room.AssignedScpId) ? null : world.ScpRegistry.Get(room.AssignedScpId);
        if (!RequiresDualAuth(world, room, scp))
        {
            return true;
        }

        if (CountSecurityNear(world, room) < 2)
        {
            return false;
        }

        world.ContainmentProcedures.DualAuthPending.RemoveAll(p => p.RoomId == roomId);
        world.AddEvent("双人核验", (scp?.Name ?? "Keter 单元") + " 双人核验通过，门禁授权生效。", GameEventSeverity.Info, GameEventCategory.Unknown);
        return true;
    }

    /// <summary>SH 入侵且单人低级安保在场时启动补救窗口（系统.md 蛇之手入侵门禁）。</summary>
    public static void BeginSerpentHandIntrusionWindow(GameWorld world, PlacedStructure room, string scpId)
    {
        // Only one pending entry per room: any existing window, whatever its reason, is left
        // unchanged.
        if (world.ContainmentProcedures.DualAuthPending.Any(p => p.RoomId == room.InstanceId))
        {
            return;
        }

        // No guard is recorded, and unlike BeginAccessWindow there is no Keter check or
        // "dual-auth-safe" extension; the window always uses the default length.
        world.ContainmentProcedures.DualAuthPending.Add(new DualAuthPendingEntry
        {
            RoomId = room.InstanceId,
            FirstSecurityId = Guid.Empty,
            WindowEndsAtMinute = world.GameMinute + DefaultWindowSeconds,
            Reason = DualAuthReason.SerpentHandIntrusion,
            ScpId = scpId
        });

        CassieAlertHelper.Broadcast(
            world,
            "SH-ACC-01",
            CassiePriority.Warning,
            "Serpent's Hand operatives detected near containment access. Confirm security presence.",
            $"sh:acc:{room.InstanceId}",
            10,
            holdSeconds: 5f);
    }

    /// <summary>
    /// Opens a window only for a Keter room with no pending entry and exactly one guard near; zero
    /// or two-plus guards leave nothing pending.
    /// </summary>
    public static void BeginAccessWindow(GameWorld world, PlacedStructure room, DualAuthReason reason, string? scpId = null)
    {
        var scp = scpId != null ? world.ScpRegistry.Get(scpId) : null;
        if (!RequiresDualAuth(world, room, scp))
        {
            return;
        }

        if (world.ContainmentProcedures.DualAuthPending.Any(p => p.RoomId == room.InstanceId))
        {
            return;
        }

        var secOnSite = world.Personnel
            .Where(p => p.Type == PersonnelType.Security && !p.Evacuated
                && DistanceToRoom(world, p, room) < ProximityRange)
            .ToList();

        if (secOnSite.Count == 0)
        {
            return;
        }

        if (secOnSite.Count >= 2)
        {
            world.ContainmentProcedures.DualAuthPending.RemoveAll(p => p.RoomId == room.InstanceId);
            return;
        }

        // Example: at minute 1000 a room with the measure gets an end of 1060, otherwise 1030.
        var hasMeasure = room.ActiveMeasureIds.Contains("dual-auth-safe");
        var windowSec = hasMeasure ? ExtendedWindowSeconds : DefaultWindowSeconds;

        world.ContainmentProcedures.DualAuthPending.Add(new DualAuthPendingEntry
        {
            RoomId = room.InstanceId,
            FirstSecurityId = secOnSite[0].Id,
            WindowEndsAtMinute = world.GameMinute + windowSec,
            Reason = reason,
            ScpId = scpId ?? room.AssignedScpId
        });

        CassieAlertHelper.Broadcast(
            world,
            "ACC-KTR-01",
            CassiePriority.Warning,
            "Dual authorization required for Keter containment access. Second security officer confirm.",
            $"acc:ktr:{room.InstanceId}",
            10,
            holdSeconds: 5f);
    }

    public static bool HasPendingDualAuth(GameWorld world, Guid roomId) =>
        world.ContainmentProcedures.DualAuthPending.Any(p => p.RoomId == roomId);

    /// <summary>
    /// Returns an empty string for rooms outside the rule. The countdown is clamped at zero: ending
    /// at 1030 with the clock at 1012 shows 18 minutes.
    /// </summary>
    public static string GetDualAuthStatusLabel(GameWorld world, PlacedStructure room)
    {
        if (!RequiresDualAuth(world, room))
        {
            return "";
        }

        if (HasPendingDualAuth(world, room.InstanceId))
        {
            var p = world.ContainmentProcedures.DualAuthPending.First(x => x.RoomId == room.InstanceId);
            var left = Math.Max(0, p.WindowEndsAtMinute - world.GameMinute);
            return $"双人核验待确认（{left} 分钟超时）";
        }

        if (CountSecurityNear(world, room) < 2)
        {
            return "进入 Keter 单元须两名安保确认";
        }

        return "双人核验就绪";
    }

    /// <summary>
    /// Opens windows for rooms where a single guard is near and nothing is pending; zero or
    /// two-plus guards never trigger one.
    /// </summary>
    private static void ScanForSoloAccess(GameWorld world)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId))
            {
                continue;
            }

            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (!RequiresDualAuth(world, room, scp) || HasPendingDualAuth(world, room.InstanceId))
            {
                continue;
            }

            if (CountSecurityNear(world, room) == 1)
            {
                // RequiresDualAuth returned true only because scp.ObjectClass was read, so scp is
                // non-null here.
                BeginAccessWindow(world, room, DualAuthReason.ManualEntry, scp!.Id);
            }
        }
    }

    /// <summary>
    /// Intrusion windows cost 2 rating points and hand the room to the theft system without a
    /// breach. Other windows cost 3 points and trigger an SCP breach.
    /// </summary>
    private static void FailDualAuth(GameWorld world, PlacedStructure room, DualAuthPendingEntry pending)
    {
        if (pending.Reason == DualAuthReason.SerpentHandIntrusion)
        {
            ShTheftSystem.OnAccessWindowFailed(world, pending.RoomId);
            AuditSystem.AdjustRating(world, -2, "蛇之手门禁核验失败");
            CassieAlertHelper.Broadcast(
                world,
                "SH-ACC-FAIL",
                CassiePriority.Critical,
                "Containment access compromised during Serpent's Hand intrusion.",
                $"sh:acc:fail:{room.InstanceId}",
                DefaultWindowSeconds,
                holdSeconds: 5f);
            return;
        }

        var scpId = pending.ScpId ?? room.AssignedScpId;
        // With no SCP id, a failed window has no effect at all: no rating change, alert or breach.
        if (string.IsNullOrEmpty(scpId))
        {
            return;
        }

        AuditSystem.AdjustRating(world, -3, "Keter 单元双人核验失败");
        CassieAlertHelper.Broadcast(
            world,
            "ACC-KTR-01",
            CassiePriority.Critical,
            "Dual authorization failed. Keter containment breach protocol.",
            $"acc:ktr:fail:{room.InstanceId}",
            DefaultWindowSeconds,
            holdSeconds: 5f);

        var scp = world.ScpRegistry.Get(scpId);
        ScpBreachRouter.TriggerBreach(world, room, scpId, (scp?.Name ?? scpId) + " 因双人核验失败突破收容！");
    }

    /// <summary>
    /// Counts non-evacuated Security staff within range; evacuated guards never help satisfy a
    /// window.
    /// </summary>
    private static int CountSecurityNear(GameWorld world, PlacedStructure room)
    {
        return world.Personnel.Count(p => p.Type == PersonnelType.Security && !p.Evacuated
            && DistanceToRoom(world, p, room) < ProximityRange);
    }

    /// <summary>
    /// Example: a guard at (100, 50) and a room centre at (220, 140) give dx -120, dy -90, so the
    /// distance is 150 and within range.
    /// </summary>
    private static float DistanceToRoom(GameWorld world, StaffMember person, PlacedStructure room)
    {
        var roomFloor = world.GetStructureFloor(room.InstanceId);
        if (person.Floor != roomFloor)
        {
            // Returning MaxValue keeps staff on other floors outside every range comparison.
            return float.MaxValue;
        }

        var map = world.Site.GetMap(roomFloor);
        var center = MapEntityHelper.RoomCenter(map, room);
        var dx = person.PosX - center.X;
        var dy = person.PosY - center.Y;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
