/*
 * Holds event definitions in registration order. On each Process call, every definition that
 * triggers posts a world event and then applies its side effects.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Events;

// 事件注册表：管理所有游戏事件的定义与触发调度。
// 初始为空——不含任何叙事事件。
public sealed class EventRegistry
{
    readonly List<IEventDefinition> _events = new();

    public IReadOnlyList<IEventDefinition> All => _events;

    public void Register(IEventDefinition evt)
    {
        // Ids must be unique; a duplicate throws and leaves the list unchanged.
        if (_events.Any(e => e.Id == evt.Id))
            throw new InvalidOperationException($"事件 ID 已存在: {evt.Id}");
        _events.Add(evt);
    }

    // 检查每个事件定义的触发条件，满足则触发。
    public void Process(GameWorld world, Random rng, int deltaMinutes)
    {
        foreach (var evt in _events)
        {
            if (!evt.TryTrigger(world, rng)) continue;
            world.AddEvent(evt.Title, evt.GetMessage(world), evt.Severity, GameEventCategory.Unknown);
            evt.OnTriggered(world);
        }
    }

    public void Unregister(string id)
    {
        _events.RemoveAll(e => e.Id == id);
    }

    public void Clear()
    {
        _events.Clear();
    }
}
