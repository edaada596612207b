/*
 * Enumerates where an epidemic comes from and which response is chosen; None = 0 is the default
 * value of each.
 */
using System.Text.Json.Serialization;
using YamlDotNet.Serialization;

namespace FendeZa.Core.RandomCrises;

public enum EpidemicSource
{
    None = 0,
    Independent,
    Scp008,
    CiPoison
}

/// <summary>ep-v1 §7.1 HC3 · standard is α-3 default.</summary>
public enum EpidemicChoice
{
    None = 0,
    Standard,
    AcceleratedPurge,
    O5BioTeam
}
