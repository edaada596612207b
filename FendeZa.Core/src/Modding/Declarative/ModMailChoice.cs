/*
 * Describes a mail reply option with its effect maps, plus a settable class holding the same three
 * members.
 */
namespace FendeZa.Core.Modding.Declarative;

public sealed record ModMailChoice(string Id, string Label)
{
    public List<Dictionary<string, object?>> Effects { get; init; } = new();
}

public sealed class ModMailChoiceSave
{
    public string Id { get; set; } = "";
    public string Label { get; set; } = "";
    public List<Dictionary<string, object?>> Effects { get; set; } = new();
}
