/*
 * Phases Hint, Active and Resolved of a time-loop crisis, plus its resolution choices; None = 0 is
 * the unset default in both.
 */
using System.Text.Json.Serialization;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace FendeZa.Core.RandomCrises;

public enum TimeLoopCrisisPhase
{
    None = 0,
    Hint,
    Active,
    Resolved
}

/// <summary>tl-v1 §8.1</summary>
public enum TimeLoopResolutionChoice
{
    None = 0,
    ArchiveSeal152,
    Abort087Review,
    EthicsTimeAnomaly
}
