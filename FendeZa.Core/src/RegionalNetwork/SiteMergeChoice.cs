/*
 * Accept or decline a site merge; None = 0 is the unset default.
 */
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace FendeZa.Core.RegionalNetwork;

public enum SiteMergeChoice
{
    None = 0,
    AcceptMerge,
    DeclineMerge
}
