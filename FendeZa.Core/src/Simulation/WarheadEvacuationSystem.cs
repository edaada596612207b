/*
 * Drives staff behaviour and survival accounting during a warhead event. BeginShelterEvacuation
 * flags the facility evacuation, sends staff without manual orders to shelter in place, and posts
 * a notice mail. While the warhead protocol is active, Update adds to EvacuatedStaffIds each
 * person currently in a powered shelter room. The two IsSurvivor overloads judge survival: one by
 * shelter presence or evacuation, the other by comparing shelter or evacuation protection with the
 * warhead's penetration tier.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;
using FendeZa.Core.Warhead;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class WarheadEvacuationSystem
{
    public static void BeginShelterEvacuation(GameWorld world)
    {
        world.FacilityProtocol.EvacuationActive = true;
        foreach (var person in world.Personnel)
        {
            // Staff under a manual order keep their current directive and state.
            if (person.HasManualOrder)
            {
                continue;
            }

            person.CassieDirective = CassieDirective.ShelterInPlace;
            person.State = PersonnelState.Resting;
        }

        // The Id embeds the game minute, so two calls in the same minute produce mails with the
        // same Id.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.evac.primary.{world.GameMinute}",
            Sender = "站点安保部",
            Subject = "毁灭协议 — 按 Primary 竖井疏散",
            Body = "设施协议已启动。人员须优先使用标注为 Primary 的楼梯/电梯竖井进入避难所。\n\n"
                   + "· 扇区/层级弹头：中层标准避难所即可\n"
                   + "· 全地下级（ALPHA 等）：须进入深层避难所，或经地表撤离点撤出\n"
                   + "· Secondary 竖井仅在 Primary 不可用时启用\n\n"
                   + "安全部",
            GameMinute = world.GameMinute,
        });
    }

    public static void Update(GameWorld world)
    {
        if (!world.WarheadProtocol.Active)
        {
            return;
        }

        foreach (var person in world.Personnel)
        {
            if (IsInShelter(world, person))
            {
                // Ids are added on every tick a person is sheltered, and nothing here removes them
                // if the person later leaves.
                world.FacilityProtocol.EvacuatedStaffIds.Add(person.Id);
            }
        }
    }

    public static bool IsSurvivor(GameWorld world, StaffMember person)
    {
        return IsInShelter(world, person) || EvacuationSystem.IsEvacuated(world, person);
    }

    public static bool IsSurvivor(
        GameWorld world,
        StaffMember person,
        WarheadDefinition warhead,
        ActiveWarheadEntry entry)
    {
        var penetration = ShelterProtectionSystem.GetPenetrationTier(warhead.DetonationScope);

        // Evacuation is checked first, so an evacuated person is judged only by evacuation
        // adequacy, even if also in a shelter.
        if (EvacuationSystem.IsEvacuated(world, person))
        {
            return ShelterProtectionSystem.IsEvacuationAdequate(penetration);
        }

        if (ShelterProtectionSystem.TryGetShelterTierForPerson(world, person, out var shelterTier))
        {
            return ShelterProtectionSystem.ProvidesAdequateProtection(shelterTier, penetration);
        }

        // A person who is neither evacuated nor resolved to a shelter tier does not survive.
        return false;
    }

    private static bool IsInShelter(GameWorld world, StaffMember person)
    {
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            var definition = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (definition is null || !definition.Tags.HasFlag(RoomTags.Shelter) || !room.Powered)
            {
                continue;
            }

            // There are two routes to counting as sheltered. One is being assigned to the shelter
            // and within 24 units of the movement target, without checking the actual footprint.
            // The other is physically standing inside the room on its floor.
            if (person.AssignedRoomId == room.InstanceId
                && MapEntityHelper.HasArrived(person.PosX, person.PosY, person.TargetX, person.TargetY, 24f))
            {
                return true;
            }

            if (person.Floor == floor && IsInsideRoom(world, person, room))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsInsideRoom(GameWorld world, StaffMember person, PlacedStructure room)
    {
        var map = world.Site.GetMap(person.Floor);
        var cellSize = map.CellSize;
        // Position is divided by cell size to get grid coordinates, and the footprint is
        // half-open. With cell size 32 and a room at GridX 2 with Width 2, PosX 100 (about column
        // 3.1) is inside, while PosX 128 (column 4) is not.
        var gridX = person.PosX / cellSize;
        var gridY = person.PosY / cellSize;
        return gridX >= room.GridX && gridX < room.GridX + room.Width
                                  && gridY >= room.GridY && gridY < room.GridY + room.Height;
    }
}
