/*
 * Runs player-written IF-THEN rules that can take over the site's automatic lockdown, isolation,
 * security dispatch and load-shedding responses. ExecuteBeforeResponses clears four static
 * per-tick sets and then runs every enabled rule whose condition holds, in SortOrder. Those sets
 * let each action fire at most once per tick. ApplyScriptLockdown then decides whole-site lockdown
 * and release from the Lockdown and SuggestOnly rules. The ShouldSkipDefault queries tell the
 * default responses to stand aside for any category that has an enabled rule. Everything is gated
 * on the scripting tech being unlocked, and presets seed a single rule when the list is empty.
 */
using FendeZa.Core;
using FendeZa.Core.Cassie.Protocol;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Cassie;

public static class CassieProtocolScriptSystem
{
    public const string ScriptingTechId = "tech.cassie.scripting";

    /// <summary>
    /// Each set holds the action types already handled or claimed this tick, so later matching
    /// rules with the same action do nothing. They are static, so they are shared across every
    /// GameWorld, and only ResetTickFlags empties them.
    /// </summary>
    private static readonly HashSet<CassieProtocolActionType> _lockdownHandled = new();
    private static readonly HashSet<CassieProtocolActionType> _isolateHandled = new();
    private static readonly HashSet<CassieProtocolActionType> _dispatchHandled = new();
    private static readonly HashSet<CassieProtocolActionType> _loadShedHandled = new();

    /// <summary>
    /// ExecuteBeforeResponses calls this first each tick. Without it, an action that fired once
    /// would stay suppressed on every later tick.
    /// </summary>
    public static void ResetTickFlags()
    {
        _lockdownHandled.Clear();
        _isolateHandled.Clear();
        _dispatchHandled.Clear();
        _loadShedHandled.Clear();
    }

    public static bool IsScriptingUnlocked(GameWorld world) =>
        world.UnlockedTechs.Contains(ScriptingTechId);

    /// <summary>至少一条启用规则时，由脚本表驱动响应。</summary>
    public static bool HasCustomRules(GameWorld world)
    {
        // All three checks must pass. A non-empty list whose rules are all disabled still counts
        // as having no custom rules, so the default responses keep running.
        return IsScriptingUnlocked(world)
            && world.CassieProtocol.CustomProtocolEnabled
            && world.CassieProtocol.Rules.Any(r => r.Enabled);
    }

    public static bool HasRulesForCategory(GameWorld world, ProtocolActionCategory category)
    {
        if (!HasCustomRules(world))
            return false;

        // Categories come from GetCategory. Shelter rules map to Other, so they never make a
        // ShouldSkipDefault query return true.
        return world.CassieProtocol.Rules.Any(r =>
            r.Enabled && GetCategory(r.Action) == category);
    }

    public static void EnsureDefaultPresets(GameWorld world)
    {
        if (!IsScriptingUnlocked(world))
            return;

        // Any existing rule, even a disabled one, blocks seeding, so a player's own list is never
        // overwritten here.
        if (world.CassieProtocol.Rules.Count > 0)
            return;

        ApplyPreset(world, CassieProtocolPreset.FoundationStandard);
    }

    public static void ApplyPreset(GameWorld world, CassieProtocolPreset preset)
    {
        // The list is cleared first, so a preset replaces every existing rule. A preset value not
        // listed below leaves the list empty, and HasCustomRules stays false even though the
        // enabled flag is set.
        world.CassieProtocol.Rules.Clear();
        var order = 0;

        switch (preset)
        {
            case CassieProtocolPreset.FoundationStandard:
                // FoundationStandard locks down at one roaming entity and Conservative waits for
                // two. SuggestOnly only announces a suggestion, also at one roaming entity.
                world.CassieProtocol.Rules.Add(MakeRule(
                    CassieProtocolConditionType.LooseCountGte, 1,
                    CassieProtocolActionType.Lockdown, order++));
                break;
            case CassieProtocolPreset.Conservative:
                world.CassieProtocol.Rules.Add(MakeRule(
                    CassieProtocolConditionType.LooseCountGte, 2,
                    CassieProtocolActionType.Lockdown, order++));
                break;
            case CassieProtocolPreset.SuggestOnly:
                world.CassieProtocol.Rules.Add(MakeRule(
                    CassieProtocolConditionType.LooseCountGte, 1,
                    CassieProtocolActionType.SuggestOnly, order++));
                break;
        }

        world.CassieProtocol.CustomProtocolEnabled = true;
    }

    public static bool TryAddRule(GameWorld world, CassieProtocolRule rule, out string? message)
    {
        message = null;
        if (!IsScriptingUnlocked(world))
        {
            message = "尚未解锁协议脚本科研。";
            return false;
        }

        // The cap counts disabled rules too. A rejected rule is not modified.
        if (world.CassieProtocol.Rules.Count >= 12)
        {
            message = "最多 12 条规则。";
            return false;
        }

        // The new order is the current maximum plus one rather than the count, so gaps left by
        // removed rules cannot cause duplicates. For example, existing orders 0 and 3 give the new
        // rule 4. Any SortOrder the caller set is overwritten.
        rule.SortOrder = world.CassieProtocol.Rules.Count > 0
            ? world.CassieProtocol.Rules.Max(r => r.SortOrder) + 1
            : 0;
        world.CassieProtocol.Rules.Add(rule);
        world.CassieProtocol.CustomProtocolEnabled = true;
        return true;
    }

    /// <summary>在默认响应前评估规则；锁门 / 隔离 / 安保 / 削荷由脚本接管。</summary>
    public static void ExecuteBeforeResponses(GameWorld world, CassieDirector director)
    {
        // The flags are cleared before the early return, so nothing handled on an earlier tick
        // carries over even when scripting is off.
        ResetTickFlags();
        if (!HasCustomRules(world))
            return;

        // ApplyScriptLockdown owns the lockdown actions, so they are marked handled before the rules run.
        if (HasRulesForCategory(world, ProtocolActionCategory.Lockdown))
        {
            _lockdownHandled.Add(CassieProtocolActionType.Lockdown);
            _lockdownHandled.Add(CassieProtocolActionType.ReleaseLockdown);
            _lockdownHandled.Add(CassieProtocolActionType.SuggestOnly);
        }

        // Every enabled rule whose condition holds is run, not just the first one. For rules with
        // equal SortOrder, OrderBy is stable, so they keep their list order.
        foreach (var rule in world.CassieProtocol.Rules
            .Where(r => r.Enabled)
            .OrderBy(r => r.SortOrder))
        {
            if (!EvaluateCondition(world, rule))
                continue;

            ExecuteRule(world, director, rule);
        }
    }

    /// <summary>按脚本规则决定全站封锁与解封。</summary>
    public static void ApplyScriptLockdown(
        GameWorld world,
        CassieDirector director,
        bool needsAutoLockdown,
        int looseCount)
    {
        if (!HasRulesForCategory(world, ProtocolActionCategory.Lockdown))
            return;

        // ExecuteBeforeResponses has already marked the three lockdown actions handled for this
        // tick, under the same condition, so the rules leave the lockdown to this path.

        var shouldLockdown = world.CassieProtocol.Rules
            .Where(r => r.Enabled && r.Action is CassieProtocolActionType.Lockdown or CassieProtocolActionType.SuggestOnly)
            .OrderBy(r => r.SortOrder)
            .Any(r => EvaluateCondition(world, r));

        // The shouldLockdown query above is true when any enabled Lockdown or SuggestOnly rule
        // matches; ReleaseLockdown rules play no part here. If the site is already locked and a
        // rule still matches, neither branch below acts.
        if (shouldLockdown && !director.IsLockdownActive)
        {
            var suggestRule = world.CassieProtocol.Rules
                .Where(r => r.Enabled && r.Action == CassieProtocolActionType.SuggestOnly)
                .OrderBy(r => r.SortOrder)
                .FirstOrDefault(r => EvaluateCondition(world, r));
            // A matching SuggestOnly rule wins over a matching Lockdown rule. For example, with
            // Lockdown at two or more and SuggestOnly at one or more, three roaming entities only
            // produce a suggestion.
            if (suggestRule is not null)
            {
                EnqueueSuggest(world, director, suggestRule, "全站封锁");
                return;
            }

            // Clearing the manual flag marks this lockdown as automatic, which lets the release
            // branch below lift it later.
            director.IsManualLockdown = false;
            director.IsLockdownActive = true;
            director.Enqueue(new CassieAnnouncement
            {
                Code = "SCR-EX-01",
                Headline = "协议执行。",
                Message = looseCount > 0
                    ? "自定义协议：全站紧急封锁已启动。"
                    : "自定义协议：全站应急封锁已启动。",
                Priority = CassiePriority.Critical,
                GameMinute = world.GameMinute,
                HoldSeconds = 7.0f,
                AutonomousAction = "协议脚本：封锁",
            }, cooldownKey: "scr:lockdown", cooldownMinutes: 120);
            // Non-combat personnel are sent to shelter as part of the same lockdown.
            CassieResponseSystem.ShelterNonCombatPersonnel(world, director, lockdown: true);
            return;
        }

        // The release needs four things: no scripted rule wants lockdown, the caller's default
        // logic does not need one, a lockdown is active, and that lockdown was not started
        // manually.
        if (!shouldLockdown && !needsAutoLockdown && director.IsLockdownActive && !director.IsManualLockdown)
        {
            director.IsLockdownActive = false;
            CassieResponseSystem.ClearShelterDirectives(world);
            director.Enqueue(new CassieAnnouncement
            {
                Code = "SCR-EX-01",
                Headline = "协议执行。",
                Message = "自定义协议：全站封锁已解除。",
                Priority = CassiePriority.Attention,
                GameMinute = world.GameMinute,
                HoldSeconds = 5.0f,
                AutonomousAction = "协议脚本：解封",
            }, cooldownKey: "scr:unlock", cooldownMinutes: 30);
        }
    }

    /// <summary>
    /// Each query is true exactly when an enabled rule of that category exists while custom rules
    /// are active.
    /// </summary>
    public static bool ShouldSkipDefaultLockdown(GameWorld world) =>
        HasRulesForCategory(world, ProtocolActionCategory.Lockdown);

    public static bool ShouldSkipDefaultIsolation(GameWorld world) =>
        HasRulesForCategory(world, ProtocolActionCategory.Isolate);

    public static bool ShouldSkipDefaultDispatch(GameWorld world) =>
        HasRulesForCategory(world, ProtocolActionCategory.Dispatch);

    public static bool ShouldSkipDefaultLoadShed(GameWorld world) =>
        HasRulesForCategory(world, ProtocolActionCategory.LoadShed);

    private static void ExecuteRule(GameWorld world, CassieDirector director, CassieProtocolRule rule)
    {
        var summary = FormatRuleSummary(rule);
        var actionLabel = GetActionLabel(rule.Action);

        // In each guarded case below, Record runs only when the Can check passed. The action is
        // added to its set either way, so a failed precondition still blocks later rules with the
        // same action for the rest of the tick.
        switch (rule.Action)
        {
            case CassieProtocolActionType.Lockdown:
                // Lockdown and ReleaseLockdown share one set with SuggestOnly. Each action is
                // keyed separately, but ExecuteBeforeResponses pre-marks all three for
                // ApplyScriptLockdown whenever a lockdown-category rule is enabled.
                if (!_lockdownHandled.Contains(rule.Action))
                {
                    if (!director.IsLockdownActive && CassieResponseSystem.CanManualLockdown(world, out _))
                    {
                        // The Try result is ignored, so the record says executed whenever the Can
                        // check passed.
                        CassieResponseSystem.TryManualLockdown(world, out _);
                        Record(world, summary, actionLabel, executed: true);
                    }
                    _lockdownHandled.Add(rule.Action);
                }
                break;

            case CassieProtocolActionType.ReleaseLockdown:
                if (!_lockdownHandled.Contains(rule.Action))
                {
                    if (director.IsLockdownActive
                        && CassieResponseSystem.CanManualReleaseLockdown(world, out _))
                    {
                        CassieResponseSystem.TryManualReleaseLockdown(world, out _);
                        Record(world, summary, actionLabel, executed: true);
                    }
                    _lockdownHandled.Add(rule.Action);
                }
                break;

            case CassieProtocolActionType.Isolate:
                if (!_isolateHandled.Contains(rule.Action))
                {
                    if (CassieIsolationResponse.CanManualSeal(world, out _))
                    {
                        CassieIsolationResponse.TryManualSeal(world, out _);
                        Record(world, summary, actionLabel, executed: true);
                    }
                    _isolateHandled.Add(rule.Action);
                }
                break;

            case CassieProtocolActionType.DispatchSecurity:
                if (!_dispatchHandled.Contains(rule.Action))
                {
                    if (CassieResponseSystem.CanManualDispatchSecurity(world, out _))
                    {
                        CassieResponseSystem.TryManualDispatchSecurity(world, out _);
                        Record(world, summary, actionLabel, executed: true);
                    }
                    _dispatchHandled.Add(rule.Action);
                }
                break;

            // Shelter has no per-tick set, so several matching Shelter rules each shelter
            // personnel and each write a record.
            case CassieProtocolActionType.Shelter:
                CassieResponseSystem.ShelterNonCombatPersonnel(world, director, lockdown: true);
                Record(world, summary, actionLabel, executed: true);
                break;

            case CassieProtocolActionType.LoadShed:
                if (!_loadShedHandled.Contains(rule.Action))
                {
                    if (CassiePowerResponse.CanManualLoadShedding(world, out _))
                    {
                        CassiePowerResponse.TryManualLoadShedding(world, out _);
                        Record(world, summary, actionLabel, executed: true);
                    }
                    _loadShedHandled.Add(rule.Action);
                }
                break;

            case CassieProtocolActionType.SuggestOnly:
                if (!_lockdownHandled.Contains(rule.Action))
                {
                    EnqueueSuggest(world, director, rule, actionLabel);
                    // This is recorded with executed set to false because it only announces and
                    // changes no site state.
                    Record(world, summary, actionLabel, executed: false);
                    _lockdownHandled.Add(rule.Action);
                }
                break;
        }
    }

    private static void EnqueueSuggest(
        GameWorld world,
        CassieDirector director,
        CassieProtocolRule rule,
        string actionLabel)
    {
        // The cooldown key includes the rule Id, so each suggest rule has its own key.
        director.Enqueue(new CassieAnnouncement
        {
            Code = "SCR-SUG-01",
            Headline = "协议建议。",
            Message = $"自定义协议建议：{actionLabel}（{FormatRuleSummary(rule)}）。请主管确认是否执行。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 6.0f,
        }, cooldownKey: $"scr:sug:{rule.Id}", cooldownMinutes: 30);
    }

    private static void Record(GameWorld world, string summary, string actionLabel, bool executed)
    {
        // Each execution is written to both the protocol's own log and the shared command history.
        world.CassieProtocol.RecordExecution(world.GameMinute, summary, actionLabel, executed);
        CassieCommandHistorySystem.RecordProtocolExecution(world, summary, actionLabel, executed);
    }

    private static bool EvaluateCondition(GameWorld world, CassieProtocolRule rule)
    {
        // AuditBelow is a strict less-than, while every other threshold test is greater-or-equal.
        // The power deficit is clamped at zero; for example, 120 consumed and 100 generated gives
        // 20, which passes a threshold of 15. A surplus gives 0, so a threshold of 0 always
        // passes. ObjectFailureAny ignores Threshold, and an unknown condition is false.
        return rule.Condition switch
        {
            CassieProtocolConditionType.LooseCountGte =>
                ScpBreachQuery.CountRoamingEntities(world) >= rule.Threshold,
            CassieProtocolConditionType.ThreatLevelGte =>
                world.SiteThreatLevel >= rule.Threshold,
            CassieProtocolConditionType.PowerDeficitGte =>
                Math.Max(0, world.PowerConsumed - world.PowerGenerated) >= rule.Threshold,
            CassieProtocolConditionType.UnpoweredContainmentGte =>
                CassieDirector.CountUnpoweredContainment(world) >= rule.Threshold,
            CassieProtocolConditionType.ObjectFailureAny =>
                ScpBreachQuery.CountInPlaceFailures(world) > 0,
            CassieProtocolConditionType.SpecificScpLoose =>
                !string.IsNullOrEmpty(rule.ScpId)
                && world.ScpEntities.Any(e => e.IsLoose && e.ScpDefinitionId == rule.ScpId),
            CassieProtocolConditionType.AuditBelow =>
                world.SiteAuditRating < rule.Threshold,
            _ => false,
        };
    }

    /// <summary>
    /// Rules built here start enabled and leave ScpId unset, which is why presets only use
    /// count-based conditions.
    /// </summary>
    private static CassieProtocolRule MakeRule(
        CassieProtocolConditionType condition,
        int threshold,
        CassieProtocolActionType action,
        int sortOrder)
        => new()
        {
            Condition = condition,
            Threshold = threshold,
            Action = action,
            SortOrder = sortOrder,
            Enabled = true,
        };

    /// <summary>
    /// For example, the FoundationStandard rule reads "失控实体 ≥ 1 → 全站封锁".
    /// </summary>
    public static string FormatRuleSummary(CassieProtocolRule rule)
        => $"{GetConditionLabel(rule.Condition)} {FormatThreshold(rule)} → {GetActionLabel(rule.Action)}";

    /// <summary>
    /// Values not listed fall back to the enum name, for this and GetActionLabel.
    /// </summary>
    public static string GetConditionLabel(CassieProtocolConditionType condition) => condition switch
    {
        CassieProtocolConditionType.LooseCountGte => "失控实体 ≥",
        CassieProtocolConditionType.ThreatLevelGte => "威胁等级 ≥",
        CassieProtocolConditionType.PowerDeficitGte => "电力缺口 ≥",
        CassieProtocolConditionType.UnpoweredContainmentGte => "失电收容 ≥",
        CassieProtocolConditionType.ObjectFailureAny => "物品失效",
        CassieProtocolConditionType.SpecificScpLoose => "指定 SCP 失控",
        CassieProtocolConditionType.AuditBelow => "审计 <",
        _ => condition.ToString(),
    };

    public static string GetActionLabel(CassieProtocolActionType action) => action switch
    {
        CassieProtocolActionType.Lockdown => "全站封锁",
        CassieProtocolActionType.ReleaseLockdown => "解除封锁",
        CassieProtocolActionType.Isolate => "事故区隔离",
        CassieProtocolActionType.DispatchSecurity => "安保拦截",
        CassieProtocolActionType.Shelter => "人员避险",
        CassieProtocolActionType.LoadShed => "负荷削减",
        CassieProtocolActionType.SuggestOnly => "建议封锁",
        _ => action.ToString(),
    };

    /// <summary>
    /// ObjectFailureAny has no threshold text. SpecificScpLoose shows the SCP id instead of the
    /// number.
    /// </summary>
    private static string FormatThreshold(CassieProtocolRule rule)
    {
        return rule.Condition switch
        {
            CassieProtocolConditionType.ObjectFailureAny => "",
            CassieProtocolConditionType.SpecificScpLoose =>
                worldScpLabel(rule.ScpId),
            _ => rule.Threshold.ToString(),
        };
    }

    /// <summary>
    /// The SCP id is shown in upper case, or as "?" when it is missing.
    /// </summary>
    private static string worldScpLabel(string? scpId) =>
        string.IsNullOrEmpty(scpId) ? "?" : scpId.ToUpperInvariant();

    public enum ProtocolActionCategory
    {
        None,
        Lockdown,
        Isolate,
        Dispatch,
        LoadShed,
        Other,
    }

    /// <summary>
    /// SuggestOnly is grouped with Lockdown, so an enabled suggest rule alone suppresses the
    /// default lockdown. Shelter and any other action map to Other.
    /// </summary>
    private static ProtocolActionCategory GetCategory(CassieProtocolActionType action) => action switch
    {
        CassieProtocolActionType.Lockdown or CassieProtocolActionType.ReleaseLockdown or CassieProtocolActionType.SuggestOnly
            => ProtocolActionCategory.Lockdown,
        CassieProtocolActionType.Isolate => ProtocolActionCategory.Isolate,
        CassieProtocolActionType.DispatchSecurity => ProtocolActionCategory.Dispatch,
        CassieProtocolActionType.LoadShed => ProtocolActionCategory.LoadShed,
        _ => ProtocolActionCategory.Other,
    };

    public static void OnScriptingUnlocked(GameWorld world)
    {
        // The announcement is sent through world.Cassie and is sent even when the rule list
        // already had rules and no preset was seeded.
        EnsureDefaultPresets(world);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "SCR-00",
            Headline = "系统通告。",
            Message = "协议脚本模块已上线。可在 C.A.S.S.I.E 面板编辑 IF-THEN 响应规则。",
            Priority = CassiePriority.Attention,
            GameMinute = world.GameMinute,
            HoldSeconds = 6.0f,
        }, cooldownKey: "scr:unlock", cooldownMinutes: 0);
    }
}
