using System.Text.Json;
using FendeZa.Core.Research;
using FendeZa.Core.SerpentsHand;

namespace FendeZa.Core.Simulation;

/// <summary>ch-v1 — Seasonal Space-Time Event closure rules.</summary>
public static class DailyChallengeBalance
{
    /// <summary>
    /// A 30-day target with a minimum audit rating of 55.
    /// </summary>
    public const int TargetGameDays = 30;
    public const int MinAuditRating = 55;
}
