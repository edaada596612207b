/*
 * Tracks SCP-066 acoustic playback windows per containment room and turns them into staff damage,
 * alerts and possible breaches. A playback starts from a completed test or from a once-per-day
 * spontaneous roll. It is stored in world.Scp066Playback under the room's InstanceId string, and
 * GetActive treats an entry as live only before its end minute. Each Update prunes expired
 * entries, rolls for spontaneous playback, then processes every secure, powered, active 066 room,
 * so a playback started earlier in that tick is processed at once. Danger-zone headcounts drive
 * the sustained-exposure alert, malfunction breaches and the breach-risk multipliers.
 */
using System;
using System.Linq;
using FendeZa.Core;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>SCP-066 acoustic device safety behaviors.</summary>
public static class Scp066SafeDistanceSystem
{
    private const string Scp066Id = "scp-066";
    /// <summary>
    /// Danger means within 300 and warning means from 300 up to 450. The damage pass tests the
    /// danger zone with &lt;=, while the headcounts use a strict &lt;.
    /// </summary>
    private const float DangerRadius = 300f;
    private const float WarningRadius = 450f;
    private const float SpontaneousProximity = 280f;
    private const int TestPlaybackMinutes = 30;
    private const int SpontaneousPlaybackMinutes = 20;
    /// <summary>
    /// Three people in the danger zone start the exposure clock; five cause an immediate
    /// malfunction and give the 2.5 risk multiplier.
    /// </summary>
    private const int HighExposureThreshold = 3;
    private const int CriticalExposureThreshold = 5;
    /// <summary>
    /// These are sustained minutes at or above the high-exposure headcount: 5 sends the one-time
    /// critical alert and 10 triggers a malfunction.
    /// </summary>
    private const int HighExposureMinutesForAlert = 5;
    private const int HighExposureMinutesForMalfunction = 10;

    /// <summary>Returns room SCP-066 playback state if currently active.</summary>
    public static Scp066PlaybackState? GetActive(GameWorld world, PlacedStructure room)
    {
        var key = room.InstanceId.ToString();
        if (!world.Scp066Playback.TryGetValue(key, out var state)) return null;
        // An entry whose end minute has passed reads as inactive even before CleanupExpired
        // removes it; an end minute equal to now already counts as ended.
        if (world.GameMinute >= state.PlaybackEndsMinute) return null;
        return state;
    }

    /// <summary>True when SCP-066 is contained and not under construction.</summary>
    public static bool Is066Contained(GameWorld world) =>
        world.GetAllRooms().Any(r => r.AssignedScpId == Scp066Id
            && r.ContainmentStatus == ContainmentStatus.Secure
            && !r.IsUnderConstruction);

    /// <summary>Starts an acoustic playback window (test readout or spontaneous).</summary>
    public static void BeginPlayback(
        GameWorld world,
        PlacedStructure room,
        int durationMinutes,
        Scp066PlaybackReason reason)
    {
        if (room.AssignedScpId != Scp066Id) return;
        var state = new Scp066PlaybackState
        {
            RoomId = room.InstanceId,
            PlaybackEndsMinute = world.GameMinute + durationMinutes,
            Reason = reason
        };
        // This replaces any earlier entry for the room, so counters kept on the old state object
        // are discarded.
        world.Scp066Playback[room.InstanceId.ToString()] = state;
        CassieAlertHelper.Broadcast(world, "ACO-066-01", CassiePriority.Warning,
            "SCP-066 acoustic playback active. Non-essential personnel evacuate beyond 450px.",
            $"aco:066:start:{room.InstanceId}", 240, 5f);
        state.EvacuationAlertSent = true;
        world.AddEvent("066 声学播放", $"SCP-066 开始播放异常音乐（{(reason == Scp066PlaybackReason.Test ? "D 级测试" : "自发")}）。非必要人员须退至 450px 外。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    /// <summary>Per-tick update.</summary>
    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // Expired entries are pruned first so the spontaneous roll and the loop below see only
        // live playback.
        CleanupExpired(world);
        TrySpontaneousPlayback(world, rng);

        // Exposure is sampled every tick so HighExposureMinutes counts minutes; damage is applied
        // only on whole-hour minutes inside ProcessPlaybackMinute.

        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != Scp066Id) continue;
            if (room.ContainmentStatus != ContainmentStatus.Secure) continue;
            // Unpowered rooms are skipped here; an active playback in an unpowered room becomes a
            // malfunction only at the day-boundary check in TrySpontaneousPlayback.
            if (!room.Powered) continue;
            var state = GetActive(world, room);
            if (state == null) continue;
            ProcessPlaybackMinute(world, room, state, deltaMinutes);
        }
    }

    /// <summary>Breach risk multiplier for a 066 device room.</summary>
    public static float GetBreachRiskMultiplier(GameWorld world, PlacedStructure room)
    {
        if (room.AssignedScpId != Scp066Id) return 1f;
        var active = GetActive(world, room);
        if (active == null) return 1f;
        // A large crowd outranks sustained exposure: with five in the danger zone the result is
        // 2.5 whatever HighExposureMinutes holds.
        if (CountPersonnelInDangerZone(world, room) >= CriticalExposureThreshold) return 2.5f;
        if (active.HighExposureMinutes >= HighExposureMinutesForMalfunction) return 1.8f;
        return 1f;
    }

    /// <summary>Breach risk multiplier by SCP id (includes unplaced cell fallback).</summary>
    public static float GetBreachRiskMultiplier(GameWorld world, string scpId)
    {
        if (scpId != Scp066Id) return 1f;
        // This takes the first room with the id whatever its containment status; with no such room
        // the multiplier stays 1.
        var room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == scpId);
        return room is null ? 1f : GetBreachRiskMultiplier(world, room);
    }

    public static int CountPersonnelInDangerZone(GameWorld world, PlacedStructure room) =>
        CountPersonnelWithin(world, room, DangerRadius);

    public static int CountPersonnelInWarningZone(GameWorld world, PlacedStructure room) =>
        CountPersonnelWithin(world, room, WarningRadius);

    /// <summary>Human-readable status for Ops panel.</summary>
    public static string GetSafeDistanceStatusLabel(GameWorld world, PlacedStructure room)
    {
        if (room.AssignedScpId != Scp066Id) return "";
        var active = GetActive(world, room);
        if (active == null)
            return "未播放 · 建议退距 ≥450px";
        // Integer division by 60 reports whole hours, truncated: 30 minutes remaining shows 0 and
        // 90 shows 1.
        var minutesLeft = Math.Max(0, (int)((active.PlaybackEndsMinute - world.GameMinute) / 60));
        var inDanger = CountPersonnelInDangerZone(world, room);
        var inWarning = CountPersonnelInWarningZone(world, room);
        return $"播放中 · 剩余 {minutesLeft} 小时 · 危险区 {inDanger} 人 · 警戒区 {inWarning} 人 · 退距 ≥450px";
    }

    /// <summary>Damage multiplier including 066 and acoustic dampener effects.</summary>
    public static float GetDamageMultiplier(GameWorld world, PlacedStructure room, StaffMember person)
    {
        // The factors multiply and are all positive, so the result stays above zero. For example,
        // all measures active, no dampener coverage and standing in a damped corridor gives 0.7 ×
        // 1.4 × 0.4 = 0.392.
        var mult = 1f;
        var floor = world.GetStructureFloor(room.InstanceId);

        if (ContainmentMeasureHelper.AreAllMeasuresActive(world, room, Scp066Id))
            mult *= 0.7f; // containment measures reduce device strength

        if (!AcousticDampeningSystem.HasAcousticCoverage(world, room, floor))
            mult *= 1.4f; // no dampener coverage

        if (AcousticDampeningSystem.IsPersonInDampedCorridor(world, floor, person.PosX, person.PosY))
            mult *= 0.4f; // corridor dampening protection

        return mult;
    }

    private static void ProcessPlaybackMinute(GameWorld world, PlacedStructure room, Scp066PlaybackState state, int deltaMinutes)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor)!;
        var center = MapEntityHelper.RoomCenter(map, room);
        var personnelInDanger = 0;

        // The hourly damage pass measures only non-evacuated staff on the room's floor, by
        // straight-line distance to the room centre.
        if (world.GameMinute % 60 == 0L)
        foreach (var person in world.Personnel.Where(p => !p.Evacuated && p.Floor == floor))
        {
            var dist = Distance(person.PosX, person.PosY, center.X, center.Y);
            if (dist > WarningRadius) continue;

            var dmgMult = GetDamageMultiplier(world, room, person);
            if (dist <= DangerRadius)
            {
                personnelInDanger++;
                person.MentalState = Math.Max(0f, person.MentalState - 4f * dmgMult);
                // Health loss is rounded up, so anyone in the danger zone loses at least 1 per
                // hourly pass. With a multiplier of 1.4, mental state drops 5.6 and health drops
                // 2.
                person.Health = Math.Max(0, person.Health - (int)MathF.Ceiling(1f * dmgMult));
            }
            else
            {
                // The warning ring costs mental state only, 1.5 × multiplier, clamped at zero.
                person.MentalState = Math.Max(0f, person.MentalState - 1.5f * dmgMult);
            }
        }

        var exposed = CountPersonnelInDangerZone(world, room);
        state.PeakExposedCount = Math.Max(state.PeakExposedCount, exposed);

        // The exposure clock needs an unbroken run, because one tick below three people resets it
        // to zero. With 1-minute ticks and three people staying, the 5th tick sends the alert and
        // the 10th triggers a malfunction.
        if (exposed >= HighExposureThreshold)
        {
            state.HighExposureMinutes += deltaMinutes;
        }
        else
        {
            state.HighExposureMinutes = 0;
        }

        // CriticalAlertSent limits the broadcast and the -2 rating hit to once per playback state.
        if (exposed >= HighExposureThreshold && state.HighExposureMinutes >= HighExposureMinutesForAlert
            && !state.CriticalAlertSent)
        {
            CassieAlertHelper.Broadcast(world, "ACO-066-02", CassiePriority.Critical,
                "SCP-066 high-decibel exposure. Evacuate containment vicinity immediately.",
                $"aco:066:crit:{room.InstanceId}", 120, 5f);
            state.CriticalAlertSent = true;
            AuditSystem.AdjustRating(world, -2, "SCP-066 播放期人员未退距");
        }

        // && binds tighter than ||, so this fires either after 10 sustained minutes with three or
        // more present, or at once with five or more.
        if (exposed >= HighExposureThreshold && state.HighExposureMinutes >= HighExposureMinutesForMalfunction
            || exposed >= CriticalExposureThreshold)
        {
            TriggerMalfunction(world, room, exposed);
        }
    }

    private static void TriggerMalfunction(GameWorld world, PlacedStructure room, int exposed, string reason = "高分贝暴露")
    {
        // Removing the playback entry first makes the room read as inactive afterwards, so the
        // malfunction does not repeat on later ticks.
        world.Scp066Playback.Remove(room.InstanceId.ToString());
        ScpBreachRouter.TriggerBreach(world, room, Scp066Id,
            $"SCP-066 {reason}事故：{exposed} 名人员在危险区内，装置异常运作。");
        world.AddEvent("066 装置失效", $"SCP-066 {reason}造成大规模听力暴露（峰值 {exposed} 人）。装置失效。",
            GameEventSeverity.Critical, GameEventCategory.Unknown);
        AuditSystem.AdjustRating(world, -4, "SCP-066 装置失效事故");
    }

    private static void TrySpontaneousPlayback(GameWorld world, Random rng)
    {
        // Roll once per game day
        if (world.GameMinute % 1440 != 0L) return;

        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (room.AssignedScpId != Scp066Id) continue;
            if (room.ContainmentStatus != ContainmentStatus.Secure) continue;

            // At this daily check, an active playback in an unpowered room becomes a malfunction,
            // using the current danger-zone headcount.
            if (GetActive(world, room) != null)
            {
                // Power cut during playback
                if (!room.Powered)
                {
                    TriggerMalfunction(world, room, CountPersonnelInDangerZone(world, room), "断电期间播放");
                    continue;
                }
                continue;
            }

            if (!room.Powered) continue;

            var scp = world.ScpRegistry.Get(Scp066Id);
            if (scp == null) continue;

            // Only non-D-class, non-evacuated staff on the same floor within 280 can prompt a
            // spontaneous playback.
            var nearbyPersonnel = world.Personnel.Any(p =>
                !p.Evacuated
                && p.Type != PersonnelType.DClass
                && p.Floor == floor
                && RoomProximityHelper.DistanceToRoom(world, p, room) < SpontaneousProximity);

            if (!nearbyPersonnel) continue;

            var dampMult = AcousticDampeningSystem.GetSonicPerceptionMultiplier(world, room, Scp066Id);
            // A multiplier of 1 gives a 0.003 chance; NextDouble returns values in [0, 1), so a
            // multiplier of 0 rules playback out.
            var chance = 0.003 * dampMult; // ~0.3% per day baseline, scaled by dampening
            if (rng.NextDouble() >= chance) continue;

            BeginPlayback(world, room, SpontaneousPlaybackMinutes, Scp066PlaybackReason.Spontaneous);
            // Returning after the first start allows at most one spontaneous playback per daily
            // roll.
            return;
        }
    }

    private static void CleanupExpired(GameWorld world)
    {
        // Keys are copied into a list before removal so the dictionary is not changed while the
        // query over it is still being enumerated.
        var expired = world.Scp066Playback
            .Where(kv => world.GameMinute >= kv.Value.PlaybackEndsMinute)
            .Select(kv => kv.Key)
            .ToList();
        foreach (var key in expired)
            world.Scp066Playback.Remove(key);
    }

    /// <summary>
    /// This counts non-evacuated staff with no floor filter, using
    /// RoomProximityHelper.DistanceToRoom and a strict &lt;. The damage pass instead uses
    /// floor-filtered room-centre distance, so headcounts and the set of people hurt can differ.
    /// </summary>
    private static int CountPersonnelWithin(GameWorld world, PlacedStructure room, float radius) =>
        world.Personnel.Count(p => !p.Evacuated && RoomProximityHelper.DistanceToRoom(world, p, room) < radius);

    private static float Distance(float ax, float ay, float bx, float by)
    {
        var dx = ax - bx;
        var dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }

    public static void OnTestComplete(GameWorld world, string scpId)
    {
        if (scpId != Scp066Id) return;
        // A test playback lasts 30 minutes and goes to the first secure 066 room; if there is
        // none, nothing happens.
        var room = world.GetAllRooms()
            .FirstOrDefault(r => r.AssignedScpId == Scp066Id && r.ContainmentStatus == ContainmentStatus.Secure);
        if (room == null) return;
        BeginPlayback(world, room, TestPlaybackMinutes, Scp066PlaybackReason.Test);
    }
}
