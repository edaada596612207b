/*
 * Decides whether the BrokenGod feature is available. It gates on game day, resolved state, an
 * immunity day, an investigation window, a site prerequisite, and a count of securely contained
 * SCPs drawn from a fixed id list.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.BrokenGod;

public static class CogHelper
{
    private static readonly string[] MechanicalScpIds =
        { "scp-079", "scp-035", "scp-914", "scp-055", "scp-2521" };

    /// <summary>
    /// The checks run in order and every one must pass, ending with at least three secure rooms
    /// whose SCP is on the list.
    /// </summary>
    public static bool IsUnlocked(GameWorld world)
    {
        if (world.GameDay < 90) return false;
        if (world.BrokenGod.Resolved) return false;
        if (world.GameDay < world.BrokenGod.ImmunityUntilDay) return false;
        if (world.BrokenGod.O5InvestigationUntilMinute > world.GameMinute) return false;
        if (!HasSitePrerequisite(world)) return false;
        return CountMechanicalScps(world) >= 3;
    }

    public static bool HasSitePrerequisite(GameWorld world)
    {
        if (world.UnlockedTechs.Contains("tech.senior.counter")) return true;
        return world.GetAllRooms().Any(r =>
            r.AssignedScpId == "scp-914" && r.ContainmentStatus == ContainmentStatus.Secure && r.Powered);
    }

    /// <summary>
    /// Counts rooms rather than distinct ids, so two secure rooms assigned the same listed id count
    /// as two.
    /// </summary>
    public static int CountMechanicalScps(GameWorld world)
    {
        return world.GetAllRooms().Count(r =>
            !string.IsNullOrEmpty(r.AssignedScpId)
            && MechanicalScpIds.Contains(r.AssignedScpId!)
            && r.ContainmentStatus == ContainmentStatus.Secure);
    }

    /// <summary>
    /// True only while the Embraced path is set and the current minute is strictly before
    /// BiasUntilMinute.
    /// </summary>
    public static bool IsIdeologyActive(GameWorld world) =>
        world.BrokenGod.ResolvedPath == CogResolvedPath.Embraced
        && world.GameMinute < world.BrokenGod.BiasUntilMinute;

    public static bool IsMechanicalScp(string scpId) => MechanicalScpIds.Contains(scpId);
}
