using System.Collections.Generic;

namespace FendeZa.Core.Modding.Declarative;

/// <summary>
/// <c>type: EventScript</c> 条目的强类型模型。
/// </summary>
public sealed class EventScriptDefinition
{
    /// <summary>
    /// Comment this the same way as the event package id: it identifies the entry and is required.
    /// </summary>
    public required string Id { get; init; }
    public required string Title { get; init; }

    /// <summary>事件描述。</summary>
    public string Message { get; init; } = "";

    /// <summary>Info / Warning / Threat / Critical / Containment。</summary>
    public string Severity { get; init; } = "Info";

    /// <summary>重复触发冷却（游戏分钟）。</summary>
    public int CooldownMinutes { get; init; }

    /// <summary>是否每天最多触发一次。</summary>
    public bool OncePerDay { get; init; }

    /// <summary>条件字典，由 <see cref="ConditionEvaluator"/> 评估。</summary>
    public Dictionary<string, object> When { get; init; } = new();

    /// <summary>效果列表。</summary>
    public List<Dictionary<string, object>> Then { get; init; } = new();
}
