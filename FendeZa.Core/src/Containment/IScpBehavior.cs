using System;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Containment;

/// <summary>Runtime behavior hook bound to one SCP by its id.</summary>
public interface IScpBehavior
{
    string ScpId { get; }

    /// <summary>
    /// Use the passed rng rather than a new Random, so results stay tied to the caller's stream.
    /// </summary>
    void OnTick(GameWorld world, PlacedStructure room, Random rng, int deltaMinutes);
    void OnBreach(GameWorld world, PlacedStructure room);
}
