/*
 * Evaluates a declarative when block against a ScriptEvaluationContext, which carries the world, a
 * random source and an optional room, graph state and package state. Evaluate handles the all, any
 * and not combinators recursively, and otherwise treats each key as a leaf test joined by AND.
 * Leaf tests read world figures, the current room, per-state or per-phase tick counters, script
 * variables and flags. The numeric tests share CompareNumeric, which accepts either a bare
 * threshold or a map with one comparison operator. Inputs may arrive as string-keyed or
 * object-keyed maps and as lists; NormalizeToDict and NormalizeList reduce them to one shape.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Core.World;

namespace FendeZa.Core.Modding.Declarative;

/// <summary>在 GameWorld 上求值 when 条件块。</summary>
public static class ConditionEvaluator
{
    /// <summary>
    /// A null or empty condition is true. Combinators are checked in the order all, any, not, and
    /// once one is found its sibling keys are ignored, so {all: [...], minGameDay: 5} never checks
    /// the game day. Following LINQ, an empty all list is true and an empty any list is false.
    /// </summary>
    public static bool Evaluate(Dictionary<string, object>? condition, ScriptEvaluationContext ctx)
    {
        if (condition == null || condition.Count == 0)
            return true;

        if (condition.TryGetValue("all", out var all))
        {
            return NormalizeList(all).All(c => Evaluate(NormalizeToDict(c), ctx));
        }

        if (condition.TryGetValue("any", out var any))
        {
            return NormalizeList(any).Any(c => Evaluate(NormalizeToDict(c), ctx));
        }

        if (condition.TryGetValue("not", out var not))
        {
            return !Evaluate(NormalizeToDict(not), ctx);
        }

        // Plain keys are ANDed, and evaluation stops at the first false.
        foreach (var (key, value) in condition)
        {
            var matched = key switch
            {
                "all" or "any" or "not" => true,
                _ => EvaluateLeaf(key, value, ctx),
            };
            if (!matched)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Each key reads one value. chancePerTick draws a fresh random number on every call, so 0.25
    /// passes on about a quarter of evaluations. Room, graph-state and package-state keys are false
    /// when that part of the context is null, including powered, whose null comparison is false.
    /// Unknown keys pass as true, and the Convert calls throw on values that cannot convert.
    /// </summary>
    private static bool EvaluateLeaf(string key, object? value, ScriptEvaluationContext ctx)
    {
        var world = ctx.World;
        return key switch
        {
            "minGameDay" => world.GameDay >= Convert.ToInt32(value),
            "maxGameDay" => world.GameDay <= Convert.ToInt32(value),
            "chancePerTick" => ctx.Rng.NextDouble() < Convert.ToDouble(value),
            "auditRating" => CompareNumeric(world.SiteAuditRating, value),
            "siteThreat" => CompareNumeric(world.SiteThreatLevel, value),
            "supplies" => CompareNumeric(world.Supplies, value),
            "balance" => CompareNumeric((double)world.Balance, value),
            "powered" => ctx.Room?.Powered == Convert.ToBoolean(value),
            "containmentStatus" => ctx.Room != null
                && string.Equals(ctx.Room.ContainmentStatus.ToString(), value?.ToString(), StringComparison.OrdinalIgnoreCase),
            "ticksInState" => ctx.GraphState != null && CompareNumeric(ctx.GraphState.TicksInState, value),
            "ticksInPhase" => ctx.PackageState != null && CompareNumeric(ctx.PackageState.TicksInPhase, value),
            "phase" => ctx.PackageState != null
                && string.Equals(ctx.PackageState.Phase, value?.ToString(), StringComparison.OrdinalIgnoreCase),
            "ciPressure" => CompareNumeric(world.CiInfiltrationPressure, value),
            "gocAttention" => CompareNumeric(world.GocAttentionLevel, value),
            "staffNearby" => EvaluateStaffNearby(NormalizeToDict(value), ctx),
            "scpContained" => IsScpContained(world, value?.ToString()),
            "modActive" => !string.IsNullOrEmpty(value?.ToString()) && world.LoadedModIds.Contains(value!.ToString()!),
            "var" => EvaluateVarCompare(NormalizeToDict(value), ctx),
            "flag" => world.ModScriptFlags.TryGetValue(value?.ToString() ?? "", out var flag) && flag,
            _ => true,
        };
    }

    /// <summary>
    /// Counts personnel of the given type near the room. The type defaults to security, and unknown
    /// type names also count as security. Only one of count, min or max applies, checked in that
    /// order; with none, at least one person must be nearby. For example, {type: medic, min: 2}
    /// with three medics nearby is true.
    /// </summary>
    private static bool EvaluateStaffNearby(Dictionary<string, object> dict, ScriptEvaluationContext ctx)
    {
        if (ctx.Room == null)
            return false;
        var typeStr = DeclarativeDocumentParser.GetString(dict, "type") ?? "security";
        var type = ParsePersonnelType(typeStr);
        var count = CountStaffNear(ctx.World, ctx.Room, type);

        if (dict.TryGetValue("count", out var countVal))
            return count == Convert.ToInt32(countVal);
        if (dict.TryGetValue("min", out var min))
            return count >= Convert.ToInt32(min);
        if (dict.TryGetValue("max", out var max))
            return count <= Convert.ToInt32(max);

        return count > 0;
    }

    /// <summary>
    /// Variables come from the graph state when it exists, otherwise from the package state. A
    /// missing variable reads as its default value. The whole var map, name included, is then
    /// passed as the expected value, so it needs an operator key such as gt; with only a name,
    /// CompareNumeric finds no operator and returns false.
    /// </summary>
    private static bool EvaluateVarCompare(Dictionary<string, object> dict, ScriptEvaluationContext ctx)
    {
        var vars = ctx.GraphState?.Vars ?? ctx.PackageState?.Vars;
        if (vars == null)
            return false;

        var name = DeclarativeDocumentParser.GetString(dict, "name");
        if (string.IsNullOrEmpty(name))
            return false;

        vars.TryGetValue(name, out var actual);
        return CompareNumeric(actual, dict);
    }

    /// <summary>
    /// A scalar expected value acts as a minimum, so 5 means actual &gt;= 5. In a map, the first
    /// key found among lt, lte, gt, gte and eq decides and the rest are ignored, so {gt: 1, lt: 10}
    /// checks only lt. eq allows a difference under 0.0001, and a map with none of these keys gives
    /// false.
    /// </summary>
    private static bool CompareNumeric(double actual, object? expected)
    {
        var dict = NormalizeToDict(expected);
        if (dict.Count == 0)
            return actual >= Convert.ToDouble(expected);

        if (dict.TryGetValue("lt", out var lt))
            return actual < Convert.ToDouble(lt);
        if (dict.TryGetValue("lte", out var lte))
            return actual <= Convert.ToDouble(lte);
        if (dict.TryGetValue("gt", out var gt))
            return actual > Convert.ToDouble(gt);
        if (dict.TryGetValue("gte", out var gte))
            return actual >= Convert.ToDouble(gte);
        if (dict.TryGetValue("eq", out var eq))
            return Math.Abs(actual - Convert.ToDouble(eq)) < 0.0001;

        return false;
    }

    /// <summary>
    /// An SCP counts as contained when any room assigned to it has Secure status. An empty id is
    /// never contained.
    /// </summary>
    private static bool IsScpContained(GameWorld world, string? scpId)
    {
        if (string.IsNullOrEmpty(scpId))
            return false;
        return world.GetAllRooms().Any(r =>
            r.AssignedScpId == scpId && r.ContainmentStatus == ContainmentStatus.Secure);
    }

    private static PersonnelType ParsePersonnelType(string typeStr)
    {
        return typeStr.ToLowerInvariant() switch
        {
            "research" or "scientist" => PersonnelType.Scientist,
            "security" => PersonnelType.Security,
            "medical" or "medic" => PersonnelType.Medic,
            "d-class" or "dclass" => PersonnelType.DClass,
            "engineer" => PersonnelType.Engineer,
            _ => PersonnelType.Security,
        };
    }

    /// <summary>
    /// Counts personnel of the type on the room's floor who are strictly within 200 units,
    /// straight-line, of the room centre. For example, a person at (120,160) with the centre at
    /// (0,0) is exactly 200 away and is excluded.
    /// </summary>
    private static int CountStaffNear(GameWorld world, PlacedStructure room, PersonnelType type)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var center = MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        return world.Personnel.Count(p =>
            p.Type == type
            && p.Floor == floor
            && Distance(p.PosX, p.PosY, center.X, center.Y) < 200f);
    }

    private static float Distance(float x1, float y1, float x2, float y2)
        => MathF.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));

    /// <summary>
    /// A string-keyed map passes through unchanged. An object-keyed map is copied with stringified,
    /// case-insensitive keys. Scalars and null become an empty map, which is how CompareNumeric
    /// detects a bare threshold.
    /// </summary>
    private static Dictionary<string, object> NormalizeToDict(object? value)
    {
        return value switch
        {
            Dictionary<string, object> d => d,
            Dictionary<object, object> d2 => d2.ToDictionary(kv => kv.Key?.ToString() ?? "", kv => kv.Value, StringComparer.OrdinalIgnoreCase),
            _ => new Dictionary<string, object>(),
        };
    }

    /// <summary>
    /// Lists are copied and null gives an empty list. A single non-list value is wrapped, so "all"
    /// given one map still works.
    /// </summary>
    private static List<object> NormalizeList(object? value)
    {
        return value switch
        {
            IList<object> l => l.ToList(),
            System.Collections.IList il => il.Cast<object>().ToList(),
            null => new List<object>(),
            _ => new List<object> { value },
        };
    }
}
