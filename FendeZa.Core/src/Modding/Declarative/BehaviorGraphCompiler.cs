/*
 * Compiles an SCP mod document into a pair: an ScpDefinition from its "scp" block and a
 * BehaviorGraphDefinition from its "graph" block. Both blocks are required, as are the SCP id,
 * entityKind, movementKind and the graph's initial state; a missing one throws
 * InvalidOperationException. Name, description and containment procedures are resolved through
 * ModLocalizedText with the given registry and locale. Each named state becomes a list of onEnter
 * action maps plus onTick transitions, each pairing a when map with a do list. These stay raw
 * dictionaries, in the shape ConditionEvaluator.Evaluate takes.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Localization;

namespace FendeZa.Core.Modding.Declarative;

public static class BehaviorGraphCompiler
{
    public static (ScpDefinition Definition, BehaviorGraphDefinition Graph) ParseScpDocument(
        Dictionary<string, object> doc,
        string modId,
        LocaleRegistry registry,
        string locale)
    {
        var scpDict = DeclarativeDocumentParser.GetDict(doc, "scp")
                      ?? throw new InvalidOperationException("SCP 文档缺少 scp 块。");
        var graphDict = DeclarativeDocumentParser.GetDict(doc, "graph")
                        ?? throw new InvalidOperationException("SCP 文档缺少 graph 块。");

        var id = DeclarativeDocumentParser.GetString(scpDict, "id")
                 ?? throw new InvalidOperationException("SCP 缺少 id。");

        var entityKindStr = DeclarativeDocumentParser.GetString(scpDict, "entityKind");
        var movementKindStr = DeclarativeDocumentParser.GetString(scpDict, "movementKind");
        // Unlike the other fields, these two have no default when absent. A present but
        // unrecognized value still maps to Entity or Standard below.
        if (string.IsNullOrEmpty(entityKindStr) || string.IsNullOrEmpty(movementKindStr))
        {
            throw new InvalidOperationException(
                $"SCP '{id}' 必须显式声明 entityKind 与 movementKind。");
        }

        // Fallbacks are objectClass Euclid, threatLevel 3 and requiredContainmentLevel 2. The name
        // falls back to the id and both text fields to empty.
        var scp = new ScpDefinition
        {
            Id = id,
            Name = ModLocalizedText.Resolve(registry, scpDict, "name", "nameKey", modId, locale, id),
            ObjectClass = DeclarativeDocumentParser.GetString(scpDict, "objectClass") ?? "Euclid",
            ThreatLevel = DeclarativeDocumentParser.GetInt(scpDict, "threatLevel", 3),
            RequiredContainmentLevel = DeclarativeDocumentParser.GetInt(scpDict, "requiredContainmentLevel", 2),
            Description = ModLocalizedText.Resolve(registry, scpDict, "description", "descriptionKey", modId, locale, ""),
            ContainmentProcedures = ModLocalizedText.Resolve(registry, scpDict, "containmentProcedures", "containmentProceduresKey", modId, locale, ""),
            EntityKind = ParseEntityKind(entityKindStr),
            MovementKind = ParseMovementKind(movementKindStr),
            BehaviorFlags = ParseBehaviorFlags(scpDict),
            ModId = modId,
        };

        var initial = DeclarativeDocumentParser.GetString(graphDict, "initial")
                      ?? throw new InvalidOperationException($"SCP '{id}' graph 缺少 initial 状态。");

        // State names are keyed case-sensitively. A missing states block leaves the graph with an
        // empty state map.
        var states = new Dictionary<string, BehaviorGraphStateDefinition>(StringComparer.Ordinal);
        var statesDict = DeclarativeDocumentParser.GetDict(graphDict, "states")
                         ?? new Dictionary<string, object>();

        // A state whose value is not a map, such as null, still gets an entry, with an empty
        // onEnter and no transitions.
        foreach (var (stateKey, stateVal) in statesDict)
        {
            var stateDoc = NormalizeStateDict(stateVal);
            states[stateKey] = new BehaviorGraphStateDefinition
            {
                OnEnter = DeclarativeDocumentParser.GetDictList(stateDoc, "onEnter"),
                OnTick = ParseTransitions(stateDoc),
            };
        }

        var graph = new BehaviorGraphDefinition
        {
            ScpId = id,
            InitialState = initial,
            States = states,
            OnBreach = DeclarativeDocumentParser.GetDictList(graphDict, "onBreach"),
        };

        return (scp, graph);
    }

    /// <summary>
    /// A string-keyed map passes through unchanged. An object-keyed map is copied with stringified
    /// keys, where null keys become empty, into a case-insensitive dictionary; keys that differ
    /// only by case make ToDictionary throw. Any other value becomes an empty map.
    /// </summary>
    private static Dictionary<string, object> NormalizeStateDict(object? stateVal)
    {
        return stateVal switch
        {
            Dictionary<string, object> d => d,
            Dictionary<object, object> d2 => d2.ToDictionary(kv => kv.Key?.ToString() ?? "", kv => kv.Value, StringComparer.OrdinalIgnoreCase),
            _ => new Dictionary<string, object>(),
        };
    }

    /// <summary>
    /// Each onTick entry becomes one transition, in document order. An entry that is not a map
    /// yields a transition with an empty when, which ConditionEvaluator.Evaluate treats as true.
    /// </summary>
    private static List<BehaviorGraphTransitionDefinition> ParseTransitions(Dictionary<string, object> stateDoc)
    {
        var transitions = new List<BehaviorGraphTransitionDefinition>();
        var list = DeclarativeDocumentParser.GetList(stateDoc, "onTick");
        foreach (var item in list)
        {
            var dict = item switch
            {
                Dictionary<string, object> d => d,
                Dictionary<object, object> d2 => d2.ToDictionary(kv => kv.Key?.ToString() ?? "", kv => kv.Value, StringComparer.OrdinalIgnoreCase),
                _ => new Dictionary<string, object>(),
            };
            transitions.Add(new BehaviorGraphTransitionDefinition
            {
                When = DeclarativeDocumentParser.GetDict(dict, "when") ?? new Dictionary<string, object>(),
                Do = DeclarativeDocumentParser.GetDictList(dict, "do"),
            });
        }
        return transitions;
    }


    /// <summary>
    /// The match ignores case. Any other string, including "entity", gives Entity.
    /// </summary>
    private static ScpEntityKind ParseEntityKind(string value) => value.ToLowerInvariant() switch
    {
        "object" => ScpEntityKind.Object,
        "apparatus" => ScpEntityKind.Apparatus,
        "structure" => ScpEntityKind.Structure,
        _ => ScpEntityKind.Entity,
    };

    /// <summary>
    /// The match ignores case. Any unlisted value falls back to Standard.
    /// </summary>
    private static ScpMovementKind ParseMovementKind(string value) => value.ToLowerInvariant() switch
    {
        "stationary" => ScpMovementKind.Stationary,
        "networkbound" => ScpMovementKind.NetworkBound,
        "predatorysprint" => ScpMovementKind.PredatorySprint,
        "phasepredator" => ScpMovementKind.PhasePredator,
        _ => ScpMovementKind.Standard,
    };

    /// <summary>
    /// Reads behaviorFlags straight from the dictionary and accepts any IList. A missing, null or
    /// non-list value gives None, and entries that match no flag name are skipped.
    /// </summary>
    private static ScpBehaviorFlags ParseBehaviorFlags(Dictionary<string, object> scpDict)
    {
        var flags = ScpBehaviorFlags.None;
        if (!scpDict.TryGetValue("behaviorFlags", out var raw) || raw == null)
            return flags;
        var list = raw switch
        {
            IList<object> l => l.ToList(),
            System.Collections.IList il => il.Cast<object>().ToList(),
            _ => new List<object>(),
        };
        foreach (var item in list)
        {
            if (Enum.TryParse<ScpBehaviorFlags>(item?.ToString(), true, out var f))
                flags |= f;
        }
        return flags;
    }
}
