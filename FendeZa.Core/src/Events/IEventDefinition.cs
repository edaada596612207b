/*
 * Contract polled by EventRegistry. The two default members let an implementer supply only Id,
 * Title, Severity and TryTrigger.
 */
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Events;

// 单个游戏事件的定义。实现此接口以定义叙事事件、资源压力事件、随机事件等。
public interface IEventDefinition
{
    string Id { get; }
    string Title { get; }
    GameEventSeverity Severity { get; }

    // 判断是否满足触发条件（被 Process 每次检查时调用）
    bool TryTrigger(GameWorld world, Random rng);

    // 触发时生成的消息文本。默认直接返回 Title。
    string GetMessage(GameWorld world) => Title;

    // 可选：事件触发后的世界状态修改。
    void OnTriggered(GameWorld world) { }
}
