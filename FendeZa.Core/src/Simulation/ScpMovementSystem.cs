/*
 * Drives how anomalies move on the site map, based on each definition's movement kind.
 * UpdatePhases runs each tick: it sets the entity's movement phase, ends an enrage once its
 * deadline passes, and counts down the teleport and hop cooldowns. The movement step then reads
 * that state: ShouldSkipMovement, TrySpecialMovement, GetSpeedMultiplier and ShouldHunt decide
 * whether and how fast the entity moves, and the Clamp methods pull the result back inside a room
 * or a radius. TriggerEnrage, OnLooseAfterBreach and OnVictimKilled are event hooks that change
 * the same phase fields, and they share the world's witness chain with Scp096WitnessChainSystem.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class ScpMovementSystem
{
    /// <summary>
    /// Only used on the free-roaming path of CountObserversNear, where an eligible person must be
    /// strictly closer than this.
    /// </summary>
    private const float ObserverRange = 200f;
    private const float FaceWitnessRange = 300f;
    private const int EnrageDurationMinutes = 30;
    private const float TeleportMinCooldown = 0.4f;
    private const float TeleportMaxCooldown = 0.8f;
    private const float TeleportMinDistance = 40f;
    private const float TeleportMaxDistance = 80f;
    private const float NetworkBoundRadius = 120f;

    /// <summary>
    /// Entities in chem stasis return at once, so their phase stays as it is and their cooldowns
    /// stop counting down.
    /// </summary>
    public static void UpdatePhases(GameWorld world, ScpMapEntity entity, ScpDefinition scp, float deltaSeconds)
    {
        if (entity.IsChemStasis)
            return;

        if (scp.MovementKind == ScpMovementKind.ObservationTeleport)
            Update173Phase(world, entity);

        if (scp.MovementKind == ScpMovementKind.CalmEnrageBreaker)
            Update096Phase(world, entity, scp);

        if (scp.MovementKind == ScpMovementKind.SoundLure)
            UpdateSoundLurePhase(world, entity, scp);

        // TriggerEnrage sets a deadline 30 game minutes ahead, so an enrage at minute 100 ends
        // here at minute 130. This check runs for every movement kind, and the reset matches
        // OnVictimKilled, including clearing the world-wide witness chain.
        if (entity.MovementPhase == ScpMovementPhase.Enraged &&
            entity.EnragedUntilMinute > 0 &&
            world.GameMinute >= entity.EnragedUntilMinute)
        {
            entity.MovementPhase = ScpMovementPhase.Normal;
            entity.EnragedUntilMinute = 0;
            entity.DistressUntilMinute = 0;
            entity.HuntTargetPersonId = null;
            entity.PrimaryWitnessId = null;
            world.Scp096WitnessChain.Clear();
        }

        // Cooldowns are in seconds and can drop below zero. The special-movement checks treat any
        // value at or below zero as ready.
        if (entity.TeleportCooldown > 0)
            entity.TeleportCooldown -= deltaSeconds;
        if (entity.ErraticCooldown > 0)
            entity.ErraticCooldown -= deltaSeconds;
    }

    /// <summary>
    /// The result is a product of factors, so any zero factor stops the entity. That happens for a
    /// Frozen observation teleporter and for a CalmEnrageBreaker in Distress.
    /// </summary>
    public static float GetSpeedMultiplier(GameWorld world, ScpMapEntity entity, ScpDefinition scp)
    {
        var seed = SeedFrom(entity.ScpDefinitionId);
        // The low 16 bits of the name hash spread speed from 0.9 to 1.1. The value is fixed per
        // definition id: 0 gives 0.9, 65535 gives 1.1, and 32767 gives about 1.0.
        var variance = 0.9f + (seed & 0xFFFF) / 65535f * 0.2f;
        var baseMul = entity.IsLoose ? scp.LooseSpeedMultiplier : scp.ContainedSpeedMultiplier;

        var moveMul = scp.MovementKind switch
        {
            ScpMovementKind.CalmEnrageBreaker => entity.MovementPhase switch
            {
                ScpMovementPhase.Enraged => scp.EnragedSpeedMultiplier,
                ScpMovementPhase.Distress => 0f,
                _ => scp.CalmSpeedMultiplier
            },
            ScpMovementKind.ObservationTeleport => entity.MovementPhase == ScpMovementPhase.Frozen ? 0f : 4.0f,
            ScpMovementKind.PredatorySprint => entity.HuntTargetPersonId != null ? 1.35f : 0.85f,
            ScpMovementKind.SoundLure => entity.MovementPhase == ScpMovementPhase.Lurking
                ? scp.LurkSpeedMultiplier
                : entity.HuntTargetPersonId != null ? scp.HuntSpeedMultiplier : scp.LooseSpeedMultiplier,
            ScpMovementKind.Rolling => 1.25f,
            ScpMovementKind.PhasePredator => 0.75f,
            ScpMovementKind.Erratic => 0.85f,
            ScpMovementKind.NetworkBound => 0.6f,
            _ => 1f
        };

        return baseMul * moveMul * variance *
               (entity.IsLoose ? world.HuntCoordinationSpeedBonus : 1f) *
               TemporaryIsolationZoneSystem.GetScpSpeedMultiplier(world, entity) *
               BreachChaosSystem.GetSpeedMultiplier(world, entity) *
               (scp.Id == "scp-939" ? Scp939PackSystem.GetScentSpeedMultiplier(world, entity) : 1f);
    }

    public static bool ShouldSkipMovement(ScpMapEntity entity, ScpDefinition scp)
    {
        if (scp.MovementKind == ScpMovementKind.Stationary)
            return true;
        if (entity.MovementPhase == ScpMovementPhase.Frozen)
            return true;
        if (entity.MovementPhase == ScpMovementPhase.Distress)
            return true;
        return false;
    }

    /// <summary>
    /// Returns true when the position was moved here, in which case the caller should skip normal
    /// pathing for this tick. An Erratic entity whose cooldown has not run out returns false.
    /// </summary>
    public static bool TrySpecialMovement(
        GameWorld world,
        ScpMapEntity entity,
        ScpDefinition scp,
        float deltaSeconds,
        ref SiteFloor floor,
        ref float x,
        ref float y)
    {
        if (scp.MovementKind == ScpMovementKind.ObservationTeleport && entity.MovementPhase != ScpMovementPhase.Frozen)
            return TryObservationTeleport(entity, ref x, ref y);

        if (scp.MovementKind == ScpMovementKind.Erratic && entity.ErraticCooldown <= 0f)
            return TryErraticHop(entity, ref x, ref y);

        return false;
    }

    /// <summary>
    /// The order of checks matters. A CalmEnrageBreaker hunts only while Enraged, whatever its
    /// flags or threat level, and every other kind falls through to the flag and threat level 4+
    /// test.
    /// </summary>
    public static bool ShouldHunt(ScpDefinition scp, ScpMapEntity entity)
    {
        if (scp.MovementKind == ScpMovementKind.CalmEnrageBreaker)
            return entity.MovementPhase == ScpMovementPhase.Enraged;
        if (scp.MovementKind == ScpMovementKind.ObservationTeleport && entity.MovementPhase == ScpMovementPhase.Frozen)
            return false;
        if (scp.MovementKind == ScpMovementKind.Stationary)
            return false;
        return scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.Predatory) ||
               scp.BehaviorFlags.HasFlag(ScpBehaviorFlags.AggressiveEntity) ||
               scp.ThreatLevel >= 4;
    }

    public static bool PhasesThroughClosedDoors(ScpDefinition scp) =>
        scp.PhasesThroughClosedDoors || scp.MovementKind == ScpMovementKind.PhasePredator;

    /// <summary>
    /// Labels come from the phase first. Only in the Normal phase does a CalmEnrageBreaker get its
    /// own label instead of the generic one.
    /// </summary>
    public static string GetPhaseLabel(ScpMapEntity entity, ScpDefinition scp)
    {
        return entity.MovementPhase switch
        {
            ScpMovementPhase.Frozen => "被观察冻结",
            ScpMovementPhase.Enraged => "狂暴追击",
            ScpMovementPhase.Distress => "情绪激化",
            ScpMovementPhase.Lurking => "潜伏",
            _ when scp.MovementKind == ScpMovementKind.CalmEnrageBreaker => "平静",
            _ => "正常"
        };
    }

    public static int CountObserversNear(GameWorld world, ScpMapEntity entity)
    {
        // A contained entity whose room is found uses the room's observation staffing. If the room
        // lookup fails, it falls through to the free-roaming count below.
        if (!entity.IsLoose && entity.ContainmentRoomId is { } containmentRoomId)
        {
            var containmentRoom = world.FindStructure(containmentRoomId);
            if (containmentRoom != null)
                return ObservationStaffSystem.CountObserversForContainment(world, containmentRoom);
        }

        // Only engineers and scientists on the same floor within 200 units count; security and
        // other types never freeze the entity.
        return world.Personnel.Count(p =>
            p.Floor == entity.Floor &&
            (p.Type == PersonnelType.Engineer || p.Type == PersonnelType.Scientist) &&
            Distance(entity.PosX, entity.PosY, p.PosX, p.PosY) < ObserverRange);
    }

    private static void Update173Phase(GameWorld world, ScpMapEntity entity)
    {
        // A single observer is enough to freeze the entity. With none it returns to Normal every
        // tick, so Frozen lasts no longer than the observation.
        entity.MovementPhase = CountObserversNear(world, entity) >= 1
            ? ScpMovementPhase.Frozen
            : ScpMovementPhase.Normal;
    }

    private static void Update096Phase(GameWorld world, ScpMapEntity entity, ScpDefinition scp)
    {
        // Once contained, any distress state and recorded witness are dropped, so a later breach
        // starts from Normal.
        if (!entity.IsLoose)
        {
            entity.MovementPhase = ScpMovementPhase.Normal;
            entity.DistressUntilMinute = 0;
            entity.PrimaryWitnessId = null;
            return;
        }

        // Distress and Enraged are left alone here. They end through the enrage deadline,
        // OnVictimKilled or the witness chain system.
        if (entity.MovementPhase is ScpMovementPhase.Enraged or ScpMovementPhase.Distress)
            return;

        // During a lockdown, the first living person who has not evacuated is used as the witness.
        // This happens even when there is no recorded primary witness.
        if (world.Cassie.IsLockdownActive)
        {
            var target = world.Personnel.FirstOrDefault(p => !p.Evacuated && p.Health > 0);
            if (target != null)
                Scp096WitnessChainSystem.BeginDistress(world, target.Id);
            return;
        }

        if (entity.PrimaryWitnessId is { } targetId)
        {
            var witness = world.Personnel.FirstOrDefault(p => p.Id == targetId && p.Health > 0);
            if (witness != null)
                Scp096WitnessChainSystem.BeginDistress(world, witness.Id);
        }
    }

    private static void UpdateSoundLurePhase(GameWorld world, ScpMapEntity entity, ScpDefinition scp)
    {
        if (!entity.IsLoose)
            return;

        // A loose sound lurer lurks whenever it has no hunt target. GetSpeedMultiplier then
        // switches it to the lurk speed.
        entity.MovementPhase = entity.HuntTargetPersonId != null
            ? ScpMovementPhase.Normal
            : ScpMovementPhase.Lurking;
    }

    /// <summary>
    /// Calling this on an entity that is already Enraged does nothing, so the deadline is not
    /// extended and the target is not replaced. With a null targetId, any existing hunt target and
    /// witness are kept.
    /// </summary>
    public static void TriggerEnrage(GameWorld world, ScpMapEntity entity, ScpDefinition scp, Guid? targetId)
    {
        if (entity.MovementPhase == ScpMovementPhase.Enraged)
            return;

        entity.MovementPhase = ScpMovementPhase.Enraged;
        entity.EnragedUntilMinute = world.GameMinute + EnrageDurationMinutes;
        entity.DistressUntilMinute = 0;
        if (targetId.HasValue)
        {
            var enrageTargetId = targetId.Value;
            entity.HuntTargetPersonId = enrageTargetId;
            entity.PrimaryWitnessId = enrageTargetId;
        }

        world.AddEvent("异常狂暴", $"{scp.Name} 进入狂暴状态，正撕裂路径上的一切阻隔。", GameEventSeverity.Critical, GameEventCategory.Unknown);
    }

    /// <summary>
    /// Only a CalmEnrageBreaker reacts, and only when the breach message contains one of four fixed
    /// keywords, matched by ordinal substring. If no living, non-evacuated person exists, it
    /// enrages at once with no target.
    /// </summary>
    public static void OnLooseAfterBreach(GameWorld world, ScpMapEntity entity, ScpDefinition scp, string message)
    {
        if (scp.MovementKind != ScpMovementKind.CalmEnrageBreaker)
            return;

        if ((message.Contains("人脸", StringComparison.Ordinal) ||
             message.Contains("面部", StringComparison.Ordinal) ||
             message.Contains("泄露", StringComparison.Ordinal) ||
             message.Contains("视线", StringComparison.Ordinal)))
        {
            var witness = world.Personnel.FirstOrDefault(p => !p.Evacuated && p.Health > 0);
            if (witness != null)
                Scp096WitnessChainSystem.BeginDistress(world, witness.Id);
            else
                TriggerEnrage(world, entity, scp, null);
        }
    }

    public static void OnVictimKilled(GameWorld world, ScpMapEntity entity, ScpDefinition scp)
    {
        if (scp.MovementKind != ScpMovementKind.CalmEnrageBreaker)
            return;

        entity.MovementPhase = ScpMovementPhase.Normal;
        entity.EnragedUntilMinute = 0;
        entity.DistressUntilMinute = 0;
        entity.HuntTargetPersonId = null;
        entity.PrimaryWitnessId = null;
        world.Scp096WitnessChain.Clear();
    }

    private static bool HasFaceProtection(GameWorld world, ScpMapEntity entity)
    {
        if (entity.ContainmentRoomId is { } roomId)
        {
            var room = world.FindStructure(roomId);
            if (room != null && ContainmentMeasureHelper.GetSatisfiedFlags(world, room, entity.ScpDefinitionId)
                .HasFlag(ScpBehaviorFlags.FaceSensitive))
                return true;
        }

        return world.GetAllRooms()
            .Where(r => r.AssignedScpId == entity.ScpDefinitionId)
            .Any(r => ContainmentMeasureHelper.GetSatisfiedFlags(world, r, entity.ScpDefinitionId)
                .HasFlag(ScpBehaviorFlags.FaceSensitive));
    }

    private static bool TryObservationTeleport(ScpMapEntity entity, ref float x, ref float y)
    {
        if (entity.TeleportCooldown > 0f)
            return false;

        var dx = entity.TargetX - x;
        var dy = entity.TargetY - y;
        var dist = MathF.Sqrt(dx * dx + dy * dy);
        if (dist < 8f)
            return false;

        // The seed mixes the definition hash with the truncated entity.PosX times 17, so the same
        // entity at the same X always rolls the same step and cooldown.
        var rng = new Random(SeedFrom(entity.ScpDefinitionId) ^ (int)(entity.PosX * 17f));
        var stepDistance = TeleportMinDistance + (float)rng.NextDouble() * (TeleportMaxDistance - TeleportMinDistance);
        // The 40–80 step is capped at the remaining distance. For example, a target 50 away with a
        // roll of 70 lands exactly on the target, and anything under 8 away causes no jump at all.
        stepDistance = Math.Min(stepDistance, dist);

        var newX = x + dx / dist * stepDistance;
        var newY = y + dy / dist * stepDistance;

        // The old position is recorded before x and y are overwritten, so the trail keeps the spot
        // the entity jumped from.
        entity.RecordTrailPosition();
        x = newX;
        y = newY;

        // The new cooldown is between 0.4 and 0.8 seconds, and UpdatePhases counts it down.
        entity.TeleportCooldown = TeleportMinCooldown + (float)rng.NextDouble() * (TeleportMaxCooldown - TeleportMinCooldown);
        return true;
    }

    private static bool TryErraticHop(ScpMapEntity entity, ref float x, ref float y)
    {
        var rng = new Random(SeedFrom(entity.ScpDefinitionId) ^ (int)(entity.PosX + entity.PosY));
        // Each axis gets an offset in the range -15 to 15 units. The cooldown that follows is
        // between 0.6 and 1.4 seconds, because it reuses the teleport maximum as the width of the
        // random range.
        var hopX = (float)(rng.NextDouble() * 30 - 15);
        var hopY = (float)(rng.NextDouble() * 30 - 15);
        x += hopX;
        y += hopY;
        entity.ErraticCooldown = 0.6f + (float)rng.NextDouble() * TeleportMaxCooldown;
        return true;
    }

    public static bool ClampNetworkBound(GameWorld world, ScpMapEntity entity, ref float x, ref float y)
    {
        PlacedStructure? room = null;
        // The assigned containment room comes first. Otherwise it uses the first room assigned to
        // this definition, and with neither the position is left unchanged.
        if (entity.ContainmentRoomId is { } roomId)
            room = world.FindStructure(roomId);
        else
            room = world.GetAllRooms().FirstOrDefault(r => r.AssignedScpId == entity.ScpDefinitionId);

        if (room == null)
            return false;

        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, room);
        var dist = Distance(x, y, center.X, center.Y);
        if (dist <= NetworkBoundRadius)
            return false;

        // Because dist is above 120 here, there is no divide by zero. The point is pulled straight
        // toward the centre onto the circle: 200 away gives a scale of 0.6, which leaves it 120
        // away in the same direction.
        var scale = NetworkBoundRadius / dist;
        x = center.X + (x - center.X) * scale;
        y = center.Y + (y - center.Y) * scale;
        return true;
    }

    public static bool ClampContainedInRoom(GameWorld world, ScpMapEntity entity, ref float x, ref float y)
    {
        // Only contained entities that have a room id are held in. A loose entity is never clamped
        // here.
        if (entity.IsLoose || entity.ContainmentRoomId == null)
            return false;

        var roomId = entity.ContainmentRoomId.Value;
        var room = world.FindStructure(roomId);
        if (room == null)
            return false;

        var floor = world.GetStructureFloor(roomId);
        var map = world.Site.GetMap(floor);
        if (MapEntityHelper.IsPointInRoom(map, room, x, y))
            return false;

        // The point is clamped into the room rectangle, inset by 20% of a cell on each side. With
        // CellSize 40, GridX 2 and Width 3, x is kept within 88 to 192.
        var pad = map.CellSize * 0.2f;
        var minX = room.GridX * map.CellSize + pad;
        var minY = room.GridY * map.CellSize + pad;
        var maxX = (room.GridX + room.Width) * map.CellSize - pad;
        var maxY = (room.GridY + room.Height) * map.CellSize - pad;
        x = Math.Clamp(x, minX, maxX);
        y = Math.Clamp(y, minY, maxY);
        return true;
    }

    /// <summary>
    /// This is a 31-multiplier string hash that starts at 17. It wraps on int overflow, so it can
    /// be negative, which is why callers mask it or XOR it.
    /// </summary>
    private static int SeedFrom(string text) =>
        text.Aggregate(17, (hash, c) => hash * 31 + c);

    private static float Distance(float ax, float ay, float bx, float by)
    {
        var dx = ax - bx;
        var dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
