/*
 * Adds the built-in SCP behaviors, here just the SCP-087 behavior, to a registry.
 */
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

public static class BuiltinScpBehaviors
{
    public static void RegisterAll(ScpBehaviorRegistry registry)
    {
        registry.Register(new Scp087Behavior());
    }
}
