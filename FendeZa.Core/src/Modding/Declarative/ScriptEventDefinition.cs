/*
 * Adapts a scripted event definition to IEventDefinition. TryTrigger first checks per-id cooldowns
 * kept in world dictionaries, then evaluates the When condition. OnTriggered runs the Then effects
 * and only afterwards records the cooldown. Both methods build a fresh ScriptEvaluationContext
 * carrying the mod id and cooldown settings.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Modding.Declarative;

/// <summary>
///     YAML 脚本事件定义 — 实现 IEventDefinition 接口
/// </summary>
public sealed class ScriptEventDefinition : IEventDefinition
{
    private readonly EventScriptDefinition _def;
    private readonly string _modId;

    public ScriptEventDefinition(EventScriptDefinition def, string modId)
    {
        _def = def;
        _modId = modId;
    }

    public string Id => _def.Id;
    public string Title => _def.Title;
    public GameEventSeverity Severity => ParseSeverity(_def.Severity);

    public bool TryTrigger(GameWorld world, Random rng)
    {
        // 检查冷却
        if (IsOnCooldown(world))
            return false;

        var ctx = new ScriptEvaluationContext
        {
            World = world,
            Rng = rng,
            DeltaMinutes = 3,
            ModId = _modId,
            EventId = _def.Id,
            CooldownMinutes = _def.CooldownMinutes,
            OncePerDay = _def.OncePerDay
        };

        return ConditionEvaluator.Evaluate(_def.When, ctx);
    }

    public string GetMessage(GameWorld world)
    {
        if (!string.IsNullOrEmpty(_def.Message))
            return _def.Message;
        return _def.Title;
    }

    public void OnTriggered(GameWorld world)
    {
        // Unlike TryTrigger, this context uses Random.Shared and leaves DeltaMinutes at 0.
        var ctx = new ScriptEvaluationContext
        {
            World = world,
            Rng = Random.Shared,
            ModId = _modId,
            EventId = _def.Id,
            CooldownMinutes = _def.CooldownMinutes,
            OncePerDay = _def.OncePerDay
        };

        EffectExecutor.ExecuteList(_def.Then, ctx);
        SetCooldown(world);
    }

    private bool IsOnCooldown(GameWorld world)
    {
        // A trigger on day 12 blocks further triggers until GameDay becomes 13.
        if (_def.OncePerDay)
        {
            if (world.EventScriptLastDay.TryGetValue(_def.Id, out var lastDay) && lastDay == world.GameDay)
                return true;
        }

        // A value of 0 or less turns this check off; a trigger at minute 1000 with a cooldown of
        // 60 blocks until minute 1060.
        if (_def.CooldownMinutes > 0)
        {
            if (world.EventScriptCooldownUntil.TryGetValue(_def.Id, out var until) && world.GameMinute < until)
                return true;
        }

        return false;
    }

    private void SetCooldown(GameWorld world)
    {
        if (_def.OncePerDay)
            world.EventScriptLastDay[_def.Id] = world.GameDay;
        if (_def.CooldownMinutes > 0)
            world.EventScriptCooldownUntil[_def.Id] = world.GameMinute + _def.CooldownMinutes;
    }

    /// <summary>
    /// Matching ignores case; null or unknown values fall back to Info.
    /// </summary>
    private static GameEventSeverity ParseSeverity(string value)
    {
        return value?.ToLowerInvariant() switch
        {
            "warning" => GameEventSeverity.Warning,
            "critical" => GameEventSeverity.Critical,
            _ => GameEventSeverity.Info
        };
    }
}
