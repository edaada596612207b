/*
 * Applies declarative effect dictionaries to the game world and to the behaviour-graph or
 * event-package state carried in a ScriptEvaluationContext. Execute walks every key of one effect
 * dictionary and dispatches on the key name, so one dictionary can hold several effects, and keys
 * it does not recognise are ignored. Numeric world fields are capped or clamped. Mail and CASSIE
 * entries are built from nested dictionaries that NormalizeDict brings to string keys.
 * startPackage and setPhase call back into EventPackageRuntime, so an effect can run another
 * phase's onEnter list before the rest of the current list continues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Events;

namespace FendeZa.Core.Modding.Declarative;

/// <summary>
/// 时间点规则单次触发时执行的效果（行为图 + 事件包共用）。
/// </summary>
public static class EffectExecutor
{
    /// <summary>
    /// Effects run in sequence against one shared context, so a later effect sees the world and
    /// state changes of earlier ones, for example an addVar after a setVar on the same name.
    /// </summary>
    public static void ExecuteList(
        IEnumerable<Dictionary<string, object>> effects,
        ScriptEvaluationContext ctx)
    {
        foreach (var effect in effects)
            Execute(effect, ctx);
    }

    public static void Execute(Dictionary<string, object> effect, ScriptEvaluationContext ctx)
    {
        // Each key/value pair is one effect, in the dictionary's enumeration order; {
        // addSiteThreat: 2, addAudit: -5 } applies both.
        foreach (var (type, value) in effect)
        {
            switch (type)
            {
                case "transition":
                    // Only a behaviour-graph context has GraphState; under an event package this
                    // is skipped. The state is replaced only when the value is non-null.
                    if (ctx.GraphState is not null && value is not null)
                        ctx.GraphState.State = value.ToString() ?? ctx.GraphState.State;
                    break;
                case "triggerBreach":
                    // Needs both a room and an SCP id on the context, otherwise nothing happens;
                    // the value, when present, becomes the breach text.
                    if (ctx.Room is not null && ctx.ScpId is not null)
                        FendeZa.Core.Simulation.ScpBreachRouter.TriggerBreach(
                            ctx.World, ctx.Room, ctx.ScpId, value?.ToString() ?? "声明式行为图触发突破。");
                    break;
                case "addSiteThreat":
                    // Only an upper cap of 10 applies here, unlike the clamped fields below: a
                    // threat of 8 plus 5 yields 10. A null value converts to 0.
                    ctx.World.SiteThreatLevel = Math.Min(10,
                        ctx.World.SiteThreatLevel + Convert.ToInt32(value));
                    break;
                case "addAudit":
                    // Clamped to 0..100: a rating of 97 plus 5 gives 100, and 3 minus 10 gives 0.
                    ctx.World.SiteAuditRating = Math.Clamp(
                        ctx.World.SiteAuditRating + Convert.ToInt32(value), 0, 100);
                    break;
                case "mail":
                    // A value that is not a dictionary becomes an empty one, so the mail is still
                    // sent with default sender, subject and body.
                    ExecuteMail(NormalizeDict(value), ctx);
                    break;
                case "modMail":
                    ExecuteModMail(NormalizeDict(value), ctx);
                    break;
                case "startPackage":
                    ExecuteStartPackage(value?.ToString(), ctx);
                    break;
                case "setPhase":
                    ExecuteSetPhase(value?.ToString(), ctx);
                    break;
                case "addCiPressure":
                    // Float pressure clamped to 0..100, same shape as addGocAttention below.
                    ctx.World.CiInfiltrationPressure = Math.Clamp(
                        ctx.World.CiInfiltrationPressure + Convert.ToSingle(value), 0f, 100f);
                    break;
                case "addGocAttention":
                    ctx.World.GocAttentionLevel = Math.Clamp(
                        ctx.World.GocAttentionLevel + Convert.ToSingle(value), 0f, 100f);
                    break;
                case "cassie":
                    ExecuteCassie(NormalizeDict(value), ctx);
                    break;
                case "addEventLog":
                    // A missing or null title falls back to the default title, and a missing
                    // message to an empty string; severity is always Info.
                    var elog = NormalizeDict(value);
                    ctx.World.AddEvent(
                        elog.TryGetValue("title", out var t) ? t?.ToString() ?? "模组事件" : "模组事件",
                        elog.TryGetValue("message", out var m) ? m?.ToString() ?? "" : "",
                        GameEventSeverity.Info);
                    break;
                case "setFlag":
                    // Two shapes are accepted: a list [name, bool], where a null name writes under
                    // the empty key, or a Dictionary<string, object> with name and value.
                    // Object-keyed dictionaries are not normalised here and match neither branch.
                    if (value is IList<object> flagList && flagList.Count >= 2)
                    {
                        ctx.World.ModScriptFlags[flagList[0]?.ToString() ?? ""] =
                            Convert.ToBoolean(flagList[1]);
                    }
                    else if (value is Dictionary<string, object> flagDict)
                    {
                        var name = DeclarativeDocumentParser.GetString(flagDict, "name");
                        // Entries with an empty name are skipped; a missing value sets the flag to
                        // false.
                        if (!string.IsNullOrEmpty(name))
                            ctx.World.ModScriptFlags[name] =
                                DeclarativeDocumentParser.GetBool(flagDict, "value", false);
                    }
                    break;
                case "setVar":
                {
                    // Writes to the graph's variables when a graph is present, otherwise to the
                    // package's; with neither, the effect does nothing. A missing value stores 0.
                    var vars = TryGetScriptVars(ctx);
                    if (vars is null) break;
                    var vDict = value as Dictionary<string, object>;
                    if (vDict is null) break;
                    var vName = DeclarativeDocumentParser.GetString(vDict, "name");
                    if (string.IsNullOrEmpty(vName)) break;
                    vars[vName] = DeclarativeDocumentParser.GetInt(vDict, "value", 0);
                    break;
                }
                case "addVar":
                {
                    var vars = TryGetScriptVars(ctx);
                    if (vars is null) break;
                    var vDict = value as Dictionary<string, object>;
                    if (vDict is null) break;
                    var vName = DeclarativeDocumentParser.GetString(vDict, "name");
                    if (string.IsNullOrEmpty(vName)) break;
                    // A missing variable reads as 0 and delta defaults to 1, so repeating {
                    // addVar: { name: x } } on an absent x yields 1, then 2.
                    vars.TryGetValue(vName, out var existing);
                    vars[vName] = existing + DeclarativeDocumentParser.GetInt(vDict, "delta", 1);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Graph variables take precedence when a context carries both a graph and a package state.
    /// </summary>
    private static Dictionary<string, int>? TryGetScriptVars(ScriptEvaluationContext ctx)
        => ctx.GraphState?.Vars ?? ctx.PackageState?.Vars;

    private static void ExecuteStartPackage(string? packageId, ScriptEvaluationContext ctx)
    {
        if (string.IsNullOrEmpty(packageId)) return;
        // Unknown package ids are ignored. GetOrCreate returns an already active state as-is, so
        // starting a running package neither reruns onEnter nor resets its phase.
        if (!ctx.World.EventPackageRegistry.TryGet(packageId, out var def)) return;
        EventPackageRuntime.GetOrCreate(ctx.World, def, runOnEnter: true);
    }

    private static void ExecuteSetPhase(string? phase, ScriptEvaluationContext ctx)
    {
        // Only meaningful inside an event package. Setting the current phase again is a no-op, so
        // onEnter is not rerun and TicksInPhase keeps counting.
        if (ctx.PackageState is null || string.IsNullOrEmpty(phase)) return;
        if (string.Equals(ctx.PackageState.Phase, phase, StringComparison.Ordinal)) return;

        var prev = ctx.PackageState.Phase;
        ctx.PackageState.Phase = phase;
        // The reset happens before the registry lookup, so the counter restarts even when the
        // definition cannot be found.
        ctx.PackageState.TicksInPhase = 0;
        if (ctx.PackageId is not null
            && ctx.World.EventPackageRegistry.TryGet(ctx.PackageId, out var def))
        {
            // Runs the new phase's onEnter with this context's random source and delta. Because
            // Phase has already changed, Tick sees the change and stops checking the old phase's
            // rules.
            EventPackageRuntime.EnterPhase(ctx.World, def, ctx.PackageState, prev, ctx.Rng, ctx.DeltaMinutes);
        }
    }

    /// <summary>
    /// Same message as ExecuteMail, but it also records the package id and the reply choices, each
    /// carrying its own effect list for later execution.
    /// </summary>
    private static void ExecuteModMail(Dictionary<string, object> mail, ScriptEvaluationContext ctx)
    {
        var packageId = DeclarativeDocumentParser.GetString(mail, "packageId");
        var choices = ParseModMailChoices(mail);
        ctx.World.Mails.Add(new FendeZa.Core.Simulation.MailMessage
        {
            Id = $"mail.mod.{ctx.ModId}.{ctx.World.GameMinute}.{Guid.NewGuid():N}",
            Sender = ResolveSender(DeclarativeDocumentParser.GetString(mail, "sender") ?? "security"),
            Subject = DeclarativeDocumentParser.GetString(mail, "subject") ?? "模组通知",
            Body = DeclarativeDocumentParser.GetString(mail, "body") ?? "",
            GameMinute = ctx.World.GameMinute,
            ModMailPackageId = packageId,
            ModMailChoices = choices
        });
    }

    /// <summary>
    /// Choice entries that are not dictionaries, or that have no id, are skipped. The label
    /// defaults to the id, and the "do" list is stored, not executed.
    /// </summary>
    private static List<ModMailChoice> ParseModMailChoices(Dictionary<string, object> mail)
    {
        var choices = new List<ModMailChoice>();
        foreach (var item in DeclarativeDocumentParser.GetList(mail, "choices"))
        {
            // Object-keyed dictionaries are converted with case-insensitive keys; keys differing
            // only in case make ToDictionary throw.
            var dict = item as Dictionary<string, object>
                       ?? (item as Dictionary<object, object>)?.ToDictionary(
                           kv => kv.Key?.ToString() ?? "", kv => kv.Value, StringComparer.OrdinalIgnoreCase);
            if (dict is null) continue;
            var id = DeclarativeDocumentParser.GetString(dict, "id");
            if (string.IsNullOrEmpty(id)) continue;
            choices.Add(new ModMailChoice(id, DeclarativeDocumentParser.GetString(dict, "label") ?? id)
            {
                Effects = DeclarativeDocumentParser.GetDictList(dict, "do")
            });
        }
        return choices;
    }

    private static void ExecuteMail(Dictionary<string, object> mail, ScriptEvaluationContext ctx)
    {
        var senderKey = DeclarativeDocumentParser.GetString(mail, "sender") ?? "security";
        ctx.World.Mails.Add(new FendeZa.Core.Simulation.MailMessage
        {
            Id = $"mail.mod.{ctx.ModId}.{ctx.World.GameMinute}.{Guid.NewGuid():N}",
            Sender = ResolveSender(senderKey),
            Subject = DeclarativeDocumentParser.GetString(mail, "subject") ?? "模组通知",
            Body = DeclarativeDocumentParser.GetString(mail, "body") ?? "",
            GameMinute = ctx.World.GameMinute
        });
    }

    private static void ExecuteCassie(Dictionary<string, object> cassie, ScriptEvaluationContext ctx)
    {
        // Missing fields fall back to a generic code, a default headline, an empty message, a
        // cooldown of 0 and a hold of 4 seconds.
        var code = DeclarativeDocumentParser.GetString(cassie, "code") ?? "MOD-EVT";
        var headline = DeclarativeDocumentParser.GetString(cassie, "headline") ?? "模组通报。";
        var message = DeclarativeDocumentParser.GetString(cassie, "message") ?? "";
        var priority = ParseCassiePriority(
            DeclarativeDocumentParser.GetString(cassie, "priority"));
        var cooldown = DeclarativeDocumentParser.GetInt(cassie, "cooldownMinutes", 0);
        var hold = (float)DeclarativeDocumentParser.GetDouble(cassie, "holdSeconds", 4.0);

        var ann = new FendeZa.Core.Cassie.CassieAnnouncement
        {
            Code = code,
            Headline = headline,
            Message = message,
            Priority = priority,
            GameMinute = ctx.World.GameMinute,
            HoldSeconds = hold
        };

        // Without an explicit key, announcements sharing a code from the same mod share one
        // cooldown key.
        var key = DeclarativeDocumentParser.GetString(cassie, "cooldownKey")
                  ?? $"mod:{ctx.ModId}:{code}";

        // Priorities comparing at or above Emergency go to EnqueueImmediate and skip the cooldown
        // key. The two Enqueue branches differ only in the cooldown passed, so a negative cooldown
        // is sent as 0.
        if (priority >= FendeZa.Core.Cassie.CassiePriority.Emergency)
            ctx.World.Cassie.EnqueueImmediate(ann);
        else if (cooldown > 0)
            ctx.World.Cassie.Enqueue(ann, key, cooldownMinutes: cooldown);
        else
            ctx.World.Cassie.Enqueue(ann, key, cooldownMinutes: 0);
    }

    /// <summary>
    /// Matching ignores case, and unknown keys fall back to the security department.
    /// </summary>
    private static string ResolveSender(string key) => key.ToLowerInvariant() switch
    {
        "o5" => "O5 议会",
        "security" => "站点安保部",
        "ethics" => "伦理委员会",
        "research" => "异常研究部",
        "mtf" => "MTF 指挥部",
        "engineering" => "设施工程部",
        "logistics" => "站点后勤部",
        "medical" => "站点医疗部",
        _ => "站点安保部"
    };

    /// <summary>
    /// A null or unrecognised priority becomes Attention.
    /// </summary>
    private static FendeZa.Core.Cassie.CassiePriority ParseCassiePriority(string? value) =>
        value?.ToLowerInvariant() switch
        {
            "routine" => FendeZa.Core.Cassie.CassiePriority.Routine,
            "attention" => FendeZa.Core.Cassie.CassiePriority.Attention,
            "warning" => FendeZa.Core.Cassie.CassiePriority.Warning,
            "emergency" => FendeZa.Core.Cassie.CassiePriority.Emergency,
            "critical" => FendeZa.Core.Cassie.CassiePriority.Critical,
            _ => FendeZa.Core.Cassie.CassiePriority.Attention
        };

    /// <summary>
    /// Object-keyed dictionaries become case-insensitive string-keyed copies with null keys mapped
    /// to "". Any other value, including null, yields a new empty dictionary that callers can read
    /// defaults from.
    /// </summary>
    private static Dictionary<string, object> NormalizeDict(object? value) => value switch
    {
        Dictionary<string, object> d => d,
        Dictionary<object, object> d => d.ToDictionary(
            kv => kv.Key?.ToString() ?? "", kv => kv.Value, StringComparer.OrdinalIgnoreCase),
        _ => new Dictionary<string, object>()
    };
}
