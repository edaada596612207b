/*
 * Holds a process-wide map from mod id (ordinal, so case-sensitive) to a factory. Registering an
 * id again replaces its factory, and each TryCreate call runs the factory anew.
 */
using FendeZa.Core.Modding;

namespace FendeZa.Modding;

public static class BuiltInModRegistry
{
    private static readonly Dictionary<string, Func<IMod>> Factories = new(StringComparer.Ordinal);

    public static void Register(string modId, Func<IMod> factory) => Factories[modId] = factory;

    public static bool TryCreate(string modId, out IMod mod)
    {
        if (Factories.TryGetValue(modId, out var factory))
        {
            mod = factory();
            return true;
        }

        mod = null!;
        return false;
    }

    public static void Clear() => Factories.Clear();
}
