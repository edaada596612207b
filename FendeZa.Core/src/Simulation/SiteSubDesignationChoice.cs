/*
 * Site sub-designation choices; None = 0 is unset, and KeepDefault is a separate explicit choice.
 */
using System.Text.Json.Serialization;
using FendeZa.Core.Research;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace FendeZa.Core.Simulation;

public enum SiteSubDesignationChoice
{
    None = 0,
    SilentMeridian,
    DeepWellObservatory,
    Legacy422,
    ContainmentFrontline,
    KeepDefault
}
