/*
 * Tests the multiplayer layer at four levels: snapshot encoding, join readiness checks, co-op role
 * permissions, and a full join over loopback. The readiness tests build a temporary game folder
 * with `WriteMod`. Each mod gets its own folder under `Mods` with a `mod.json`, and
 * `mods_state.json` can switch a mod off. The network test runs a LiteNetLib host that answers a
 * join with `join_ok`, then the world sync messages, and records every message it gets. The host
 * must be started before the session connects, and it is stopped in `finally`.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using FendeZa.Core.Save;
using FendeZa.Core.Simulation;
using FendeZa.Multiplayer;
using FendeZa.Platform.Multiplayer;
using FendeZa.Platform.Multiplayer.Coop;
using FendeZa.Platform.Multiplayer.Net;

namespace FendeZa.Tests;

public class MultiplayerTests
{
    [Fact]
    public void WorldSnapshot_EncodedAndDecodedBack()
    {
        // The fractional decimal and the non-ASCII display name check that both values come back
        // unchanged from the V2 encoding.
        var v2 = new WorldSnapshotV2 { TickId = 42, GameDay = 3, Balance = 1234.5m, BreachCount = 2 };
        v2.Players.Add(new SnapshotPlayerState { PlayerId = "p1", DisplayName = "甲", Slot = 1 });

        // `back` is nullable on the out parameter, so `!` is needed once the decode has reported
        // success.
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
        // Beta's folder still exists but the state file turns it off, so it should count as
        // disabled rather than missing.
        File.WriteAllText(Path.Combine(root, "mods_state.json"), """{"mods":[{"id":"beta","enabled":false}]}""");
        // The server list holds one case of each problem: alpha is installed at 1.0.0 but wanted
        // at 2.0.0, beta is disabled locally, and gamma is not installed.
        var server = new ServerListEntry
        {
            ServerId = "s1", GameModeId = "coop", MaxPlayers = 4,
            EnabledMods = [Mod("alpha", "2.0.0"), Mod("beta", "1.0.0"), Mod("gamma", "1.0.0")]
        };

        var readiness = ClientJoinReadinessEvaluator.Evaluate(server, root, "token", "1.0.0", null);

        Assert.False(readiness.CanJoin);
        // All three kinds of mod mismatch are reported under the single `MissingMods` reason, with
        // the ids split into separate lists.
        Assert.Equal(JoinBlockReason.MissingMods, readiness.BlockReason);
        Assert.Equal(["gamma"], readiness.MissingModIds);
        Assert.Equal(["beta"], readiness.DisabledModIds);
        Assert.Equal(["alpha"], readiness.VersionMismatchModIds);
        Assert.True(readiness.NeedsModPrompt);

        // After the disabled ids are enabled in the same folder, a new evaluation lists none as
        // disabled.
        ClientModStateHelper.EnableMods(root, readiness.DisabledModIds);
        Assert.Empty(ClientJoinReadinessEvaluator.Evaluate(server, root, "token", "1.0.0", null).DisabledModIds);
    }

    [Fact]
    public void JoinReadiness_RulesBeforeMods()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        // The server is full at 4 of 4, and the first checks still fail for other reasons, which
        // shows those rules take priority over fullness.
        var full = new ServerListEntry { GameModeId = "coop", CurrentPlayers = 4, MaxPlayers = 4 };

        // A null token gives `NotLoggedIn` even though the server is also full.
        Assert.Equal(JoinBlockReason.NotLoggedIn, ClientJoinReadinessEvaluator.Evaluate(full, root, null, "1.0.0", null).BlockReason);
        var custom = new ServerListEntry { GameModeId = "custom", MaxPlayers = 4 };
        Assert.Equal(JoinBlockReason.CustomModeUnsupported, ClientJoinReadinessEvaluator.Evaluate(custom, root, "t", "1.0.0", null).BlockReason);
        // The manifest requires 1.2.0 and the client reports 1.0.0, so `MinClientVersion` wins
        // over `Full`.
        var old = ClientJoinReadinessEvaluator.Evaluate(full, root, "t", "1.0.0", new ModeManifest { MinClientVersion = "1.2.0" });
        Assert.Equal(JoinBlockReason.MinClientVersion, old.BlockReason);
        // Once every earlier rule passes, a full server refuses to let the client join as a player
        // but still lets it watch.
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

    [Fact]
    public async Task CoopJoin_LoadsTheHostsWorld_AndThePauseKeyCommandReachesTheHost()
    {
        var hostWorld = new GameWorld();
        hostWorld.Bootstrap();
        hostWorld.StartNewGame();
        // A distinctive balance proves that the client's loaded world came from the host.
        hostWorld.Balance = 123456m;
        var received = new List<string>();
        var listener = new LiteNetLib.EventBasedNetListener();
        var host = new LiteNetLib.NetManager(listener) { UnsyncedEvents = true };
        // The session must connect with this key, or the host rejects the connection.
        listener.ConnectionRequestEvent += request => request.AcceptIfKey("fendeza");
        listener.NetworkReceiveEvent += (peer, reader, _, _) =>
        {
            var message = JsonDocument.Parse(Encoding.UTF8.GetString(reader.GetRemainingBytes())).RootElement;
            var type = message.GetProperty("type").GetString();
            // `UnsyncedEvents` raises this callback on the network thread while the test thread
            // reads the list, so both sides lock it. Commands are stored as `type:action` so the
            // later check can match `coop_command:pause_request`.
            lock (received) received.Add(message.TryGetProperty("action", out var action) ? $"{type}:{action.GetString()}" : type!);
            if (type != "join")
                return;
            // The host sends the gzip save in parts, announced first with the part count and the
            // save's SHA-256 hex. `ReliableOrdered` keeps `join_ok`, the begin message and the
            // parts in the order they were sent.
            var save = SaveManager.SerializeToGzipBytes(hostWorld);
            var parts = WorldStateSync.SplitChunks(save);
            Send(peer, new { type = "join_ok", playerId = "p1", coopRole = (int)CoopRole.FendeZa });
            Send(peer, new { type = "world_sync_begin", syncId = "s1", totalParts = parts.Count, sha256 = WorldStateSync.ComputeSha256Hex(save) });
            for (var i = 0; i < parts.Count; i++)
                Send(peer, new { type = "world_sync_part", syncId = "s1", index = i, data = Convert.ToBase64String(parts[i]) });
        };
        // Port 0 lets the OS pick a free port, which is read back through `LocalPort`.
        Assert.True(host.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, 0));
        using var session = new MultiplayerSession();
        try
        {
            var server = new ServerListEntry { ServerId = "s", Host = "127.0.0.1", Port = host.LocalPort, GameModeId = "coop", MaxPlayers = 4 };
            // If joining fails, the session's reject reason becomes the assertion message.
            Assert.True(await session.ConnectAndJoinAsync(server, "token", "alice", ""), session.RejectReason);

            var world = new GameWorld();
            world.Bootstrap();
            SaveManager.LoadFromGzipBytes(world, session.SyncedWorldPayload);
            Assert.Equal(123456m, world.Balance);
            // The pause key in a co-op game goes through the gate, as FendeZaGame sends it.
            new CoopActionGate(session, () => "p1").SubmitCommand("pause_request", payload: null);
            // Waits up to 5000 ms for the network thread to record the command.
            Assert.True(SpinWait.SpinUntil(() => { lock (received) return received.Contains("coop_command:pause_request"); }, 5000));
        }
        finally
        {
            host.Stop();
        }

        static void Send(LiteNetLib.NetPeer peer, object message) =>
            peer.Send(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(message)), LiteNetLib.DeliveryMethod.ReliableOrdered);
    }

    private static EnabledModEntry Mod(string id, string version) => new() { Id = id, Version = version, Deployment = "Both" };

    /// <summary>
    /// Each mod declares deployment "Both" and all game modes ("*"), so only its id, version and
    /// enabled state affect the readiness checks.
    /// </summary>
    private static void WriteMod(string root, string id, string version)
    {
        var dir = Directory.CreateDirectory(Path.Combine(root, "Mods", id)).FullName;
        File.WriteAllText(Path.Combine(dir, "mod.json"),
            $$$"""{"id":"{{{id}}}","name":"{{{id}}}","version":"{{{version}}}","multiplayer":{"deployment":"Both","supportedGameModes":["*"]}}""");
    }
}
