/*
 * Union strike phases Warning and Active, and three non-None strike resolutions; None = 0 is each
 * enum's default.
 */
using System.Text.Json.Serialization;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace FendeZa.Core.RandomCrises;

public enum StrikePhase
{
    None = 0,
    Warning,
    Active
}

/// <summary>us-v1 §7.1 HC3</summary>
public enum StrikeResolutionChoice
{
    None = 0,
    EmergencyPay,
    O5Arbitration,
    ForcedResume
}
