using System.Reflection;
using System.Runtime.Loader;

namespace FendeZa.Core.Modding;

/// <summary>
/// Collectible, so a mod's assemblies can be unloaded together when the context is released.
/// </summary>
public sealed class ModAssemblyLoadContext : AssemblyLoadContext
{
    private readonly AssemblyDependencyResolver _resolver;

    public ModAssemblyLoadContext(string pluginPath)
        : base(isCollectible: true)
    {
        _resolver = new AssemblyDependencyResolver(pluginPath);
    }

    protected override Assembly? Load(AssemblyName assemblyName)
    {
        // Dependencies listed in the plugin's deps file load into this context first.
        var path = _resolver.ResolveAssemblyToPath(assemblyName);
        if (path != null)
            return LoadFromAssemblyPath(path);

        // Core, the mod SDK and Harmony are loaded from the host directory into the default
        // context, so a mod's IMod is the game's IMod and all mods share one Harmony (which cannot
        // run from a collectible context).
        if (assemblyName.Name is "FendeZa.Core" or "FendeZa.ModSDK" or "FendeZa.ModSDK.Harmony" or "0Harmony")
        {
            var coreName = assemblyName.Name + ".dll";
            var hostCore = Path.Combine(AppContext.BaseDirectory, coreName);
            if (File.Exists(hostCore))
                return Default.LoadFromAssemblyPath(hostCore);
        }

        return null;
    }
}
