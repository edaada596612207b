/*
 * Responses available for a joint breach; None = 0 is the unset default.
 */
using YamlDotNet.Serialization;

namespace FendeZa.Core.RegionalNetwork;

public enum JointBreachChoice
{
    None = 0,
    MtfSupport,
    ShareIntel,
    Decline
}
