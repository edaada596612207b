using System;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;

namespace FendeZa.ModSDK;

/// <summary>
/// Convenience base class for containment breach behaviors.
/// Override only the methods relevant to your SCP.
/// </summary>
public abstract class ScpBehaviorBase : IScpBehavior
{
    /// <summary>
    /// Each subclass must supply ScpId; no default exists.
    /// </summary>
    public abstract string ScpId { get; }

    /// <summary>
    /// Both hooks do nothing unless overridden, so base calls add no behavior.
    /// </summary>
    public virtual void OnTick(GameWorld world, PlacedStructure room, Random rng, int deltaMinutes) { }
    public virtual void OnBreach(GameWorld world, PlacedStructure room) { }
}
