/*
 * Turns a critical egg record into a countdown and loose juvenile entities. OnCriticalActivity
 * starts a 72-hour countdown and records, once, the origin room and sector in world.Scp3199Hatch.
 * TickHatchDaily then takes 24 hours off per call, moves the stage from 3 to 5, sends a single
 * alert and rolls at most once per game day to spawn juveniles. UpdateJuvenileBounds removes loose
 * juveniles that have left the recorded sector and recounts the rest. ResetHatchState clears only
 * the per-room fields and leaves the world-wide origin and alert flag as they are.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Hatch stage machine and juvenile spawning when SCP-3199 eggs reach critical activity.
/// </summary>
public static class Scp3199HatchSystem
{
    private const string Scp3199Id = "scp-3199";
    private const string JuvenileId = "scp-3199-juvenile";
    /// <summary>
    /// The cap is compared with world.Scp3199Hatch.ActiveJuvenileCount, which RecountJuveniles sets
    /// from all loose juveniles in the world.
    /// </summary>
    private const int MaxJuvenilesPerSector = 6;
    private const int HatchCountdownHours = 72;

    public static void OnCriticalActivity(GameWorld world, FendeZa.Core.Build.PlacedStructure room, Scp3199EggState state)
    {
        // The countdown is set only when it has run out or was never started, so daily repeat
        // calls do not restart it.
        if (state.HatchCountdownHours <= 0) {
            state.HatchCountdownHours = HatchCountdownHours;
        }

        state.HatchStage = 3;
        // The origin is recorded once, from the first room to go critical, and stays set because
        // nothing here clears it.
        if (world.Scp3199Hatch.OriginRoomId == null) {
            var floor = world.GetStructureFloor(room.InstanceId);
            var map = world.Site.GetMap(floor);
            Vector2F origin = FendeZa.Core.World.MapEntityHelper.RoomCenter(map, room);
            world.Scp3199Hatch.OriginSectorKey = SectorHelper.BuildSectorKey(world, floor, origin.X, origin.Y);
            world.Scp3199Hatch.OriginRoomId = room.InstanceId;
        }
    }

    /// <summary>
    /// Worked sequence from the first critical day: 72 becomes 48, giving stage 4 and the alert;
    /// the next day it becomes 24, giving stage 5; after that it is 0 and stays at stage 5.
    /// </summary>
    public static void TickHatchDaily(GameWorld world, FendeZa.Core.Build.PlacedStructure room, Scp3199EggState state, Random rng)
    {
        if (state.EggActivityPercent < 90) {
            return;
        }

        if (state.HatchCountdownHours > 0) {
            state.HatchCountdownHours = Math.Max(0, state.HatchCountdownHours - 24);
        }

        state.HatchStage = state.HatchCountdownHours switch {
            <= 24 => 5,
            <= 48 => 4,
            _ => 3
        };

        // HatchAlertSent is world-wide and never cleared here, so this broadcast is sent only once
        // per world.
        if (!world.Scp3199Hatch.HatchAlertSent && state.HatchCountdownHours <= 48) {
            CassieAlertHelper.Broadcast(
                world,
                "EGG-3199-02",
                CassiePriority.Critical,
                "SCP-3199 hatching countdown active. Deploy cryo scan immediately.",
                "egg:3199:02",
                cooldownMinutes: 480);
            world.Scp3199Hatch.HatchAlertSent = true;
        }

        // Allows only one spawn roll per game day per record; ResetHatchState sets
        // LastHatchRollDay to -1 so the next day can roll again.
        if (state.LastHatchRollDay == world.GameDay) {
            return;
        }

        state.LastHatchRollDay = world.GameDay;
        // Each daily roll has a 12% chance of spawning while the countdown is running and 35% once
        // it reaches 0.
        double chance = state.HatchCountdownHours <= 0 ? 0.35 : 0.12;
        if (rng.NextDouble() >= chance) {
            return;
        }

        // Next(1, 3) asks for 1 or 2 juveniles, and SpawnJuveniles may create fewer if the cap is
        // reached.
        SpawnJuveniles(world, room, rng, rng.Next(1, 3));
    }

    public static void ResetHatchState(Scp3199EggState state)
    {
        state.HatchCountdownHours = 0;
        state.HatchStage = 0;
        state.LastHatchRollDay = -1;
    }

    public static string GetHatchStageLabel(Scp3199EggState state)
        => state.HatchStage switch {
            0 => "休眠",
            1 => "活跃",
            2 => "临界",
            3 => "孵化倒计时",
            4 => "破壳预警",
            5 => "破壳中",
            _ => $"阶段 {state.HatchStage}"
        };

    public static bool IsJuvenileInOriginSector(GameWorld world, ScpMapEntity entity)
    {
        // With no origin recorded, every juvenile counts as being inside it.
        if (world.Scp3199Hatch.OriginSectorKey == null) {
            return true;
        }

        return SectorHelper.BuildSectorKey(world, entity.Floor, entity.PosX, entity.PosY)
            == world.Scp3199Hatch.OriginSectorKey;
    }

    public static void UpdateJuvenileBounds(GameWorld world)
    {
        if (world.Scp3199Hatch.OriginSectorKey == null) {
            return;
        }

        // The query is copied with ToList so entities can be removed from ScpEntities inside the
        // loop.
        List<ScpMapEntity> stray = world.ScpEntities
            .Where(e => e.IsLoose && e.ScpDefinitionId == JuvenileId)
            .ToList();
        foreach (ScpMapEntity entity in stray) {
            if (!IsJuvenileInOriginSector(world, entity)) {
                entity.IsLoose = false;
                world.ScpEntities.Remove(entity);
                // This decrement is later overwritten by RecountJuveniles, which recomputes the
                // count from the entities that remain.
                world.Scp3199Hatch.ActiveJuvenileCount = Math.Max(0, world.Scp3199Hatch.ActiveJuvenileCount - 1);
            }
        }

        RecountJuveniles(world);
    }

    private static void SpawnJuveniles(GameWorld world, FendeZa.Core.Build.PlacedStructure room, Random rng, int count)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        Vector2F origin = FendeZa.Core.World.MapEntityHelper.RoomCenter(map, room);

        for (int i = 0; i < count; i++) {
            if (world.Scp3199Hatch.ActiveJuvenileCount >= MaxJuvenilesPerSector) {
                break;
            }

            // Places each juvenile at a random angle 24 to 72 units from the room's centre on its
            // floor, aimed back at the centre.
            float angle = (float)(rng.NextDouble() * Math.PI * 2);
            float dist = 24f + (float)rng.NextDouble() * 48f;
            var entity = new ScpMapEntity {
                ScpDefinitionId = JuvenileId,
                PosX = origin.X + MathF.Cos(angle) * dist,
                PosY = origin.Y + MathF.Sin(angle) * dist,
                TargetX = origin.X,
                TargetY = origin.Y,
                Floor = floor,
                IsLoose = true,
                LooseSinceMinute = world.GameMinute,
                ContainmentRoomId = room.InstanceId
            };
            // Chaos is started for each new entity before it is added, and the count rises right
            // away so the cap check sees it on the next pass.
            BreachChaosSystem.BeginEntityChaos(world, entity);
            world.ScpEntities.Add(entity);
            world.Scp3199Hatch.ActiveJuvenileCount++;
        }

        world.AddEvent("3199 孵化", $"SCP-3199 卵孵化 mini-breach：生成 {count} 只幼体（限源 sector）。", GameEventSeverity.Critical);
    }

    /// <summary>
    /// Counts only loose entities with the juvenile id.
    /// </summary>
    private static void RecountJuveniles(GameWorld world)
        => world.Scp3199Hatch.ActiveJuvenileCount = world.ScpEntities.Count(e =>
            e.IsLoose && e.ScpDefinitionId == JuvenileId);
}
