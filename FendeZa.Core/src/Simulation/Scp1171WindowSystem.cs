/*
 * Twice per in-game day, this checks each powered, non-breached room holding scp-1171. Unless the
 * room has both exterior shield coverage and every containment measure active, it drains nearby
 * staff, may apply acute trauma, and raises an event and a CASSIE alert. Without shield coverage
 * it may also escalate to a breach and a memetic compliance case.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-1171：对面窗内——每半日观察事件；外墙屏蔽失效时升级为模因烈度。
/// </summary>
public static class Scp1171WindowSystem
{
    private const long MinutesPerDay = 1440L;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // MinutesPerDay / 2 is 720, so this runs only on ticks where GameMinute lands exactly on
        // 0, 720, 1440 and so on.
        if (world.GameMinute % (MinutesPerDay / 2) != 0)
        {
            return;
        }

        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (room.AssignedScpId != "scp-1171" || !room.Powered || room.ContainmentStatus == ContainmentStatus.Breach)
            {
                continue;
            }

            var def = world.ScpRegistry.Get("scp-1171");
            if (def == null)
            {
                continue;
            }

            // Missing shield coverage or any single inactive measure lets the room fall through to
            // the effects below.
            if (ExteriorShieldSystem.HasExteriorShieldCoverage(world, room, floor)
                && ContainmentMeasureHelper.AreAllMeasuresActive(world, room, def.Id))
            {
                continue;
            }

            var affected = world.Personnel.Where(p => !p.Evacuated && RoomProximityHelper.DistanceToRoom(world, p, room) < 300f)
                .ToList();
            foreach (var staff in affected)
            {
                // Each event costs 3 mental points, clamped at zero; for example 2 becomes 0.
                staff.MentalState = Math.Max(0f, staff.MentalState - 3f);
                if (rng.NextDouble() < 0.05)
                {
                    TraumaChainSystem.ApplyTrauma(world, staff, "scp-1171", TraumaSeverity.Acute);
                }
            }

            if (affected.Count > 0)
            {
                world.AddEvent(
                    "1171 观察",
                    $"人员报告 SCP-1171「对面窗内」出现不可名状人影。",
                    GameEventSeverity.Warning,
                    GameEventCategory.Unknown);
                CassieAlertHelper.Broadcast(world, "EXT-1171-01", CassiePriority.Attention,
                    "SCP-1171 exterior window observation event. Deploy shielding.", "ext:1171:01", 480);
            }

            // Only missing shield coverage can escalate; a shielded room with inactive measures
            // still hurts staff but never takes this 8% breach roll.
            if (!ExteriorShieldSystem.HasExteriorShieldCoverage(world, room, floor) && rng.NextDouble() < 0.08)
            {
                ScpBreachRouter.TriggerBreach(world, room, def.Id, "SCP-1171 外墙屏蔽失效，模因观察事件升级。");
                EthicsSystem.OpenMemeticComplianceCase(world, "SCP-1171");
            }
        }
    }
}
