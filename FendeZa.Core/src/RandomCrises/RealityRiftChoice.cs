using System.Text.Json.Serialization;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace FendeZa.Core.RandomCrises;

/// <summary>rr-v1 §7.2 HC1 · engineers sealed inside a mapped cell.</summary>
public enum RealityRiftChoice
{
    /// <summary>
    /// Zero is the unset choice; real options start at one.
    /// </summary>
    None = 0,
    ResearchSeal,
    EngineerEmergency,
    O5Stabilizer
}
