using System;
using System.Collections.Generic;

namespace FendeZa.Core.Modding.Declarative;

/// <summary>一个阶段的定义。</summary>
public sealed class EventPackagePhaseDefinition
{
    /// <summary>进入该阶段时执行的效果列表。</summary>
    public List<Dictionary<string, object>> OnEnter { get; init; } = new();

    /// <summary>每 Tick 检查的阶段跳转规则。</summary>
    public List<EventPackageTransitionDefinition> OnTick { get; init; } = new();
}

/// <summary>时间点规则：条件成立则执行效果列表，可选触发阶段跳转。</summary>
public sealed class EventPackageTransitionDefinition
{
    /// <summary>YAML 条件字典，同 <see cref="ConditionEvaluator"/> 所用格式。</summary>
    public Dictionary<string, object> When { get; init; } = new();

    /// <summary>
    /// 效果列表。包含 <c>{ setPhase: 阶段名 }</c> 的条目会被视为阶段跳转；
    /// 跳转后同阶段的其余规则不再检查，避免同 Tick 二次跳转。
    /// </summary>
    public List<Dictionary<string, object>> Do { get; init; } = new();
}

/// <summary>事件包的完整定义（对应 YAML 中一个 <c>type: EventPackage</c> 条目）。</summary>
public sealed class EventPackageDefinition
{
    /// <summary>
    /// Key in the registry and in the world's package states; compared ordinally, so case matters.
    /// </summary>
    public required string Id { get; init; }

    public required string Title { get; init; }

    /// <summary>进入事件包时的初始阶段名。</summary>
    public required string InitialPhase { get; init; }

    /// <summary>阶段集合：键为阶段名，值为阶段定义。</summary>
    public Dictionary<string, EventPackagePhaseDefinition> Phases { get; init; }
        = new(StringComparer.Ordinal);

    /// <summary>来源模组 ID。</summary>
    public string? ModId { get; init; }
}
