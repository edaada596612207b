/*
 * Choices for inbound transfer events, grouped by prefix: Ci has three options, and Container,
 * Memetic and Goc have two each; None = 0 is unset.
 */
using YamlDotNet.Serialization;

namespace FendeZa.Core.RegionalNetwork;

public enum InboundEventChoice
{
    None = 0,
    CiMtfEscort,
    CiReroute,
    CiAbandonEscort,
    ContainerStabilize,
    ContainerAcceptRisk,
    MemeticProtocol,
    MemeticRush,
    GocDiplomaticPass,
    GocDetour
}
