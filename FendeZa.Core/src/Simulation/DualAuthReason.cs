/*
 * Reasons a dual authorization can be requested; Recontainment = 0 is the default.
 */
using System.Text.Json.Serialization;

namespace FendeZa.Core.Simulation;

public enum DualAuthReason
{
    Recontainment = 0,
    Transfer,
    Maintenance,
    ManualEntry,
    SerpentHandIntrusion
}
