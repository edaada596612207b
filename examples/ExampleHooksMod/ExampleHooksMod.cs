using FendeZa.Core.Build;
using FendeZa.Core.Modding;
using FendeZa.Core.Simulation;
using FendeZa.ModSDK;

namespace ExampleHooksMod;

/// <summary>Example mod: reacts to the monthly settlement and registers a behavior for SCP-173.</summary>
public sealed class ExampleHooksMod : ModHooksBase
{
    public override string Id => "example.hooks";

    public override void OnLoad(IModContext context) =>
        context.RegisterScpBehavior(new Scp173Behavior());

    public override void OnMonthlySettlement(GameWorld world) =>
        world.AddEvent("示例模组", $"月度结算已完成，余额 ¥{world.Balance:N0}");
}

/// <summary>Runs when SCP-173 breaches, after the game has marked its room breached.</summary>
public sealed class Scp173Behavior : ScpBehaviorBase
{
    public override string ScpId => "scp-173";

    public override void OnBreach(GameWorld world, PlacedStructure room) =>
        world.AddEvent("示例模组", "SCP-173 突破收容：保持目视接触！");
}
