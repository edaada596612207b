/*
 * Turns one parsed document dictionary into an EventPackageDefinition. Parse throws
 * InvalidOperationException when id or initialPhase is missing, and otherwise defaults the title
 * to the id. Each entry under phases becomes a phase definition holding its onEnter effect list
 * and the onTick rules built by ParseTransitions. The initial phase name is not checked against
 * the phase names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeZa.Core.Modding.Declarative;

/// <summary>
/// YAML → <see cref="EventPackageDefinition"/> 编译器。
/// </summary>
public static class EventPackageCompiler
{
    public static EventPackageDefinition Parse(Dictionary<string, object> doc, string? modId)
    {
        var id = DeclarativeDocumentParser.GetString(doc, "id")
                 ?? throw new InvalidOperationException("EventPackage 缺少 id。");
        var title = DeclarativeDocumentParser.GetString(doc, "title") ?? id;
        var initialPhase = DeclarativeDocumentParser.GetString(doc, "initialPhase")
                           ?? throw new InvalidOperationException($"EventPackage '{id}' 缺少 initialPhase。");

        // Without a phases section, the package has no phases, and Tick skips its state because
        // the phase lookup fails.
        var phasesDoc = DeclarativeDocumentParser.GetDict(doc, "phases")
                        ?? new Dictionary<string, object>();

        // Phase names are matched case-sensitively, so initialPhase and setPhase values must match
        // exactly.
        var phases = new Dictionary<string, EventPackagePhaseDefinition>(StringComparer.Ordinal);
        foreach (var (phaseName, phaseVal) in phasesDoc)
        {
            var phaseDict = NormalizePhaseDict(phaseVal);
            phases[phaseName] = new EventPackagePhaseDefinition
            {
                OnEnter = DeclarativeDocumentParser.GetDictList(phaseDict, "onEnter"),
                OnTick = ParseTransitions(phaseDict)
            };
        }

        return new EventPackageDefinition
        {
            Id = id,
            Title = title,
            InitialPhase = initialPhase,
            ModId = modId,
            Phases = phases
        };
    }

    /// <summary>
    /// Same conversion as NormalizeDict in EffectExecutor: non-dictionary phase values yield an
    /// empty phase with no onEnter or onTick entries.
    /// </summary>
    private static Dictionary<string, object> NormalizePhaseDict(object? phaseVal) => phaseVal switch
    {
        Dictionary<string, object> d => d,
        Dictionary<object, object> d => d.ToDictionary(
            kv => kv.Key?.ToString() ?? "", kv => kv.Value, StringComparer.OrdinalIgnoreCase),
        _ => new Dictionary<string, object>()
    };

    private static List<EventPackageTransitionDefinition> ParseTransitions(Dictionary<string, object> phaseDoc)
    {
        var transitions = new List<EventPackageTransitionDefinition>();
        foreach (var item in DeclarativeDocumentParser.GetList(phaseDoc, "onTick"))
        {
            // Unlike mail choice parsing, an onTick entry that is not a dictionary still produces
            // a rule, with an empty when and an empty do list.
            var dict = item as Dictionary<string, object>
                       ?? (item as Dictionary<object, object>)?.ToDictionary(
                           kv => kv.Key?.ToString() ?? "", kv => kv.Value, StringComparer.OrdinalIgnoreCase)
                       ?? new Dictionary<string, object>();
            transitions.Add(new EventPackageTransitionDefinition
            {
                When = DeclarativeDocumentParser.GetDict(dict, "when") ?? new Dictionary<string, object>(),
                Do = DeclarativeDocumentParser.GetDictList(dict, "do")
            });
        }
        return transitions;
    }
}
