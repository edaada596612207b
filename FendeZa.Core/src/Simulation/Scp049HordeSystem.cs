/*
 * Drives the SCP-049-2 horde after an SCP-049 breach, keeping all state in world.Scp049Horde.
 * OnBreach records the origin sector and room, spawns up to three minions around the room centre
 * and raises an event and a CASSIE alert; Update does nothing until that origin sector key exists.
 * Each Update settles due conversions into new minions at the victims' positions, freezes minions
 * that left the origin sector, queues new conversions, then recounts minions. Spawning stops once
 * the counted minions reach 8.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-049「千面医生」突破后的 SCP-049-2 尸潮、感染扩散与 sector 绑定。
/// </summary>
public static class Scp049HordeSystem
{
    private const string Scp049Id = "scp-049";
    private const string Scp0492Id = "scp-049-2";
    private const int InitialMinionCount = 3;
    private const int MaxMinionsPerSector = 8;
    private const float ConversionRadius = 220f;
    private const int ConversionDelayMinutes = 60;

    public static void OnBreach(GameWorld world, PlacedStructure room)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, room);
        world.Scp049Horde.OriginSectorKey = SectorHelper.BuildSectorKey(world, floor, center.X, center.Y);
        world.Scp049Horde.OriginRoomId = room.InstanceId;
        // Both alert flags reset here, so a later breach can raise the saturation alert again.
        world.Scp049Horde.HordeAlertSent = false;
        world.Scp049Horde.SectorSaturatedAlertSent = false;

        for (var i = 0; i < InitialMinionCount; i++)
            SpawnMinion(world, room, floor, center, i);

        world.AddEvent("尸潮爆发", "SCP-049 突破后产生 SCP-049-2 僵尸化个体，限源 sector 蔓延。",
            GameEventSeverity.Critical, GameEventCategory.Containment);
        CassieAlertHelper.Broadcast(world, "HOR-049-01", CassiePriority.Critical,
            "SCP-049 breach. SCP-049-2 horde active. Burn converted subjects per ethics SOP.",
            "hor:049:01", 240, 5f);
        world.Scp049Horde.HordeAlertSent = true;
    }

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        // No origin sector key means no breach has been recorded, so the horde stays idle.
        if (world.Scp049Horde.OriginSectorKey == null) return;

        TickConversions(world);
        TickMinionSectorBounds(world);
        QueueNewConversions(world);
        RecountMinions(world);
    }

    public static bool IsMinionInOriginSector(GameWorld world, ScpMapEntity entity)
    {
        // With no recorded origin every minion counts as inside, so none gets frozen.
        if (world.Scp049Horde.OriginSectorKey == null) return true;
        var key = SectorHelper.BuildSectorKey(world, entity.Floor, entity.PosX, entity.PosY);
        return key == world.Scp049Horde.OriginSectorKey;
    }

    private static void SpawnMinion(GameWorld world, PlacedStructure room, SiteFloor floor, Vector2F center, int offsetIndex)
    {
        // Spawns past 8 are dropped. The saturation alert sends once and is re-armed only by
        // OnBreach.
        if (world.Scp049Horde.ActiveMinionCount >= MaxMinionsPerSector)
        {
            if (!world.Scp049Horde.SectorSaturatedAlertSent)
            {
                CassieAlertHelper.Broadcast(world, "HOR-049-02", CassiePriority.Warning,
                    "SCP-049-2 horde sector saturation. Deploy MTF containment.", "hor:049:02", 45, 5f);
                world.Scp049Horde.SectorSaturatedAlertSent = true;
            }

            return;
        }

        // Mixing the offset index in gives each spawn in the same minute its own angle; the radius
        // falls between 20 and 60 units from the centre.
        var seed = HashCode.Combine(Scp0492Id, offsetIndex, world.GameMinute);
        var rng = new Random(seed);
        var angle = (float)(rng.NextDouble() * Math.PI * 2);
        var radius = 20f + (float)rng.NextDouble() * 40f;
        var entity = new ScpMapEntity
        {
            ScpDefinitionId = Scp0492Id,
            PosX = center.X + MathF.Cos(angle) * radius,
            PosY = center.Y + MathF.Sin(angle) * radius,
            TargetX = center.X,
            TargetY = center.Y,
            Floor = floor,
            IsLoose = true,
            LooseSinceMinute = world.GameMinute,
            ContainmentRoomId = room.InstanceId
        };
        BreachChaosSystem.BeginEntityChaos(world, entity);
        world.ScpEntities.Add(entity);
        // Incremented right away so several spawns in one tick respect the cap before
        // RecountMinions replaces the value.
        world.Scp049Horde.ActiveMinionCount++;
    }

    private static void QueueNewConversions(GameWorld world)
    {
        // Distance is measured only from the first loose entity with the scp-049 id; with none
        // loose, nothing is queued.
        var minions = world.ScpEntities.FirstOrDefault(e => e.IsLoose && e.ScpDefinitionId == Scp049Id);
        if (minions == null) return;

        foreach (var person in world.Personnel.Where(CanConvert))
        {
            if (SectorHelper.Distance(minions.PosX, minions.PosY, person.PosX, person.PosY) > ConversionRadius) continue;
            // A person already pending is skipped, so a victim is queued and announced once until
            // converted.
            if (world.Scp049Horde.PendingConversions.Any(p => p.PersonId == person.Id)) continue;

            world.Scp049Horde.PendingConversions.Add(new Scp049ConversionPending
            {
                PersonId = person.Id,
                ConvertAfterMinute = world.GameMinute + ConversionDelayMinutes
            });
            world.AddEvent("瘟疫转化", $"{person.Name} 正被 SCP-049「治愈」—— {ConversionDelayMinutes} 分钟后可能转化为 SCP-049-2。",
                GameEventSeverity.Warning, GameEventCategory.Containment);
        }
    }

    private static void TickConversions(GameWorld world)
    {
        // The ToList snapshot allows removal during the loop. A person queued at minute 100
        // converts on the first Update at minute 160 or later.
        foreach (var pending in world.Scp049Horde.PendingConversions.Where(p => p.ConvertAfterMinute <= world.GameMinute).ToList())
        {
            world.Scp049Horde.PendingConversions.Remove(pending);
            var person = world.Personnel.FirstOrDefault(p => p.Id == pending.PersonId);
            // The entry is already removed, so a vanished or evacuated victim is dropped for good.
            if (person == null || person.Evacuated) continue;

            person.Health = 0;
            person.State = PersonnelState.Medical;
            SectorFallenSystem.RegisterCasualty(world, person);
            EthicsSystem.OpenResearchOversight(world, Scp049Id, "SCP-049-2 转化");

            // A minion spawns only if the origin room still exists; it appears at the victim's
            // position but belongs to the origin room.
            if (world.Scp049Horde.OriginRoomId is { } roomId && world.FindStructure(roomId) is { } room)
            {
                var floor = world.GetStructureFloor(room.InstanceId);
                var map = world.Site.GetMap(floor);
                SpawnMinion(world, room, floor, new Vector2F(person.PosX, person.PosY), person.Id.GetHashCode());
            }
        }
    }

    private static void TickMinionSectorBounds(GameWorld world)
    {
        foreach (var entity in world.ScpEntities.Where(e => e.IsLoose && e.ScpDefinitionId == Scp0492Id))
        {
            // Out-of-sector minions stop by targeting their own position and dropping any hunt
            // target.
            if (IsMinionInOriginSector(world, entity)) continue;
            entity.TargetX = entity.PosX;
            entity.TargetY = entity.PosY;
            entity.HuntTargetPersonId = null;
        }
    }

    private static void RecountMinions(GameWorld world)
    {
        // The recount overwrites incremented values, so entities no longer loose stop counting
        // toward the cap of 8.
        world.Scp049Horde.ActiveMinionCount = world.ScpEntities.Count(e => e.IsLoose && e.ScpDefinitionId == Scp0492Id);
    }

    private static bool CanConvert(StaffMember person) =>
        person.Type == PersonnelType.DClass && person.Health > 0 && !person.Evacuated;
}
