using FendeZa.Core.Simulation;
using FendeZa.ModSDK.Harmony;
using HarmonyLib;

namespace ExampleHarmonyMod;

/// <summary>Example mod: HarmonyModBase applies the patch below on load and removes it on unload.</summary>
public sealed class ExampleHarmonyMod : HarmonyModBase
{
    public override string Id => "example.harmony";
}

/// <summary>Raises the weekly grant by 10% wherever the game reads the income breakdown.</summary>
[HarmonyPatch(typeof(IncomeBreakdownSystem), nameof(IncomeBreakdownSystem.GetBreakdown))]
public static class WeeklyGrantPatch
{
    public static void Postfix(ref IncomeBreakdown __result) =>
        __result = __result with { WeeklyGrant = __result.WeeklyGrant * 1.1m };
}
