/*
 * Accept or decline a sister-site loan; None = 0 is unset.
 */
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace FendeZa.Core.RegionalNetwork;

public enum SisterSiteLoanChoice
{
    None = 0,
    Accept,
    Decline
}
