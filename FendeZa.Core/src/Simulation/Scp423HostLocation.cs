/*
 * Where the Scp423 host is located; Journal423 = 0 is the default.
 */
using System.Text.Json.Serialization;

namespace FendeZa.Core.Simulation;

public enum Scp423HostLocation
{
    Journal423 = 0,
    ShelfBook,
    InTransit,
    External
}
