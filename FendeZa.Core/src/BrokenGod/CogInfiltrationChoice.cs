namespace FendeZa.Core.BrokenGod;

/// <summary>
/// Investigate is 0 and there is no None member, so an unset value reads as Investigate.
/// </summary>
public enum CogInfiltrationChoice
{
    /// <summary>Normal security investigation; outcome is RNG-weighted by security posture.</summary>
    Investigate = 0,

    /// <summary>Auto-closes at Embraced unless the player takes a specific follow-up action in time.</summary>
    Suppress = 1,
}
