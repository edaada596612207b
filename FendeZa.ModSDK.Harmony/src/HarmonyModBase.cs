using HarmonyLib;
using FendeZa.Core.Modding;

namespace FendeZa.ModSDK.Harmony;

/// <summary>
/// Optional base class for mods that use Harmony patching.
/// Automatically patches all [HarmonyPatch]-annotated classes on the mod assembly at load,
/// and removes them on unload.
/// </summary>
public abstract class HarmonyModBase : ModBase
{
    protected HarmonyLib.Harmony Harmony { get; private set; } = null!;

    /// <summary>
    /// Harmony instance name. Defaults to "com.fendeza.mod.{Id}".
    /// </summary>
    public virtual string HarmonyId => null!;

    public sealed override void OnLoad(IModContext context)
    {
        // Each mod needs a distinct ID so unloading removes only its own patches.
        string harmonyId = HarmonyId ?? $"com.fendeza.mod.{Id}";
        Harmony = new HarmonyLib.Harmony(harmonyId);
        // Custom patches go in before the attribute scan, so ApplyPatches sees Harmony already
        // set.
        ApplyPatches(context);
        Harmony.PatchAll(GetType().Assembly);
        OnHarmonyLoad(context);
    }

    public sealed override void OnUnload()
    {
        // Null when OnLoad never ran or unload is repeated, so only the unload hook runs then.
        if (Harmony != null)
        {
            // UnpatchAll with this instance's own ID removes only the patches this mod made;
            // called without an ID, Harmony would also strip patches owned by other mods.
            Harmony.UnpatchAll(Harmony.Id);
            Harmony = null!;
        }
        OnHarmonyUnload();
    }

    /// <summary>
    /// Override to apply additional/custom patches not covered by [HarmonyPatch] annotations.
    /// Called before PatchAll.
    /// </summary>
    protected virtual void ApplyPatches(IModContext context) { }

    protected virtual void OnHarmonyLoad(IModContext context) { }
    protected virtual void OnHarmonyUnload() { }
}
