/*
 * Works out what the regional map shows for five fixed network nodes from the shared GameWorld.
 * Update sets RegionalMapUnlocked once per game day, and IsUnlocked honours that flag, so the map
 * stays open after its first unlock. GetNodeStatus picks a status through an ordered chain of
 * checks. GetNodeStatusLabel turns that status into display text, and GetNodeTooltip combines the
 * label with figures for some nodes.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RegionalNetwork;

public static class RegionalMapSystem
{
    /// <summary>
    /// The order here is the order GetAllNodeIds returns. Each ID must exactly match the literals
    /// that GetNodeStatus and GetNodeTooltip compare against, or the node falls through to
    /// Operational and the plain tooltip.
    /// </summary>
    private static readonly string[] NodeIds =
    [
        "Site-CN-465",
        "Site-17",
        "Site-19",
        "Site-██",
        "Area-██",
    ];

    public static void Update(GameWorld world)
    {
        // Passes only when GameMinute is a whole multiple of 1440, the start of a game day, so the
        // flag is set at most once per day. A condition met mid-day is recorded at the next
        // boundary.
        if (world.GameMinute % 1440 != 0)
            return;

        if (!IsUnlocked(world))
            return;

        world.RegionalNetwork.RegionalMapUnlocked = true;
    }

    public static bool IsUnlocked(GameWorld world)
    {
        if (world.RegionalNetwork.RegionalMapUnlocked)
            return true;

        if (world.GameDay >= RegionalNetworkBalance.RegionalMapUnlockGameDay)
            return true;

        // Any achieved milestone unlocks the map before day 60; with no milestones and an earlier
        // day, the map stays locked.
        return world.NarrativeCampaign.AchievedMilestones.Count > 0;
    }

    public static RegionalNodeStatus GetNodeStatus(GameWorld world, string nodeId)
    {
        var rn = world.RegionalNetwork;

        // The player's own site ranks a transfer in transit above a GOC countdown, and the
        // countdown above threat. For example, threat 8 with an active countdown reads GocWatch,
        // not Crisis.
        if (nodeId == "Site-CN-465")
        {
            if (SisterSiteInboundTransferSystem.IsInTransit(world))
                return RegionalNodeStatus.TransferActive;

            if (world.GocStrikeCountdown.Active)
                return RegionalNodeStatus.GocWatch;

            if (world.SiteThreatLevel >= 7)
                return RegionalNodeStatus.Crisis;

            return RegionalNodeStatus.Operational;
        }

        // Checked before the breach tests, so Site-19 shows MergedFlavor even while it is the
        // joint breach source.
        if (nodeId == "Site-19" && rn.Site19MergedFlavor)
            return RegionalNodeStatus.MergedFlavor;

        if (rn.JointBreachActive && rn.JointBreachSourceSite == nodeId)
            return RegionalNodeStatus.Crisis;

        // This node reads Crisis during any joint breach, whatever JointBreachSourceSite holds.
        if (nodeId == "Site-██"
            && rn.JointBreachActive)
        {
            return RegionalNodeStatus.Crisis;
        }

        if (world.GocStrikeCountdown.Active
            && nodeId == "Area-██")
        {
            return RegionalNodeStatus.GocWatch;
        }

        return RegionalNodeStatus.Operational;
    }

    public static string GetNodeStatusLabel(RegionalNodeStatus status) => status switch
    {
        RegionalNodeStatus.Operational => "正常运营",
        RegionalNodeStatus.Crisis => "收容危机",
        RegionalNodeStatus.GocWatch => "GOC 关注",
        RegionalNodeStatus.TransferActive => "押运在途",
        RegionalNodeStatus.MergedFlavor => "编制合并",
        _ => "—",
    };

    public static string GetNodeTooltip(GameWorld world, string nodeId)
    {
        string statusLabel = GetNodeStatusLabel(GetNodeStatus(world, nodeId));
        if (nodeId == "Site-CN-465")
        {
            return $"本站 · KPI {PeerSiteRatingSystem.ComputePlayerScore(world):0} · {statusLabel}";
        }

        if (nodeId == "Area-██")
        {
            // The cast truncates, so a GlobalAnomalyIndex of 72.9 is shown as 72%.
            int gai = (int)world.GlobalAnomalyIndex;
            return $"区域总部 · GAI {gai}% · {statusLabel}";
        }

        return $"{nodeId} · {statusLabel}";
    }

    public static IReadOnlyList<string> GetAllNodeIds() => NodeIds;
}
