/*
 * Implements the IModHooks event methods as empty virtual methods on top of ModBase, so a mod
 * subclass overrides only the events it reacts to and still supplies Id and OnLoad.
 */
using System;
using FendeZa.Core.Modding;
using FendeZa.Core.Simulation;

namespace FendeZa.ModSDK;

/// <summary>
/// Convenience base class that provides no-op defaults for all event hooks.
/// </summary>
public abstract class ModHooksBase : ModBase, IModHooks
{
    public virtual void OnTick(GameWorld world, int deltaMinutes) { }
    public virtual void OnBreach(GameWorld world, string scpId, Guid roomId) { }
    public virtual void OnBreachResolved(GameWorld world, string scpId, Guid roomId) { }
    public virtual void OnMonthlySettlement(GameWorld world) { }
    public virtual void OnAssignScp(GameWorld world, string scpId, Guid roomId) { }
    public virtual void OnMissionOffered(GameWorld world, ActiveMission mission) { }
    public virtual void OnMissionCompleted(GameWorld world, ActiveMission mission, bool success)
    {
    }

    /// <summary>
    /// Both trailing values may arrive as null; these default values apply only to calls made
    /// through a ModHooksBase-typed reference, since calls through IModHooks use that interface's
    /// own declared defaults.
    /// </summary>
    public virtual void OnMtfReturn(GameWorld world, MtfDispatchResult result, string scpId,
        Guid? squadId = null, string? taskForceId = null)
    {
    }

    public virtual void OnRenewalMilestoneComplete(GameWorld world, int milestone) { }
}
