/*
 * Kinds of inbound transfer event; unlike the others, WeatherDelay has no matching-prefix member
 * in InboundEventChoice.
 */
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace FendeZa.Core.RegionalNetwork;

public enum InboundTransferEventKind
{
    None = 0,
    CiAmbush,
    ContainerAnomaly,
    MemeticLeak,
    GocCheckpoint,
    WeatherDelay
}
