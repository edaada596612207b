/*
 * Factory feeding modes Blessing or Curse; None = 0 is unset.
 */
using System.Text.Json;
using FendeZa.Core.Research;
using FendeZa.Core.SerpentsHand;

namespace FendeZa.Core.Simulation;

/// <summary>rs-v1 §6.1 · rs-infinity-doctrine</summary>
public enum FactoryFeedingMode
{
    None = 0,
    Blessing,
    Curse
}
