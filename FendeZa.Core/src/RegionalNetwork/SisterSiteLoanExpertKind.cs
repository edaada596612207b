/*
 * Kinds of expert a sister site can loan; None = 0 is the unset default.
 */
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using System.Text.Json.Serialization;

namespace FendeZa.Core.RegionalNetwork;

public enum SisterSiteLoanExpertKind
{
    None = 0,
    MemeticAdvisor,
    SeniorEngineer,
    MtfLiaison
}
