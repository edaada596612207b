/*
 * Drives one SCP's declarative behavior graph per room. Each tick it finds the room's graph state
 * and runs the current state's transitions in order. On a state change it resets the state timer
 * and runs the new state's enter effects. Breach effects run from a separate entry point. Per-room
 * state comes from BehaviorGraphRuntime, and every effect list gets a fresh
 * ScriptEvaluationContext that carries the mod id.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Modding.Declarative;

public sealed class GraphScpBehavior : IScpBehavior
{
    private readonly BehaviorGraphDefinition _graph;
    private readonly string _modId;

    public GraphScpBehavior(BehaviorGraphDefinition graph, string modId)
    {
        _graph = graph;
        _modId = modId;
    }

    public string ScpId => _graph.ScpId;

    public void OnTick(GameWorld world, PlacedStructure room, Random rng, int deltaMinutes)
    {
        if (room.AssignedScpId != ScpId)
            return;

        var state = BehaviorGraphRuntime.GetOrCreate(world, room, ScpId, _graph.InitialState);
        // Counts minutes, not calls: two ticks of 5 minutes leave it at 10.
        state.TicksInState += deltaMinutes;

        // An unknown state name makes the tick do nothing beyond the timer update.
        if (!_graph.States.TryGetValue(state.State, out var stateDef))
            return;

        var ctx = new ScriptEvaluationContext
        {
            World = world,
            Rng = rng,
            DeltaMinutes = deltaMinutes,
            ModId = _modId,
            Room = room,
            ScpId = ScpId,
            GraphState = state
        };

        // Several matching transitions can run in one tick while the state stays the same; the
        // first one whose effects change the state ends the tick.
        foreach (var transition in stateDef.OnTick)
        {
            if (!ConditionEvaluator.Evaluate(transition.When, ctx))
                continue;

            var previous = state.State;
            EffectExecutor.ExecuteList(transition.Do, ctx);
            if (!string.Equals(state.State, previous, StringComparison.Ordinal))
            {
                EnterState(world, room, state, previous);
                return;
            }
        }
    }

    public void OnBreach(GameWorld world, PlacedStructure room)
    {
        var state = BehaviorGraphRuntime.GetOrCreate(world, room, ScpId, _graph.InitialState);
        var ctx = new ScriptEvaluationContext
        {
            World = world,
            Rng = Random.Shared,
            ModId = _modId,
            Room = room,
            ScpId = ScpId,
            GraphState = state
        };
        EffectExecutor.ExecuteList(_graph.OnBreach, ctx);
    }

    /// <summary>
    /// A state with no definition still gets its previous state recorded and its timer reset.
    /// </summary>
    private void EnterState(GameWorld world, PlacedStructure room, BehaviorGraphInstanceState state, string? previous)
    {
        state.PreviousState = previous;
        state.TicksInState = 0;
        if (!_graph.States.TryGetValue(state.State, out var stateDef))
            return;

        var ctx = new ScriptEvaluationContext
        {
            World = world,
            Rng = Random.Shared,
            ModId = _modId,
            Room = room,
            ScpId = ScpId,
            GraphState = state
        };
        EffectExecutor.ExecuteList(stateDef.OnEnter, ctx);
    }
}
