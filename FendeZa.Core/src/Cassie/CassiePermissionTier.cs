/*
 * Permission tiers; Full is zero, so it is the default tier.
 */
namespace FendeZa.Core.Cassie;

public enum CassiePermissionTier
{
    Full = 0,
    Restricted = 1,
    Supervised = 2,
    Emergency = 3,
}
