/*
 * Sorts warhead scopes into penetration tiers and shelter room ids into protection tiers. It
 * compares the two tiers and finds which shelter, if any, protects a given person. Both
 * comparisons use the enums' underlying integer values, so their numeric order defines what counts
 * as adequate. The label methods turn the tiers into display text.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;
using FendeZa.Core.Warhead;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Maps shelter rooms to protection tier and gates inside/outside evacuation warhead effects.
/// </summary>
public static class ShelterProtectionSystem
{
    public const string StandardShelterRoomId = "room.admin.shelter";
    public const string DeepShelterRoomId = "room.admin.shelter.deep";

    public static WarheadPenetrationTier GetPenetrationTier(WarheadDetonationScope scope)
    {
        // Scopes not listed here fall back to Regional.
        return scope switch
        {
            WarheadDetonationScope.Sector => WarheadPenetrationTier.Local,
            WarheadDetonationScope.CellAdjacent => WarheadPenetrationTier.Local,
            WarheadDetonationScope.Floor => WarheadPenetrationTier.Regional,
            WarheadDetonationScope.SingleTarget => WarheadPenetrationTier.Regional,
            WarheadDetonationScope.InfoHazard => WarheadPenetrationTier.Regional,
            WarheadDetonationScope.BioHazard => WarheadPenetrationTier.Regional,
            WarheadDetonationScope.FullUnderground => WarheadPenetrationTier.Global,
            WarheadDetonationScope.AllLooseScp => WarheadPenetrationTier.Global,
            WarheadDetonationScope.Apollyon => WarheadPenetrationTier.Apollyon,
            _ => WarheadPenetrationTier.Regional,
        };
    }

    public static ShelterProtectionTier GetShelterTierForRoom(string roomDefinitionId)
    {
        return roomDefinitionId switch
        {
            DeepShelterRoomId => ShelterProtectionTier.DeepShelter,
            StandardShelterRoomId => ShelterProtectionTier.StandardShelter,
            _ => ShelterProtectionTier.None,
        };
    }

    public static bool ProvidesAdequateProtection(ShelterProtectionTier shelter, WarheadPenetrationTier penetration)
    {
        // A shelter covers any penetration tier whose underlying value is no greater than its own.
        return (int)shelter >= (int)penetration;
    }

    public static bool IsEvacuationAdequate(WarheadPenetrationTier penetration)
    {
        // True when the penetration tier's underlying value is at most 3.
        return (int)penetration <= 3;
    }

    public static string GetProtectionLabel(ShelterProtectionTier tier)
    {
        return tier switch
        {
            ShelterProtectionTier.DeepShelter => "深层（可抵御全地下级）",
            ShelterProtectionTier.StandardShelter => "标准（扇区/层级）",
            ShelterProtectionTier.SurfaceEvac => "地表撤离",
            _ => "无",
        };
    }

    public static string GetPenetrationLabel(WarheadPenetrationTier tier)
    {
        return tier switch
        {
            WarheadPenetrationTier.Local => "扇区级",
            WarheadPenetrationTier.Regional => "层级/定向",
            WarheadPenetrationTier.Global => "全地下",
            WarheadPenetrationTier.Apollyon => "Apollyon 终极",
            _ => tier.ToString(),
        };
    }

    /// <summary>
    /// Scans every room on every floor and skips any that lack the Shelter tag or power. The first
    /// room that matches decides the result. If that room's id is neither known shelter id, the
    /// method returns false with tier None and does not check any other room.
    /// </summary>
    public static bool TryGetShelterTierForPerson(GameWorld world, StaffMember person, out ShelterProtectionTier tier)
    {
        tier = ShelterProtectionTier.None;
        foreach ((PlacedStructure room, SiteFloor floor) in world.GetAllRoomsWithFloor())
        {
            RoomDefinition? def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def == null || !def.Tags.HasFlag(RoomTags.Shelter) || !room.Powered)
            {
                continue;
            }
            // A person assigned to the room counts as sheltered once they are within 24 units of
            // their movement target. The floor is not checked on this path.
            if (person.AssignedRoomId == room.InstanceId
                && MapEntityHelper.HasArrived(person.PosX, person.PosY, person.TargetX, person.TargetY, 24f))
            {
                tier = GetShelterTierForRoom(room.DefinitionId);
                return tier != ShelterProtectionTier.None;
            }
            // Otherwise the person must stand on the room's floor inside its grid rectangle.
            if (person.Floor == floor && IsInsideRoom(world, person, room))
            {
                tier = GetShelterTierForRoom(room.DefinitionId);
                return tier != ShelterProtectionTier.None;
            }
        }
        return false;
    }

    private static bool IsInsideRoom(GameWorld world, StaffMember person, PlacedStructure room)
    {
        // The position is converted to fractional grid units. The check is inclusive at the room's
        // left and top edges and exclusive at its right and bottom edges.
        int cell = world.Site.GetMap(person.Floor).CellSize;
        float gridX = person.PosX / cell;
        float gridY = person.PosY / cell;
        return gridX >= room.GridX && gridX < room.GridX + room.Width
            && gridY >= room.GridY && gridY < room.GridY + room.Height;
    }
}
