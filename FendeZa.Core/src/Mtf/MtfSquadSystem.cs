/*
 * Creates, edits and dissolves MTF squads in the world's squad list, and reports which squads are
 * ready to deploy or selected for dispatch and recall. Every mutating method returns an (ok,
 * error) pair: error holds a player-facing message when ok is false and is null on success.
 * Membership is kept in two places, the squad's OperativeIds list and each staff member's
 * MtfSquadId, so adding, removing and disbanding each update both. Roster limits come from
 * GetMinOperatives and GetMaxOperatives, which the deploy check also uses.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Mtf;

/// <summary>编队 CRUD 与编辑、编番。</summary>
public static class MtfSquadSystem
{
    /// <summary>
    /// Needs a powered command room. The new standard squad gets a randomly generated designation,
    /// and it becomes the dispatch selection only if no squad is selected yet.
    /// </summary>
    public static (bool ok, string? error) TryCreateStandardSquad(GameWorld world)
    {
        MtfHelper.EnsureRegistry();
        if (!MtfHelper.HasCommandRoom(world))
            return (false, "需要通电的特遣队指挥室。");

        // The seed mixes the game minute with the current squad count, so a second squad formed in
        // the same minute gets a different seed: minute 1000 with 2 squads gives 1000 ^ 2 = 1002.
        var rng = new Random((int)world.GameMinute ^ world.MtfSquads.Count);
        var squad = new MtfSquad
        {
            Designation = MtfDesignationGenerator.Generate(rng),
            Kind = MtfTaskForceKind.Standard
        };
        world.MtfSquads.Add(squad);
        world.SelectedDispatchSquadId ??= squad.Id;
        world.AddEvent("特遣队组建", $"已组建标准编队 {squad.Designation}。");
        return (true, null);
    }

    /// <summary>
    /// A special squad needs a known task force id, an unlocked task force, and fewer existing
    /// squads of that id than the site cap.
    /// </summary>
    public static (bool ok, string? error) TryCreateSpecialSquad(GameWorld world, string taskForceId)
    {
        MtfHelper.EnsureRegistry();
        if (!MtfHelper.HasCommandRoom(world))
            return (false, "需要通电的特遣队指挥室。");

        var tf = MtfTaskForceRegistry.Get(taskForceId);
        if (tf == null)
            return (false, "未知特遣队类型。");
        if (!MtfTaskForceRegistry.IsUnlocked(world, tf))
            return (false, $"{tf.DisplayName} 尚未解锁。");
        if (MtfHelper.CountSquadsOfType(world, taskForceId) >= tf.MaxSquadsPerSite)
            return (false, $"{tf.DisplayName} 已达站点编制上限。");

        // Special squads use the task force display name as their designation and leave the
        // dispatch selection unchanged.
        var squad = new MtfSquad
        {
            Designation = tf.DisplayName,
            Kind = MtfTaskForceKind.Special,
            SpecialTaskForceId = taskForceId
        };
        world.MtfSquads.Add(squad);
        world.AddEvent("特遣队组建", $"已组建 {tf.DisplayName}。");
        return (true, null);
    }

    /// <summary>
    /// Only idle standard squads with rerolls left can be renamed, and each successful reroll
    /// spends one.
    /// </summary>
    public static (bool ok, string? error) TryRerollDesignation(GameWorld world, Guid squadId)
    {
        var squad = MtfHelper.GetSquad(world, squadId);
        if (squad == null)
            return (false, "编队不存在。");
        if (squad.Kind != MtfTaskForceKind.Standard)
            return (false, "仅标准编队可重新编番。");
        if (squad.RenameRollsRemaining <= 0)
            return (false, "编番次数已用尽。");
        if (squad.Status != MtfSquadStatus.Idle)
            return (false, "编队任务中，无法重新编番。");

        // The seed mixes the game minute with the squad id's hash instead of the squad count used
        // at creation.
        var rng = new Random((int)world.GameMinute ^ squadId.GetHashCode());
        squad.Designation = MtfDesignationGenerator.Generate(rng);
        squad.RenameRollsRemaining--;
        return (true, null);
    }

    /// <summary>
    /// Only personnel of type Mtf can join, and only an idle squad; staff already linked to this
    /// same squad pass the membership check.
    /// </summary>
    public static (bool ok, string? error) TryAssignOperative(GameWorld world, Guid squadId, Guid personnelId)
    {
        var squad = MtfHelper.GetSquad(world, squadId);
        if (squad == null)
            return (false, "编队不存在。");
        if (squad.Status != MtfSquadStatus.Idle)
            return (false, "编队非待命状态。");

        var staff = world.Personnel.FirstOrDefault(p => p.Id == personnelId);
        if (staff == null || staff.Type != PersonnelType.Mtf)
            return (false, "仅可编入已毕业的 MTF 队员。");
        if (staff.MtfSquadId.HasValue && staff.MtfSquadId != squadId)
            return (false, "该队员已在其他编队。");

        // Capacity is tested before the duplicate check, so re-adding someone already listed in a
        // full squad returns the full-roster error. For a standard squad the limit is 8.
        var max = GetMaxOperatives(squad);
        if (squad.OperativeIds.Count >= max)
            return (false, $"编队已满（上限 {max} 人）。");

        // The Contains guard keeps OperativeIds free of duplicates when a member is assigned
        // again.
        if (!squad.OperativeIds.Contains(personnelId))
            squad.OperativeIds.Add(personnelId);
        staff.MtfSquadId = squadId;
        return (true, null);
    }

    public static (bool ok, string? error) TryRemoveOperative(GameWorld world, Guid squadId, Guid personnelId)
    {
        var squad = MtfHelper.GetSquad(world, squadId);
        if (squad == null)
            return (false, "编队不存在。");
        if (squad.Status != MtfSquadStatus.Idle)
            return (false, "编队任务中。");

        // Remove returns false when the id is absent, so the staff link is cleared only after a
        // real removal, and a missing personnel record is tolerated.
        if (!squad.OperativeIds.Remove(personnelId))
            return (false, "该队员不在编队中。");

        var staff = world.Personnel.FirstOrDefault(p => p.Id == personnelId);
        if (staff != null)
            staff.MtfSquadId = null;
        return (true, null);
    }

    public static (bool ok, string? error) TryDisbandSquad(GameWorld world, Guid squadId)
    {
        var squad = MtfHelper.GetSquad(world, squadId);
        if (squad == null)
            return (false, "编队不存在。");
        // Only field, on-site and drill statuses block disbanding; any other status, Idle
        // included, allows it.
        if (squad.Status is MtfSquadStatus.FieldDeploy or MtfSquadStatus.OnSiteDeploy
            or MtfSquadStatus.TacticalDrill)
            return (false, "编队执行任务中。");

        // Clears each listed operative's MtfSquadId so that no personnel record still points at
        // the removed squad.
        foreach (var id in squad.OperativeIds.ToList())
        {
            var staff = world.Personnel.FirstOrDefault(p => p.Id == id);
            if (staff != null)
                staff.MtfSquadId = null;
        }

        world.MtfSquads.Remove(squad);
        // If the removed squad was the dispatch selection, the selection moves to the first
        // remaining squad, or to null when none remain.
        if (world.SelectedDispatchSquadId == squadId)
            world.SelectedDispatchSquadId = world.MtfSquads.FirstOrDefault()?.Id;
        // The recall selection moves to the first remaining squad with the mtf.epsilon-11 task
        // force id, then to the first squad, then to null.
        if (world.SelectedRecallSquadId == squadId)
            world.SelectedRecallSquadId = world.MtfSquads
                .FirstOrDefault(s => s.SpecialTaskForceId == "mtf.epsilon-11")?.Id
                ?? world.MtfSquads.FirstOrDefault()?.Id;

        return (true, null);
    }

    /// <summary>
    /// A squad is ready only if it is idle, past its availability minute, not too fatigued, at or
    /// above its minimum roster, and at or above the readiness threshold.
    /// </summary>
    public static bool IsSquadDeployReady(GameWorld world, MtfSquad squad, bool recall)
    {
        if (squad.Status != MtfSquadStatus.Idle)
            return false;
        if (world.GameMinute < squad.AvailableAfterMinute)
            return false;
        if (MtfFatigueSystem.IsTooFatigued(squad))
            return false;
        var min = GetMinOperatives(squad);
        if (squad.OperativeIds.Count < min)
            return false;
        // Recall accepts lower readiness than other deployments: a squad at 55 passes for recall
        // (50 or more) but fails otherwise (below 60).
        var threshold = recall ? 50f : 60f;
        return MtfHelper.GetSquadReadiness(world, squad) >= threshold;
    }

    /// <summary>
    /// Standard squads, and special squads with no task force id, need 4 operatives.
    /// </summary>
    public static int GetMinOperatives(MtfSquad squad)
    {
        if (squad.Kind != MtfTaskForceKind.Special || squad.SpecialTaskForceId == null)
            return 4;
        var tf = MtfTaskForceRegistry.Get(squad.SpecialTaskForceId);
        // A task force id missing from the registry falls back to 6.
        return tf?.MinOperatives ?? 6;
    }

    public static int GetMaxOperatives(MtfSquad squad)
    {
        // Uses the same branching as GetMinOperatives: 8 for standard squads, the task force's
        // MaxOperatives for special ones, and 12 if the id is not registered.
        if (squad.Kind != MtfTaskForceKind.Special || squad.SpecialTaskForceId == null)
            return 8;
        var tf = MtfTaskForceRegistry.Get(squad.SpecialTaskForceId);
        return tf?.MaxOperatives ?? 12;
    }

    public static MtfSquad? GetDefaultDispatchSquad(GameWorld world)
    {
        // If a dispatch selection is set, its lookup result is returned as is, which can be null.
        // The first squad is used only when nothing is selected.
        if (world.SelectedDispatchSquadId is { } id)
            return MtfHelper.GetSquad(world, id);
        return world.MtfSquads.FirstOrDefault();
    }

    public static MtfSquad? GetDefaultRecallSquad(GameWorld world)
    {
        // Unlike dispatch, a recall selection that no longer resolves to a squad falls back to the
        // first mtf.epsilon-11 squad, then to the first squad.
        if (world.SelectedRecallSquadId is { } id
            && MtfHelper.GetSquad(world, id) is { } selected)
            return selected;
        return world.MtfSquads.FirstOrDefault(s => s.SpecialTaskForceId == "mtf.epsilon-11")
               ?? world.MtfSquads.FirstOrDefault();
    }
}
