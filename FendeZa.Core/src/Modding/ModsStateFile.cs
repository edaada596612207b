/*
 * Holds per-mod enable flags and load order; ModLoadOrderResolver breaks ties with these orders.
 */
namespace FendeZa.Core.Modding;

/// <summary>存档目录下的 mods.json。</summary>
public sealed class ModsStateFile
{
    public List<ModStateEntry> Mods { get; set; } = new();
}

public sealed class ModStateEntry
{
    public required string Id { get; init; }
    public bool Enabled { get; set; } = true;
    public int LoadOrder { get; set; }
}
