using FendeZa.Core.Simulation;

namespace FendeZa.Core.Research;

/// <summary>rs-v1 §4.1 — constraints and labels with observable site LA bonuses.</summary>
public static class ResearchBalance
{
    /// <summary>
    /// Room ids are matched as strings, so they must agree exactly with the room data.
    /// </summary>
    public const string ResearchCenterRoomId = "room.research.center";
    public const string ResearchLabRoomId = "room.research.lab";

    /// <summary>
    /// At 3 points per minute, a 60-minute game hour gives 180 points before multipliers.
    /// </summary>
    public const int BasePointsPerMinute = 3;

    /// <summary>
    /// The cap on labs applies per site, not per campaign.
    /// </summary>
    public const int MaxLabsPerSite = 2;
    /// <summary>
    /// At 1 the multiplier leaves the base rate unchanged.
    /// </summary>
    public const float BaseResearchMultiplier = 1f;
}
