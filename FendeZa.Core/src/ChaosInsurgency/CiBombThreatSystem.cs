/*
 * Tracks a single explosive threat in world.CiInsurgency.ActiveBomb. A bomb starts either at 50%
 * after a failed raid or from a once-per-day roll. It is placed at Gate A, else the power relay,
 * else the first admin room. The player assigns a team through TryAssignDefuseTeam. After that,
 * each tick adds defuse progress while the engineer and at least one guard are in the target room.
 * The bomb resolves when it reaches 100 progress or when its 360-minute deadline passes.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.ChaosInsurgency;

/// <summary>设施内爆炸物威胁。</summary>
public static class CiBombThreatSystem
{
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        var bomb = world.CiInsurgency.ActiveBomb;
        if (bomb is null)
        {
            TryRandomTrigger(world);
            return;
        }

        TickDefuse(world, bomb, deltaMinutes);
        // The deadline is checked first, so a tick that reaches both 100 progress and the deadline
        // resolves as a detonation.
        if (world.GameMinute >= bomb.DeadlineMinute)
            ResolveTimeout(world, bomb);
        else if (bomb.DefuseProgress >= 100f)
            ResolveDefused(world, bomb);
    }

    public static void TryTriggerFromRaid(GameWorld world)
    {
        // The raid path skips the pressure and sleeper checks; only an existing bomb blocks it.
        if (world.CiInsurgency.ActiveBomb is not null)
            return;
        if (Random.Shared.NextDouble() >= 0.50)
            return;
        BeginBomb(world);
    }

    private static void TryRandomTrigger(GameWorld world)
    {
        // Rolls only on a tick whose GameMinute is an exact multiple of 1440.
        if (world.GameMinute % (60L * 24L) != 0)
            return;
        if (world.CiInfiltrationPressure <
            DifficultyModifierSystem.GetEffectiveCiThreshold(world, 65f))
            return;
        if (CiHelper.CountSleepers(world) == 0)
            return;
        if (Random.Shared.NextDouble() >=
            0.15f / Ci079ResonanceSystem.GetEventWeightMultiplier(world))
            return;
        BeginBomb(world);
    }

    public static bool TryAssignDefuseTeam(GameWorld world)
    {
        var bomb = world.CiInsurgency.ActiveBomb;
        if (bomb is null)
            return false;

        // Any previous team is cleared first. If no engineer or fewer than 2 guards are found, the
        // bomb is left with no team and makes no progress.
        bomb.AssignedGuardIds.Clear();
        bomb.AssignedEngineerId = null;

        // Picks the least fatigued available staff, excluding evacuated staff and those on
        // mandatory leave.
        var engineer = world.Personnel
            .Where(p => p.Type == PersonnelType.Engineer && !p.Evacuated && !p.OnMandatoryLeave)
            .OrderBy(p => p.Fatigue)
            .FirstOrDefault();
        if (engineer is null)
            return false;

        var guards = world.Personnel
            .Where(p => p.Type == PersonnelType.Security && !p.Evacuated && !p.OnMandatoryLeave)
            .OrderBy(p => p.Fatigue)
            .Take(2)
            .ToList();
        if (guards.Count < 2)
            return false;

        bomb.AssignedEngineerId = engineer.Id;
        foreach (var guard in guards)
            bomb.AssignedGuardIds.Add(guard.Id);

        // The TryAssign results are discarded, so true only means the ids were recorded.
        // TickDefuse checks each tick whether staff are actually in the room.
        _ = StaffAssignmentSystem.TryAssign(world, engineer,
            world.FindStructure(bomb.TargetRoomId), out _);
        foreach (var guard in guards)
            _ = StaffAssignmentSystem.TryAssign(world, guard,
                world.FindStructure(bomb.TargetRoomId), out _);

        world.AddEvent("拆弹部署", "拆弹小组已指派至爆炸物位置。",
            GameEventSeverity.Warning,
            GameEventCategory.Unknown);
        return true;
    }

    private static void BeginBomb(GameWorld world)
    {
        var target = PickTargetRoom(world);
        // With no Gate A, relay or admin room, no bomb is created and no alert is sent.
        if (target is null)
            return;

        world.CiInsurgency.ActiveBomb = new CiBombThreatState
        {
            TargetRoomId = target.InstanceId,
            StartedMinute = world.GameMinute,
            DeadlineMinute = world.GameMinute + 360L
        };

        world.AddEvent("CI 爆炸威胁",
            "检测到设施内爆炸物！须立即派遣工程师与安保协同拆除。",
            GameEventSeverity.Critical,
            GameEventCategory.Unknown);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.ci.bomb.{world.GameMinute}",
            Sender = "内部安保部",
            Subject = "爆炸物威胁 — 立即响应",
            Body = NarrativeCatalog.FormatCiBombMail(6),
            GameMinute = world.GameMinute
        });
        CiHelper.Broadcast(world, "CI-BOMB-01", CassiePriority.Critical,
            "Explosive device detected. Engineer and security defusal team required.");
    }

    private static PlacedStructure? PickTargetRoom(GameWorld world)
    {
        var gateA = CiHelper.FindGateA(world);
        if (gateA is not null)
            return gateA;
        var relay = world.GetAllRooms().FirstOrDefault(r => r.DefinitionId == "room.power.relay");
        if (relay is not null)
            return relay;
        return world.GetAllRooms()
            .FirstOrDefault(r => r.DefinitionId.Contains("admin", StringComparison.OrdinalIgnoreCase));
    }

    private static void TickDefuse(GameWorld world, CiBombThreatState bomb, int deltaMinutes)
    {
        // Progress requires a recorded team, the engineer inside the target room and at least one
        // assigned guard there.
        if (bomb.AssignedEngineerId is null || bomb.AssignedGuardIds.Count < 2)
            return;

        var engineer = world.Personnel.FirstOrDefault(p => p.Id == bomb.AssignedEngineerId!.Value);
        if (engineer is null)
            return;

        var guardsHere = bomb.AssignedGuardIds.Count(id =>
        {
            var g = world.Personnel.FirstOrDefault(p => p.Id == id);
            return g is not null && CiHelper.IsStaffInRoom(world, g, bomb.TargetRoomId);
        });
        if (!CiHelper.IsStaffInRoom(world, engineer, bomb.TargetRoomId) || guardsHere < 1)
            return;

        var rate = 20f;
        if (engineer.Type == PersonnelType.Engineer &&
            engineer.ScientistRank == ScientistRank.Senior)
            rate = 25f;

        // A full team in a powered room needs 5 hours to reach 100 (a senior engineer 4), within
        // the 6-hour deadline. With one guard the rate is 12 per hour; unpowered as well, 6.
        if (guardsHere < 2)
            rate *= 0.6f;

        var target = world.FindStructure(bomb.TargetRoomId);
        if (target is not null && !target.Powered)
            rate *= 0.5f;

        // Capped at 100. For example, a 10-minute tick at 20/h adds about 3.33.
        bomb.DefuseProgress = Math.Min(100f, bomb.DefuseProgress + rate * deltaMinutes / 60f);
    }

    private static void ResolveDefused(GameWorld world, CiBombThreatState bomb)
    {
        world.AddEvent("CI 爆炸威胁", "爆炸物已成功拆除。",
            GameEventSeverity.Info,
            GameEventCategory.Unknown);
        CiHelper.Broadcast(world, "CI-BOMB-OK", CassiePriority.Attention,
            "Explosive device neutralized.");
        world.CiInsurgency.ActiveBomb = null;
    }

    private static void ResolveTimeout(GameWorld world, CiBombThreatState bomb)
    {
        var room = world.FindStructure(bomb.TargetRoomId);
        if (room is not null)
        {
            // The target room loses power and is flagged with breach history before contamination
            // is marked on its floor.
            room.Powered = false;
            room.HadBreachHistory = true;
            ApplyAdjacentPollution(world, room);
        }

        // Next(3) yields 0 to 2 hits. Each hit picks a random non-D-class, non-evacuated staff
        // member independently, so one person can be hit twice. Each hit costs 40 health, and 0
        // health applies a staff death.
        var casualties = Random.Shared.Next(3);
        for (var i = 0; i < casualties; i++)
        {
            var victim = world.Personnel
                .Where(p => p.Type != PersonnelType.DClass && !p.Evacuated)
                .OrderBy(_ => Random.Shared.Next())
                .FirstOrDefault();
            if (victim is null)
                break;
            victim.Health = Math.Max(0f, victim.Health - 40f);
            if (victim.Health <= 0)
                PersonnelVitalsSystem.ApplyStaffDeath(world, victim, "CI 爆炸物");
        }

        // Detonation costs 18 audit rating, compared with no rating change when the bomb is
        // defused.
        AuditSystem.AdjustRating(world, -18, "CI 爆炸物引爆");
        world.AddEvent("CI 爆炸威胁", "爆炸物倒计时归零！设施受损并造成人员伤亡。",
            GameEventSeverity.Critical,
            GameEventCategory.Unknown);
        CiHelper.Broadcast(world, "CI-BOMB-FAIL", CassiePriority.Critical,
            "Explosive device detonated. Structural damage reported.");
        world.CiInsurgency.ActiveBomb = null;
    }

    private static void ApplyAdjacentPollution(GameWorld world, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        SitePollutionSystem.MarkBreachContamination(world, room, floor);
    }
}
