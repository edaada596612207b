/*
 * Pairs a manifest with its running mod object and, for code mods, the load context holding its
 * assembly. Declarative-only mods get a no-op IMod and a null context, so the runtime can call
 * OnUnload and Context?.Unload on every entry.
 */
using System.Runtime.Loader;

namespace FendeZa.Core.Modding;

public sealed class LoadedServerMod
{
    public LoadedServerMod(ModManifest manifest, IMod mod, AssemblyLoadContext? context)
    {
        Manifest = manifest;
        Mod = mod;
        Context = context;
    }

    public ModManifest Manifest { get; }
    public IMod Mod { get; }
    public AssemblyLoadContext? Context { get; }
}

internal sealed class DeclarativeOnlyServerMod : IMod
{
    public DeclarativeOnlyServerMod(string id)
    {
        Id = id;
    }

    public string Id { get; }
    public void OnLoad(IModContext context) { }
    public void OnUnload() { }
}
