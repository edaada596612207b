/*
 * Read-only queries over the world that gate and scale the flesh-cult mechanic around scp-610.
 * IsUnlocked combines the game day, the cult's Resolved flag and a secure scp-610 room. The other
 * methods look up scp-610's room, research level, neighbours and cross-contamination issues, or
 * turn FleshCultState into multipliers.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.FleshCult;

public static class FleshHelper
{
    static readonly string[] BioScpIds =
    [
        "scp-008", "scp-610", "scp-409", "scp-049", "scp-3199", "scp-457"
    ];

    public static bool IsUnlocked(GameWorld world)
    {
        if (world.GameDay < 75) return false;
        if (world.FleshCult.Resolved) return false;
        return Has610Secure(world);
    }

    public static bool Has610Secure(GameWorld world) =>
        world.GetAllRooms().Any(r => r.AssignedScpId == "scp-610" && r.ContainmentStatus == ContainmentStatus.Secure);

    public static bool Has610Milestone2(GameWorld world)
    {
        if (!world.ScpResearchReportLevel.TryGetValue("scp-610", out var lvl)) return false;
        return lvl >= 2;
    }

    public static bool HasBioTriggerBonus(GameWorld world)
    {
        if (world.Finance.SponsorshipBioBreachThisMonth) return true;
        if (Has610AdjacentBio(world)) return true;
        // Only the first room assigned scp-610 is examined.
        var room610 = world.GetAllRooms()
            .FirstOrDefault(r => r.AssignedScpId == "scp-610");
        if (room610 == null) return false;
        return ContainmentCrossContaminationSystem.GetIssuesForRoom(world, room610, "scp-610").Count > 0;
    }

    public static bool Has610AdjacentBio(GameWorld world)
    {
        var room610 = world.GetAllRooms()
            .FirstOrDefault(r => r.AssignedScpId == "scp-610");
        if (room610 == null) return false;
        var neighbors = ContainmentAdjacencyHelper.GetAdjacentContainmentRooms(world, room610);
        return neighbors.Any(n => BioScpIds.Contains(n.AssignedScpId ?? ""));
    }

    /// <summary>
    /// The checks run in priority order. An active purge returns 0.7 even if synthesis is unlocked
    /// or a rite is running. With only a rite active and RiteCrossContamBonus at 0.2, the result is
    /// 1.2.
    /// </summary>
    public static float GetCrossContamMultiplierBonus(GameWorld world)
    {
        var fc = world.FleshCult;
        if (fc.PurgeUntilMinute > world.GameMinute) return 0.7f;
        if (fc.FleshSynthesisUnlocked) return 1.15f;
        if (fc.ActiveRite) return 1f + fc.RiteCrossContamBonus;
        return 1f;
    }

    public static float GetInfectionMultiplier(GameWorld world, string scpId)
    {
        if (scpId != "scp-610") return 1f;
        // Only scp-610 is scaled; any other id, including the rest of BioScpIds, returns 1.
        return world.FleshCult.ActiveRite ? 1.5f : 1f;
    }
}
