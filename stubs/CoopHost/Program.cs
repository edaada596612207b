// Stand-in for the co-op host program (开服器): the separate game server that the game's 多人游戏 lists
// and joins, which is not part of these files. It signs in to the site (stubs/SiteServer), registers,
// heartbeats and deregisters through MasterServerClient, runs one Core GameWorld with Core's
// SimulationEngine and serves it to the game's MultiplayerSession over LiteNetLib: join, the world
// sync, a WorldSnapshotV2 about once a second, pause_request and vote_cast; any other command is
// answered with command_rejected. Each line typed on its console opens a vote on that topic.
//
//   dotnet run --project stubs/CoopHost -- --site http://127.0.0.1:5080 --account alice:secret --port 5090
//       [--name NAME] [--save SAVE.json] [--speed 1|2|3]
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using FendeZa.Core;
using FendeZa.Core.Save;
using FendeZa.Core.Simulation;
using FendeZa.Platform.Account;
using FendeZa.Platform.Multiplayer;
using FendeZa.Platform.Multiplayer.Coop;
using FendeZa.Platform.Multiplayer.Net;
using LiteNetLib;

var options = new Dictionary<string, string>();
for (var i = 0; i + 1 < args.Length; i += 2)
    options[args[i]] = args[i + 1];
if (!options.TryGetValue("--site", out var site) || options.GetValueOrDefault("--account") is not { } account
    || account.IndexOf(':') <= 0 || !int.TryParse(options.GetValueOrDefault("--port"), out var port))
{
    Console.Error.WriteLine("usage: CoopHost --site URL --account NAME:PASSWORD --port UDP_PORT [--name NAME] [--save SAVE.json] [--speed 1|2|3]");
    return 2;
}

// Signs in as the game does, from a folder of its own whose meta/site_config.json names the site.
var root = Directory.CreateTempSubdirectory("fendeza-coophost-").FullName;
Directory.CreateDirectory(Path.Combine(root, "meta"));
File.WriteAllText(AccountConfig.GetConfigPath(root), JsonSerializer.Serialize(new { siteBaseUrl = site }));
var accountService = new FoundationAccountService(root);
var (signedIn, signInError) = await accountService.LoginWithPasswordAsync(account[..account.IndexOf(':')], account[(account.IndexOf(':') + 1)..]);
if (!signedIn)
{
    Console.Error.WriteLine("sign-in failed: " + signInError);
    return 1;
}

var world = new GameWorld();
world.Bootstrap();
if (options.TryGetValue("--save", out var savePath))
    SaveManager.Load(world, savePath);
else
    world.StartNewGame();
// The game's speeds are 1 to 3 (1x/2x/3x); the snapshots carry the host's to the game.
if (options.TryGetValue("--speed", out var speed))
    world.TimeScale = int.Parse(speed);
var engine = new SimulationEngine();
var votes = new CoopVoteManager();
var players = new Dictionary<NetPeer, (SnapshotPlayerState Player, CoopPlayerRoleState Role)>();
long tick = 0;

var listener = new EventBasedNetListener();
var net = new NetManager(listener);
// The key that MultiplayerSession connects with.
listener.ConnectionRequestEvent += request => request.AcceptIfKey("fendeza");
listener.PeerDisconnectedEvent += (peer, _) =>
{
    if (players.Remove(peer, out var left))
        Console.WriteLine($"{left.Player.DisplayName} left");
};
listener.NetworkReceiveEvent += (peer, reader, _, _) =>
{
    using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(reader.GetRemainingBytes()));
    reader.Recycle();
    var message = doc.RootElement;
    var type = message.GetProperty("type").GetString();
    if (type == "join")
        Join(peer, message);
    else if (type == "coop_command" && players.TryGetValue(peer, out var sender))
        Apply(peer, sender.Player, message.GetProperty("action").GetString() ?? "", message.GetProperty("payload"));
};
if (!net.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, port))
{
    Console.Error.WriteLine($"cannot listen on UDP port {port}");
    return 1;
}

using var master = new MasterServerClient(site, accountService.CurrentSession!.Token);
var registration = await master.RegisterServerAsync(new RegisterServerRequest
{
    Name = options.GetValueOrDefault("--name", "CoopHost"), Host = "127.0.0.1", Port = port, GameModeId = "coop",
    MaxPlayers = 4, GameVersion = GameMetadata.Version
});
Console.WriteLine($"co-op host on udp 127.0.0.1:{port}, registered at {site} as {registration.ServerId}; type a line to open a vote");

using var stop = new CancellationTokenSource();
using var onInterrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, signal => { signal.Cancel = true; stop.Cancel(); });
using var onTerminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, signal => { signal.Cancel = true; stop.Cancel(); });
var topics = new ConcurrentQueue<string>();
_ = Task.Run(() =>
{
    while (Console.ReadLine() is { } topic)
        topics.Enqueue(topic);
});

// 20 ticks a second, the rate CoopVoteManager counts in; the world gets the real time that passed.
var clock = Stopwatch.StartNew();
var lastUpdate = TimeSpan.Zero;
while (!stop.IsCancellationRequested)
{
    net.PollEvents();
    engine.Update(world, (float)(clock.Elapsed - lastUpdate).TotalSeconds);
    lastUpdate = clock.Elapsed;
    tick++;
    while (topics.TryDequeue(out var topic))
    {
        var vote = votes.StartVote(Guid.NewGuid().ToString("N"), topic, "host", Voters(), tick);
        Broadcast(CoopEvent(CoopEventTypes.VoteStart, "表决", topic, JsonSerializer.Serialize(vote)));
    }

    votes.Expire(tick);
    if (tick % 20 == 0)
    {
        var snapshot = SnapshotCodec.EncodeV2(new WorldSnapshotV2
        {
            TickId = tick, GameMinute = world.GameMinute, GameDay = world.GameDay, SiteThreatLevel = world.SiteThreatLevel,
            SiteAuditRating = world.SiteAuditRating, Balance = world.Balance, PowerGenerated = world.PowerGenerated,
            PowerConsumed = world.PowerConsumed, Outcome = (int)world.Outcome, IsPaused = world.IsPaused,
            TimeScale = world.TimeScale, Players = players.Values.Select(p => p.Player).ToList(), ServerTimeUtc = DateTime.UtcNow,
            CoopRoles = players.Values.Select(p => p.Role).ToList(), PendingVotes = votes.PendingVotes.ToList(),
            BreachCount = world.ActiveBreachIncidents.Count
        });
        foreach (var peer in players.Keys)
            peer.Send(snapshot, DeliveryMethod.ReliableOrdered);
    }

    // The site drops a server 90 s after its last heartbeat.
    if (tick % 600 == 1)
        await master.SendHeartbeatAsync(new HeartbeatRequest { ServerId = registration.ServerId, CurrentPlayers = players.Count },
            registration.ServerSecret);
    await Task.Delay(50);
}

Broadcast(new { type = "server_shutdown", reason = "开服器已关闭" });
await master.DeregisterServerAsync(registration.ServerId);
net.Stop();
Console.WriteLine("deregistered and stopped");
return 0;

void Join(NetPeer peer, JsonElement join)
{
    var version = join.GetProperty("gameVersion").GetString();
    if (version != GameMetadata.Version)
    {
        Send(peer, new { type = "join_reject", reason = $"游戏版本不一致（服务器 {GameMetadata.Version}，本机 {version}）" });
        return;
    }

    var asSpectator = join.GetProperty("asSpectator").GetBoolean();
    var role = join.GetProperty("requestedRole") is { ValueKind: JsonValueKind.Number } requested ? requested.GetInt32() : (int)CoopRole.FendeZa;
    var player = new SnapshotPlayerState
    {
        PlayerId = "p" + peer.Id, DisplayName = join.GetProperty("displayName").GetString() ?? "Player",
        Slot = players.Count + 1, IsSpectator = asSpectator
    };
    players[peer] = (player, new CoopPlayerRoleState { PlayerId = player.PlayerId, DisplayName = player.DisplayName, Role = role });
    Send(peer, new { type = "join_ok", playerId = player.PlayerId, isSpectator = asSpectator, canSendInput = !asSpectator, tickId = tick, coopRole = role });
    // The client loads these bytes with SaveManager.LoadFromGzipBytes once the hash matches.
    var save = SaveManager.SerializeToGzipBytes(world);
    var syncId = WorldStateSync.BuildSyncId();
    var parts = WorldStateSync.SplitChunks(save);
    Send(peer, new { type = "world_sync_begin", syncId, totalParts = parts.Count, sha256 = WorldStateSync.ComputeSha256Hex(save) });
    for (var index = 0; index < parts.Count; index++)
        Send(peer, new { type = "world_sync_part", syncId, index, data = Convert.ToBase64String(parts[index]) });
    Console.WriteLine($"{player.DisplayName} joined as {player.PlayerId}; world sent in {parts.Count} part(s), {save.Length} bytes");
}

void Apply(NetPeer peer, SnapshotPlayerState player, string action, JsonElement payload)
{
    if (action == CoopCommandTypes.PauseRequest)
    {
        world.IsPaused = !world.IsPaused;
        Console.WriteLine($"{player.DisplayName}: {action}, {(world.IsPaused ? "paused" : "resumed")}");
        return;
    }

    if (action == CoopCommandTypes.VoteCast
        && votes.TryCast(payload.GetProperty("voteId").GetString() ?? "", player.PlayerId, payload.GetProperty("yes").GetBoolean(), out var vote))
    {
        Console.WriteLine($"{player.DisplayName}: {action} on 「{vote!.Topic}」, yes {vote.YesCount}/{vote.RequiredYes}, no {vote.NoCount}");
        if (votes.TryResolve(vote.VoteId, Voters()) is { } result)
            Broadcast(CoopEvent(CoopEventTypes.VoteResult, result.Passed == true ? "表决通过" : "表决未通过", result.Topic, JsonSerializer.Serialize(result)));
        return;
    }

    Console.WriteLine($"{player.DisplayName}: {action}, rejected");
    Send(peer, CoopEvent(CoopEventTypes.CommandRejected, "无法执行", $"开服器无法执行「{action}」", null));
}

int Voters() => players.Values.Count(p => !p.Player.IsSpectator);

// MultiplayerSession reads a coop_event's fields in camelCase beside its type.
JsonNode CoopEvent(string eventType, string headline, string body, string? jsonPayload)
{
    var message = JsonSerializer.SerializeToNode(new CoopEventMessage
    {
        EventType = eventType, TickId = tick, GameMinute = world.GameMinute, Headline = headline, Body = body, JsonPayload = jsonPayload
    }, JsonSerializerOptions.Web)!;
    message["type"] = "coop_event";
    return message;
}

void Broadcast(object message)
{
    foreach (var peer in players.Keys)
        Send(peer, message);
}

// Every JSON message goes as UTF-8, ReliableOrdered, as MultiplayerSession sends and reads them.
void Send(NetPeer peer, object message) =>
    peer.Send(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(message)), DeliveryMethod.ReliableOrdered);
