/*
 * Keeps one process-wide list of IModHooks instances and fans each game event out to them in
 * registration order. Every Invoke method loops over that same static list, and Clear drops all
 * entries at once. Breach resolution is the one event that does extra work: it settles a
 * resolution method and updates incident and memetic-escalation state before notifying hooks.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Modding;

public static class ModHookRegistry
{
    /// <summary>
    /// Static, so it is shared by every GameWorld passed to the Invoke methods. Registrations are
    /// not de-duplicated, so an instance registered twice receives each event twice.
    /// </summary>
    private static readonly List<IModHooks> _hooks = new();

    public static void Register(IModHooks hooks) => _hooks.Add(hooks);

    public static void Clear() => _hooks.Clear();

    public static void InvokeTick(GameWorld world, int deltaMinutes)
    {
        // Hooks run inline in this loop, so an exception from one hook skips the hooks after it.
        // Calling Register or Clear from inside a hook changes the list during enumeration, which
        // makes the loop throw.
        foreach (var hooks in _hooks)
            hooks.OnTick(world, deltaMinutes);
    }

    public static void InvokeBreach(GameWorld world, string scpId, Guid roomId)
    {
        foreach (var hooks in _hooks)
            hooks.OnBreach(world, scpId, roomId);
    }

    public static void InvokeBreachResolved(
        GameWorld world,
        string scpId,
        Guid roomId,
        BreachResolutionMethod method = BreachResolutionMethod.Unknown)
    {
        // When the caller does not give a method, it is inferred from world state in priority
        // order. An active MTF deployment wins over an active object recovery, and with neither
        // the breach counts as manual recontainment.
        if (method == BreachResolutionMethod.Unknown)
        {
            method = world.ActiveMtfDeployment != null ? BreachResolutionMethod.MtfRecall
                : world.ActiveObjectRecovery != null ? BreachResolutionMethod.ObjectRecovery
                : BreachResolutionMethod.ManualRecontain;
        }

        // Both systems handle the resolution before any mod hook is called.
        BreachIncidentTracker.OnBreachResolved(world, scpId, roomId, method);
        MemeticBreachEscalationSystem.ClearIfResolved(world, scpId);
        foreach (var hooks in _hooks)
            hooks.OnBreachResolved(world, scpId, roomId);
    }

    public static void InvokeMonthlySettlement(GameWorld world)
    {
        foreach (var hooks in _hooks)
            hooks.OnMonthlySettlement(world);
    }

    public static void InvokeAssignScp(GameWorld world, string scpId, Guid roomId)
    {
        foreach (var hooks in _hooks)
            hooks.OnAssignScp(world, scpId, roomId);
    }

    public static void InvokeMissionOffered(GameWorld world, ActiveMission mission)
    {
        foreach (var hooks in _hooks)
            hooks.OnMissionOffered(world, mission);
    }

    public static void InvokeMissionCompleted(GameWorld world, ActiveMission mission, bool success)
    {
        foreach (var hooks in _hooks)
            hooks.OnMissionCompleted(world, mission, success);
    }

    public static void InvokeRenewalMilestoneComplete(GameWorld world, int milestone)
    {
        foreach (var hooks in _hooks)
            hooks.OnRenewalMilestoneComplete(world, milestone);
    }

    public static void InvokeMtfReturn(GameWorld world, MtfDispatchResult result, string scpId,
        Guid? squadId = null, string? taskForceId = null)
    {
        foreach (var hooks in _hooks)
            hooks.OnMtfReturn(world, result, scpId, squadId, taskForceId);
    }
}
