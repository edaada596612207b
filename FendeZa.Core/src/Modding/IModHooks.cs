/*
 * Defines the callbacks a mod can receive at game events. Each method has an empty default body,
 * so an implementer overrides only the events it needs. ModHookRegistry calls them on every
 * registered instance.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Modding;

public interface IModHooks
{
    void OnTick(GameWorld world, int deltaMinutes) { }

    void OnBreach(GameWorld world, string scpId, Guid roomId) { }

    /// <summary>
    /// When reached through ModHookRegistry, this runs after incident tracking and memetic
    /// escalation have already processed the resolution.
    /// </summary>
    void OnBreachResolved(GameWorld world, string scpId, Guid roomId) { }

    void OnMonthlySettlement(GameWorld world) { }

    void OnAssignScp(GameWorld world, string scpId, Guid roomId) { }

    /// <summary>新任务进入候选池后调用。</summary>
    void OnMissionOffered(GameWorld world, ActiveMission mission) { }

    /// <summary>任务结束（成功/失败）调用。</summary>
    void OnMissionCompleted(GameWorld world, ActiveMission mission, bool success) { }

    /// <summary>续订积分达到里程碑时调用。</summary>
    void OnRenewalMilestoneComplete(GameWorld world, int milestone) { }

    /// <summary>MTF 返程或行动完成时调用。</summary>
    void OnMtfReturn(GameWorld world, MtfDispatchResult result, string scpId, Guid? squadId = null, string? taskForceId = null) { }
}
