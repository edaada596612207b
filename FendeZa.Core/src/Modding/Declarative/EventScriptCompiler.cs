/*
 * Compiles an event-script document into an EventScriptDefinition, and the id is required. Title
 * and message are localized through ModLocalizedText, falling back to the id and to empty text.
 * Severity defaults to Info. An absent when block becomes an empty map, which ConditionEvaluator
 * treats as true. Cooldown defaults to 0 minutes and oncePerDay to false.
 */
using FendeZa.Core.Localization;

namespace FendeZa.Core.Modding.Declarative;

public static class EventScriptCompiler
{
    public static EventScriptDefinition Parse(Dictionary<string, object> doc, string modId, LocaleRegistry registry, string locale)
    {
        var id = DeclarativeDocumentParser.GetString(doc, "id")
                 ?? throw new InvalidOperationException("EventScript 缺少 id。");
        return new EventScriptDefinition
        {
            Id = id,
            Title = ModLocalizedText.Resolve(registry, doc, "title", "titleKey", modId, locale, id),
            Message = ModLocalizedText.Resolve(registry, doc, "message", "messageKey", modId, locale, ""),
            Severity = DeclarativeDocumentParser.GetString(doc, "severity") ?? "Info",
            When = DeclarativeDocumentParser.GetDict(doc, "when") ?? new Dictionary<string, object>(),
            Then = DeclarativeDocumentParser.GetDictList(doc, "then"),
            CooldownMinutes = DeclarativeDocumentParser.GetInt(doc, "cooldownMinutes", 0),
            OncePerDay = DeclarativeDocumentParser.GetBool(doc, "oncePerDay", false),
        };
    }
}
