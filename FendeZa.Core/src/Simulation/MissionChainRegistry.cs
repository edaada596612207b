/*
 * Defines two fixed three-step contract chains and the lookups around them. Get finds a chain by
 * id, and PickNewChain draws uniformly among chains whose ids are not yet in the world's completed
 * set. ResolveStep returns a chain step and, for research steps, fills in a concrete locked tech
 * at run time. The chain definitions are shared static instances, so a resolved step is a copy
 * made with a record with-expression rather than a change to the stored step.
 */
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>两条固定连续委任链（S8.3）。</summary>
public static class MissionChainRegistry
{
    public const int GuaranteedOfferHours = 48;

    public static readonly MissionChainDefinition Containment = new(
        "chain.containment",
        "收容纪律链",
        [
            new MissionChainStep(
                MissionType.ContainScp,
                "收容扩容（链 1/3）",
                "30 天内至少收容 2 个 SCP。",
                2,
                30,
                100000m,
                50000m),
            new MissionChainStep(
                MissionType.NoBreachDays,
                "零突破维持（链 2/3）",
                "连续 14 天无收容失效。",
                14,
                21,
                80000m,
                40000m),
            new MissionChainStep(
                MissionType.ResearchTech,
                "研究框架收官（链 3/3）",
                "解锁指定锁定科技。",
                1,
                30,
                90000m,
                45000m)
        ],
        CompletionReward: 50000m,
        CompletionAuditBonus: 5);

    public static readonly MissionChainDefinition Operations = new(
        "chain.operations",
        "运营编制链",
        [
            new MissionChainStep(
                MissionType.SecurityStaff,
                "安保编制达标（链 1/3）",
                "站点安保人员编制须达到 4 人。",
                4,
                21,
                55000m,
                25000m),
            new MissionChainStep(
                MissionType.ObservationCompliance,
                "观察规程维持（链 2/3）",
                "7 天内视线观察类 SCP 无收容突破。",
                7,
                14,
                70000m,
                35000m),
            new MissionChainStep(
                MissionType.HeadcountGrant,
                "编制扩张核准（链 3/3）",
                "在编内人员达到当前 O5 核准编制上限。",
                1,
                21,
                65000m,
                30000m)
        ],
        CompletionReward: 45000m,
        CompletionAuditBonus: 5);

    /// <summary>
    /// Get and PickNewChain search only this array, so a chain defined above but left out here can
    /// never be looked up or offered.
    /// </summary>
    private static readonly MissionChainDefinition[] All = [Containment, Operations];

    public static MissionChainDefinition? Get(string? id)
    {
        // A null or empty id, such as a mission with no ChainId, yields null without searching.
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return All.FirstOrDefault(c => c.Id == id);
    }

    public static MissionChainDefinition? PickNewChain(GameWorld world, Random rng)
    {
        var available = All.Where(c => !world.CompletedMissionChainIds.Contains(c.Id)).ToList();
        // Once every chain id is in CompletedMissionChainIds, no chain is offered; with one chain
        // left, rng.Next(1) always picks it.
        if (available.Count == 0)
        {
            return null;
        }

        return available[rng.Next(available.Count)];
    }

    /// <summary>链内科技步骤：运行时填入具体锁定科技。</summary>
    public static MissionChainStep ResolveStep(MissionChainDefinition chain, int stepIndex, GameWorld world)
    {
        var step = chain.Steps[stepIndex];
        if (step.Type != MissionType.ResearchTech)
        {
            return step;
        }

        // Takes the first registry tech not yet unlocked, so the target depends on the enumeration
        // order of the registry's values.
        var target = world.TechRegistry.All.Values
            .FirstOrDefault(t => !world.UnlockedTechs.Contains(t.Id));
        // If every tech is already unlocked, the step is returned unchanged and this method sets
        // no TargetTechId.
        if (target == null)
        {
            return step;
        }

        return step with
        {
            Description = $"解锁科技「{target.Name}」。",
            TargetTechId = target.Id
        };
    }
}
