/*
 * Regional node status; default(RegionalNodeStatus) is Operational because it equals 0.
 */
using YamlDotNet.Serialization;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace FendeZa.Core.RegionalNetwork;

public enum RegionalNodeStatus
{
    Operational = 0,
    Crisis,
    GocWatch,
    TransferActive,
    MergedFlavor
}
