/*
 * Phases of an inbound transfer; None = 0 is the unset default.
 */
using YamlDotNet.Serialization;

namespace FendeZa.Core.RegionalNetwork;

public enum InboundTransferPhase
{
    None = 0,
    ProposalPending,
    InTransit,
    EventPending,
    Failed,
    Completed
}
