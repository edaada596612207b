/*
 * Insurance policy options; FoundationPooled = 0 is the default.
 */
using System.Text.Json;

namespace FendeZa.Core.Simulation;

public enum InsurancePolicy
{
    FoundationPooled = 0,
    SelfInsured
}
