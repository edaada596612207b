using FendeZa.Platform.Multiplayer;
using FendeZa.Platform.Multiplayer.Coop;
using FendeZa.Platform.Multiplayer.Net;

namespace FendeZa.Tests;

public class MultiplayerTests
{
    [Fact]
    public void WorldSnapshot_EncodedAndDecodedBack()
    {
        var v2 = new WorldSnapshotV2 { TickId = 42, GameDay = 3, Balance = 1234.5m, BreachCount = 2 };
        v2.Players.Add(new SnapshotPlayerState { PlayerId = "p1", DisplayName = "甲", Slot = 1 });

        Assert.True(SnapshotCodec.TryDecodeV2(SnapshotCodec.EncodeV2(v2), out var back));
        Assert.Equal(1234.5m, back!.Balance);
        Assert.Equal("甲", Assert.Single(back.Players).DisplayName);
        // A V1 packet is not read as V2.
        Assert.False(SnapshotCodec.TryDecodeV2(SnapshotCodec.Encode(new WorldSnapshotV1 { TickId = 1 }), out _));
    }

    [Fact]
    public void ClientWhoseModsDifferFromHost_IsRefusedWithReason()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        WriteMod(root, "alpha", "1.0.0");
        WriteMod(root, "beta", "1.0.0");
        File.WriteAllText(Path.Combine(root, "mods_state.json"), """{"mods":[{"id":"beta","enabled":false}]}""");
        var server = new ServerListEntry
        {
            ServerId = "s1", GameModeId = "coop", MaxPlayers = 4,
            EnabledMods = [Mod("alpha", "2.0.0"), Mod("beta", "1.0.0"), Mod("gamma", "1.0.0")]
        };

        var readiness = ClientJoinReadinessEvaluator.Evaluate(server, root, "token", "1.0.0", null);

        Assert.False(readiness.CanJoin);
        Assert.Equal(JoinBlockReason.MissingMods, readiness.BlockReason);
        Assert.Equal(["gamma"], readiness.MissingModIds);
        Assert.Equal(["beta"], readiness.DisabledModIds);
        Assert.Equal(["alpha"], readiness.VersionMismatchModIds);
        Assert.True(readiness.NeedsModPrompt);

        ClientModStateHelper.EnableMods(root, readiness.DisabledModIds);
        Assert.Empty(ClientJoinReadinessEvaluator.Evaluate(server, root, "token", "1.0.0", null).DisabledModIds);
    }

    [Fact]
    public void JoinReadiness_RulesBeforeMods()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var full = new ServerListEntry { GameModeId = "coop", CurrentPlayers = 4, MaxPlayers = 4 };

        Assert.Equal(JoinBlockReason.NotLoggedIn, ClientJoinReadinessEvaluator.Evaluate(full, root, null, "1.0.0", null).BlockReason);
        var custom = new ServerListEntry { GameModeId = "custom", MaxPlayers = 4 };
        Assert.Equal(JoinBlockReason.CustomModeUnsupported, ClientJoinReadinessEvaluator.Evaluate(custom, root, "t", "1.0.0", null).BlockReason);
        var old = ClientJoinReadinessEvaluator.Evaluate(full, root, "t", "1.0.0", new ModeManifest { MinClientVersion = "1.2.0" });
        Assert.Equal(JoinBlockReason.MinClientVersion, old.BlockReason);
        var onlyWatch = ClientJoinReadinessEvaluator.Evaluate(full, root, "t", "1.0.0", null);
        Assert.Equal(JoinBlockReason.Full, onlyWatch.BlockReason);
        Assert.True(onlyWatch.CanSpectate && !onlyWatch.CanJoin);
    }

    [Fact]
    public void CoopCommand_RefusedToRoleWithoutPermission()
    {
        Assert.False(CoopPermissions.CanPerform(CoopRole.ResearchLead, CoopActionKind.Warhead));
        Assert.True(CoopPermissions.CanPerform(CoopRole.ResearchLead, CoopActionKind.Research));
        Assert.True(CoopPermissions.CanPerform(CoopRole.PowerLead, CoopActionKind.Pause));
    }

    private static EnabledModEntry Mod(string id, string version) => new() { Id = id, Version = version, Deployment = "Both" };

    private static void WriteMod(string root, string id, string version)
    {
        var dir = Directory.CreateDirectory(Path.Combine(root, "Mods", id)).FullName;
        File.WriteAllText(Path.Combine(dir, "mod.json"),
            $$$"""{"id":"{{{id}}}","name":"{{{id}}}","version":"{{{version}}}","multiplayer":{"deployment":"Both","supportedGameModes":["*"]}}""");
    }
}
