/*
 * Keeps per-package runtime state in world.EventPackageStates, keyed by package id, and drives
 * each package's phase machine. GetOrCreate registers a state and can run the initial phase's
 * onEnter. Tick adds elapsed minutes and runs the effects of matching onTick rules through
 * ConditionEvaluator and EffectExecutor until one changes the phase. EnterPhase runs onEnter
 * effects, while Restore and Export convert to and from save snapshots. States whose package or
 * phase is not registered are kept but not ticked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Modding.Declarative;

/// <summary>某个 <see cref="EventPackageDefinition"/> 在游戏内的可变运行时状态（对应存档）。</summary>
public sealed class EventPackageInstanceState
{
    /// <summary>关联的事件包定义 ID。</summary>
    public required string PackageId { get; init; }

    /// <summary>当前阶段名。</summary>
    public string Phase { get; set; } = "";

    /// <summary>当前阶段已经过的游戏分钟数。</summary>
    public int TicksInPhase { get; set; }

    /// <summary>包级变量字典，供脚本使用（如 setVar / addVar）。</summary>
    public Dictionary<string, int> Vars { get; }
        = new(StringComparer.Ordinal);
}

/// <summary>存档用的 <see cref="EventPackageInstanceState"/> 快照。</summary>
public sealed class EventPackageInstanceStateSave
{
    public required string PackageId { get; init; }
    public required string Phase { get; init; }
    public int TicksInPhase { get; init; }
    public Dictionary<string, int> Vars { get; init; }
        = new(StringComparer.Ordinal);
}

/// <summary>
/// 处理事件包的阶段机 Tick 逻辑。
/// </summary>
public static class EventPackageRuntime
{
    /// <summary>
    /// 获取或创建某个事件包的运行时状态。
    /// 新建时自动进入 <c>InitialPhase</c> 并执行 <c>onEnter</c>。
    /// </summary>
    public static EventPackageInstanceState GetOrCreate(
        GameWorld world,
        EventPackageDefinition def,
        bool runOnEnter = true)
    {
        // An existing state is returned unchanged and runOnEnter is then ignored.
        if (world.EventPackageStates.TryGetValue(def.Id, out var existing))
            return existing;

        var state = new EventPackageInstanceState
        {
            PackageId = def.Id,
            Phase = def.InitialPhase
        };
        // The state is stored before onEnter runs, so a startPackage of this same id inside
        // onEnter finds it instead of recursing.
        world.EventPackageStates[def.Id] = state;

        if (runOnEnter)
            EnterPhase(world, def, state, previousPhase: null, rng: Random.Shared, deltaMinutes: 0);

        return state;
    }

    /// <summary>
    /// 按包 ID 与初始阶段获取或创建运行时状态，不执行 <c>onEnter</c>。
    /// </summary>
    public static EventPackageInstanceState GetOrCreate(
        GameWorld world,
        string packageId,
        string initialPhase)
    {
        // Same lookup-then-insert as above, with no definition, so no onEnter is run.
        if (world.EventPackageStates.TryGetValue(packageId, out var existing))
            return existing;
        var state = new EventPackageInstanceState { PackageId = packageId, Phase = initialPhase };
        world.EventPackageStates[packageId] = state;
        return state;
    }

    /// <summary>Tick 所有已激活事件包，处理阶段时间点规则。</summary>
    public static void Tick(GameWorld world, Random rng, int deltaMinutes)
    {
        // Effects such as startPackage can add states while ticking, so a copied list is iterated;
        // states added this pass are first ticked next time.
        var snapshot = world.EventPackageStates.Values.ToList();
        foreach (var state in snapshot)
        {
            if (!world.EventPackageRegistry.TryGet(state.PackageId, out var def)) continue;
            if (!def.Phases.TryGetValue(state.Phase, out var phaseDef)) continue;

            // Minutes are added before the conditions are evaluated: two ticks of 5 minutes give
            // 10 when the second tick's rules are checked.
            state.TicksInPhase += deltaMinutes;
            var ctx = CreateContext(world, rng, deltaMinutes, def, state);

            foreach (var transition in phaseDef.OnTick)
            {
                // Rules are checked in list order, and every matching rule runs its effects until
                // one of them changes the phase.
                if (!ConditionEvaluator.Evaluate(transition.When, ctx)) continue;

                var prevPhase = state.Phase;
                EffectExecutor.ExecuteList(transition.Do, ctx);

                // setPhase 已进入新阶段并执行其 onEnter；
                // 避免同一 phaseDef.OnTick 里的其他规则再被触发导致二次跳转。
                if (!string.Equals(state.Phase, prevPhase, StringComparison.Ordinal))
                    break;
            }
        }
    }

    /// <summary>手动进入某阶段：重置 TicksInPhase 并执行 <c>onEnter</c>。</summary>
    public static void EnterPhase(
        GameWorld world,
        EventPackageDefinition def,
        EventPackageInstanceState state,
        string? previousPhase,
        Random rng,
        int deltaMinutes)
    {
        // The counter is reset even when the phase is undefined, in which case no effects run.
        state.TicksInPhase = 0;
        if (!def.Phases.TryGetValue(state.Phase, out var phaseDef))
            return;

        var ctx = CreateContext(world, rng, deltaMinutes, def, state);
        EffectExecutor.ExecuteList(phaseDef.OnEnter, ctx);
    }

    /// <summary>将存档数据还原到世界。</summary>
    public static void Restore(GameWorld world, IEnumerable<EventPackageInstanceStateSave> saves)
    {
        // Existing states are discarded first. A save list with repeated ids keeps the last entry,
        // and onEnter is not rerun for restored phases.
        world.EventPackageStates.Clear();
        foreach (var save in saves)
        {
            var state = new EventPackageInstanceState
            {
                PackageId = save.PackageId,
                Phase = save.Phase,
                TicksInPhase = save.TicksInPhase
            };
            foreach (var (k, v) in save.Vars)
                state.Vars[k] = v;
            world.EventPackageStates[save.PackageId] = state;
        }
    }

    /// <summary>导出当前世界所有事件包运行时状态供存档使用。</summary>
    public static List<EventPackageInstanceStateSave> Export(GameWorld world) =>
        world.EventPackageStates.Values.Select(s => new EventPackageInstanceStateSave
        {
            PackageId = s.PackageId,
            Phase = s.Phase,
            TicksInPhase = s.TicksInPhase,
            Vars = new Dictionary<string, int>(s.Vars, StringComparer.Ordinal)
        }).ToList();

    /// <summary>
    /// GraphState, Room and ScpId are not set here, so package effects that depend on them, such as
    /// transition and triggerBreach, need them from elsewhere.
    /// </summary>
    private static ScriptEvaluationContext CreateContext(
        GameWorld world,
        Random rng,
        int deltaMinutes,
        EventPackageDefinition def,
        EventPackageInstanceState state) =>
        new()
        {
            World = world,
            Rng = rng,
            DeltaMinutes = deltaMinutes,
            ModId = def.ModId,
            PackageId = def.Id,
            PackageState = state
        };
}
