/*
 * Client side of a LiteNetLib multiplayer session. It connects to a server, sends a JSON join, and
 * polls until it is accepted, rejected or times out; co-op players who are not spectators also
 * wait for a world sync sent in chunks. Each incoming packet is checked for a snapshot magic
 * prefix. If one is found, it is decoded into a WorldSnapshotV2, with V1 upgraded, and copied into
 * MultiplayerSessionState; if not, it is parsed as a JSON control message. Listener callbacks run
 * inside PollEvents, so they run on whichever thread calls Poll or ConnectAndJoinAsync. Outgoing
 * messages are UTF-8 JSON sent reliable-ordered.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using LiteNetLib;
using LiteNetLib.Utils;
using FendeZa.Core;
using FendeZa.Platform.Multiplayer;
using FendeZa.Platform.Multiplayer.Coop;
using FendeZa.Platform.Multiplayer.Net;

namespace FendeZa.Multiplayer;

public sealed class MultiplayerSession : INetEventListener, IDisposable
{
    /// <summary>
    /// Sync ID from the latest world_sync_begin; parts that carry any other ID are ignored.
    /// </summary>
    private string? _activeSyncId;
    private readonly NetManager _net;
    private NetPeer? _peer;
    /// <summary>
    /// Set only by join_ok; cleared on kick, server shutdown, peer disconnect, Disconnect and each
    /// new connect attempt.
    /// </summary>
    private bool _joinOk;
    private readonly WorldSyncAssembler _worldSync = new();

    public MultiplayerSessionState State { get; } = new();

    /// <summary>本机合作经营阵营。</summary>
    public CoopRole LocalCoopRole { get; private set; } = CoopRole.FendeZa;

    /// <summary>最近已应用的世界快照 V2。</summary>
    public WorldSnapshotV2? LatestSnapshotV2 { get; private set; }

    public event Action<WorldSnapshotV2>? SnapshotV2Received;

    public event Action<CoopEventMessage>? CoopEventReceived;

    public event Action<byte[]>? WorldSyncCompleted;

    public event Action<float>? WorldSyncProgress;

    public bool IsWorldSynced { get; private set; }

    /// <summary>世界同步完成后得到的世界数据。</summary>
    public byte[]? SyncedWorldPayload { get; private set; }

    private readonly NetDataWriter _writer = new();

    public MultiplayerSession()
    {
        // MaxConnectAttempts is 1, so each Connect call is tried once; TryConnectAsync then waits
        // at most 40×50 ms = 2 s for a peer.
        _net = new NetManager(this)
        {
            DisconnectTimeout = 5000,
            PingInterval = 1000,
            MaxConnectAttempts = 1
        };
        // The manager starts in the constructor and runs until Dispose stops it.
        _net.Start();
    }

    /// <summary>
    /// Requires both a live peer and a received join_ok; a transport connection alone does not
    /// count.
    /// </summary>
    public bool IsConnected => _peer is not null && _joinOk;
    public string? RejectReason { get; private set; }

    public string? ShutdownReason { get; private set; }

    public string? AdminKickMessage { get; private set; }

    public void ClearAdminKickMessage() => AdminKickMessage = null;

    public async Task<bool> ConnectAndJoinAsync(
        ServerListEntry server,
        string sessionToken,
        string displayName,
        string modListHash,
        bool asSpectator = false,
        bool reconnect = false,
        CoopRole? requestedRole = null,
        CancellationToken ct = default)
    {
        // Sync and reject state are reset first so a reconnect never reports results from the
        // previous attempt.
        IsWorldSynced = false;
        _worldSync.Reset();
        RejectReason = null;
        var connected = await TryConnectAsync(server.Host, server.Port, ct).ConfigureAwait(false);
        if (!connected && !IsLoopbackHost(server.Host))
            connected = await TryConnectAsync("127.0.0.1", server.Port, ct).ConfigureAwait(false);
        if (!connected)
        {
            RejectReason = "无法连接服务器（请确认 IP/端口可达，本机测试可尝试重启开服器）";
            return false;
        }

        // requestedRole is sent as its integer value, or as null when none was chosen.
        SendJson(new
        {
            type = "join",
            sessionToken,
            gameVersion = GameMetadata.Version,
            gameModeId = server.GameModeId,
            modListHash,
            displayName,
            asSpectator,
            reconnect,
            requestedRole = requestedRole.HasValue ? (int)requestedRole.Value : (int?)null
        });

        // Waits up to 120×50 ms = 6 s and stops early on join_ok or join_reject; a cancelled ct
        // makes Task.Delay throw.
        for (var i = 0; i < 120 && !_joinOk && RejectReason is null; i++)
        {
            _net.PollEvents();
            await Task.Delay(50, ct).ConfigureAwait(false);
        }

        // The "coop" mode name is matched case-insensitively; spectators skip the world sync.
        if (_joinOk && string.Equals(server.GameModeId, "coop", StringComparison.OrdinalIgnoreCase) &&
            !asSpectator)
        {
            // Waits up to another 200×50 ms = 10 s for the world sync parts to finish assembling.
            for (var i = 0; i < 200 && !IsWorldSynced && RejectReason is null; i++)
            {
                _net.PollEvents();
                await Task.Delay(50, ct).ConfigureAwait(false);
            }

            if (!IsWorldSynced)
            {
                // `??=` keeps any reason already set, such as one from a kick received during the
                // sync.
                RejectReason ??= "世界同步超时";
                return false;
            }
        }
        else if (_joinOk)
        {
            // Sessions that are not co-op, and spectators, have no world to sync, so they count as
            // synced right after joining.
            IsWorldSynced = true;
        }

        // If neither join_ok nor join_reject arrives within 6 s, this returns false and
        // RejectReason stays null.
        return _joinOk;
    }

    private async Task<bool> TryConnectAsync(string host, int port, CancellationToken ct)
    {
        // Clears any earlier peer or pending connect so that _peer can only be set by this
        // attempt.
        AbortPendingConnect();
        // "fendeza" is the connection key the server must accept.
        _net.Connect(host, port, "fendeza");
        for (var i = 0; i < 40 && _peer is null; i++)
        {
            _net.PollEvents();
            await Task.Delay(50, ct).ConfigureAwait(false);
        }

        if (_peer is not null)
            return true;
        AbortPendingConnect();
        return false;
    }

    private void AbortPendingConnect()
    {
        _joinOk = false;
        // Every peer the manager holds, including a pending connect, is disconnected in one call.
        _net.DisconnectAll();
        // Nulling _peer also makes SendJson drop messages until a new peer connects.
        _peer = null;
    }

    /// <summary>
    /// Matches only these three exact strings; any other loopback form counts as remote.
    /// </summary>
    private static bool IsLoopbackHost(string host) =>
        string.Equals(host, "127.0.0.1", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) ||
        host == "::1";

    /// <summary>合作经营：发送阵营命令。</summary>
    public void SendCoopCommand(string action, object? payload = null)
    {
        // Commands are dropped silently while not joined or while the server disallows input; each
        // one carries the last known TickId.
        if (!IsConnected || !State.CanSendInput)
            return;
        SendJson(new
        {
            type = "coop_command",
            action,
            payload,
            tickId = State.TickId
        });
    }

    public void SendInput(string action, float? value = null)
    {
        if (!IsConnected || !State.CanSendInput)
            return;
        SendJson(new { type = "input", action, value, tickId = State.TickId });
    }

    /// <summary>
    /// Only a host admin may send this; the old result message is cleared so that the next
    /// admin_kick_result fills it fresh.
    /// </summary>
    public void SendAdminKick(string targetPlayerId, string sessionToken, string? reason = null)
    {
        if (!IsConnected || !State.IsHostAdmin)
            return;
        AdminKickMessage = null;
        SendJson(new
        {
            type = "admin_kick",
            sessionToken,
            targetPlayerId,
            reason
        });
    }

    public void Poll() => _net.PollEvents();

    /// <summary>
    /// "leave" is sent before Disconnect because SendJson does nothing once the peer is gone.
    /// </summary>
    public void Disconnect()
    {
        if (_peer is not null)
        {
            SendJson(new { type = "leave" });
            _peer.Disconnect();
        }

        _joinOk = false;
        _peer = null;
        IsWorldSynced = false;
    }

    public void Dispose()
    {
        Disconnect();
        _net.Stop();
    }

    /// <summary>
    /// Setting _peer here is what ends the wait loop in TryConnectAsync.
    /// </summary>
    public void OnPeerConnected(NetPeer peer) => _peer = peer;

    public void OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo)
    {
        // Disconnects of any other peer, such as an aborted earlier attempt, leave the current
        // state alone.
        if (ReferenceEquals(_peer, peer))
        {
            _peer = null;
            _joinOk = false;
            State.IsConnected = false;
            IsWorldSynced = false;
        }
    }

    public void OnNetworkError(IPEndPoint endPoint, SocketError socketError)
    {
    }

    public void OnNetworkReceiveUnconnected(IPEndPoint remoteEndPoint, NetPacketReader reader,
        UnconnectedMessageType messageType)
    {
    }

    public void OnNetworkLatencyUpdate(NetPeer peer, int latency) => State.PingMs = latency;

    /// <summary>
    /// The client never accepts incoming connections.
    /// </summary>
    public void OnConnectionRequest(ConnectionRequest request) => request.Reject();

    public void OnNetworkReceive(NetPeer peer, NetPacketReader reader, byte channelNumber,
        DeliveryMethod deliveryMethod)
    {
        try
        {
            var bytes = reader.GetRemainingBytes();
            // The V2 magic is checked before the V1 magic; both paths call HandleSnapshot, which
            // tries V2 decoding first.
            if (bytes.Length >= SnapshotCodec.MagicV2.Length &&
                bytes.AsSpan(0, SnapshotCodec.MagicV2.Length).SequenceEqual(SnapshotCodec.MagicV2))
            {
                HandleSnapshot(bytes);
                return;
            }

            if (bytes.Length >= SnapshotCodec.Magic.Length &&
                bytes.AsSpan(0, SnapshotCodec.Magic.Length).SequenceEqual(SnapshotCodec.Magic))
            {
                HandleSnapshot(bytes);
                return;
            }

            // Anything without a snapshot magic is read as UTF-8 JSON; if "type" is missing,
            // GetProperty throws, but the finally block still recycles the reader.
            using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(bytes));
            var root = doc.RootElement;
            var type = root.GetProperty("type").GetString() ?? "";
            switch (type)
            {
                case "join_ok":
                    _joinOk = true;
                    State.IsConnected = true;
                    State.LocalPlayerId = root.GetProperty("playerId").GetString();
                    State.IsSpectator = root.TryGetProperty("isSpectator", out var sp) && sp.GetBoolean();
                    State.IsHostAdmin = root.TryGetProperty("isHostAdmin", out var ha) && ha.GetBoolean();
                    // canSendInput defaults to true when the server leaves it out.
                    State.CanSendInput =
                        !root.TryGetProperty("canSendInput", out var si) || si.GetBoolean();
                    if (root.TryGetProperty("tickId", out var tid))
                        State.TickId = tid.GetInt64();
                    break;
                case "join_reject":
                    RejectReason = root.TryGetProperty("reason", out var rr)
                        ? rr.GetString()
                        : "连接被拒绝";
                    break;
                case "kick":
                    RejectReason = root.TryGetProperty("reason", out var kr)
                        ? kr.GetString()
                        : "已被踢出";
                    _joinOk = false;
                    State.IsConnected = false;
                    // Disconnecting the peer later raises OnPeerDisconnected, which clears _peer
                    // and IsWorldSynced.
                    peer.Disconnect();
                    break;
                case "admin_kick_result":
                    AdminKickMessage = root.TryGetProperty("message", out var msg) ? msg.GetString() : null;
                    // A failed result with no message gets a default failure text.
                    if (root.TryGetProperty("ok", out var ok) && !ok.GetBoolean() && AdminKickMessage is null)
                        AdminKickMessage = "踢人失败";
                    break;
                case "server_shutdown":
                    ShutdownReason = root.TryGetProperty("reason", out var sr)
                        ? sr.GetString()
                        : "服务器已关闭";
                    _joinOk = false;
                    State.IsConnected = false;
                    break;
            }

            // Every JSON message, including those handled above, is also passed on, so join_ok is
            // seen in both places.
            HandleJsonMessage(type, root);
        }
        finally
        {
            reader.Recycle();
        }
    }

    private void HandleJsonMessage(string type, JsonElement root)
    {
        // A join_ok carrying a numeric coopRole sets the local role and returns before the switch
        // below.
        if (type == "join_ok" && root.TryGetProperty("coopRole", out var roleEl) &&
            roleEl.ValueKind == JsonValueKind.Number)
        {
            LocalCoopRole = (CoopRole)roleEl.GetInt32();
            return;
        }

        switch (type)
        {
            case "world_sync_begin":
            {
                _activeSyncId = root.GetProperty("syncId").GetString();
                _worldSync.Begin(
                    _activeSyncId!,
                    root.GetProperty("totalParts").GetInt32(),
                    root.GetProperty("sha256").GetString() ?? "");
                WorldSyncProgress?.Invoke(0f);
                break;
            }
            case "world_sync_part":
            {
                // Parts that arrive before any begin message, or that belong to another sync, are
                // skipped.
                if (_activeSyncId is null || root.GetProperty("syncId").GetString() != _activeSyncId)
                    break;
                var index = root.GetProperty("index").GetInt32();
                var chunk = Convert.FromBase64String(root.GetProperty("data").GetString() ?? "");
                // Completion is only tried after a part is accepted; on success the payload is
                // stored and the completed event fires before progress 1.
                if (_worldSync.AddPart(index, chunk) && _worldSync.TryComplete(out var payload, out _))
                {
                    IsWorldSynced = true;
                    SyncedWorldPayload = payload;
                    WorldSyncCompleted?.Invoke(payload);
                    WorldSyncProgress?.Invoke(1f);
                }
                else
                {
                    // The estimate uses index/20, not totalParts, and is capped at 0.95; index 10
                    // gives 0.5 and index 19 or above gives 0.95.
                    WorldSyncProgress?.Invoke(Math.Clamp(_worldSync.IsComplete ? 1f : index / 20f, 0f, 0.95f));
                }

                break;
            }
            case "coop_event":
            {
                // Missing fields default to an empty string, 0 or null instead of throwing.
                var evt = new CoopEventMessage
                {
                    EventType = root.TryGetProperty("eventType", out var et) ? et.GetString() ?? "" : "",
                    TickId = root.TryGetProperty("tickId", out var tk) ? tk.GetInt64() : 0,
                    GameMinute = root.TryGetProperty("gameMinute", out var gm) ? gm.GetInt64() : 0,
                    Headline = root.TryGetProperty("headline", out var hl) ? hl.GetString() : null,
                    Body = root.TryGetProperty("body", out var bd) ? bd.GetString() : null,
                    JsonPayload = root.TryGetProperty("jsonPayload", out var jp) ? jp.GetString() : null
                };
                CoopEventReceived?.Invoke(evt);
                break;
            }
        }
    }

    private void HandleSnapshot(byte[] bytes)
    {
        // V2 is tried first, then V1 upgraded with FromV1; a packet that fails both decodes is
        // dropped.
        if (SnapshotCodec.TryDecodeV2(bytes, out var v2) && v2 is not null)
        {
            LatestSnapshotV2 = v2;
            State.ApplySnapshot(v2);
            SnapshotV2Received?.Invoke(v2);
            return;
        }

        if (SnapshotCodec.TryDecode(bytes, out var v1) && v1 is not null)
        {
            var upgraded = WorldSnapshotV2.FromV1(v1);
            LatestSnapshotV2 = upgraded;
            State.ApplySnapshot(upgraded);
            SnapshotV2Received?.Invoke(upgraded);
        }
    }

    /// <summary>
    /// One shared writer is reset for each message, so sends must not overlap.
    /// </summary>
    private void SendJson(object payload)
    {
        if (_peer is null) return;
        var json = System.Text.Json.JsonSerializer.Serialize(payload);
        _writer.Reset();
        _writer.Put(Encoding.UTF8.GetBytes(json));
        _peer.Send(_writer, DeliveryMethod.ReliableOrdered);
    }
}

/// <summary>
/// A mutable mirror of the session, filled by join_ok fields, latency updates and each applied
/// snapshot.
/// </summary>
public sealed class MultiplayerSessionState
{
    public bool IsConnected { get; set; }
    public string? LocalPlayerId { get; set; }
    public bool IsSpectator { get; set; }
    public bool IsHostAdmin { get; set; }
    public long TickId { get; set; }
    public long GameMinute { get; set; }
    public int GameDay { get; set; }
    public int SiteThreatLevel { get; set; }
    public int SiteAuditRating { get; set; }
    public decimal Balance { get; set; }
    public int PowerGenerated { get; set; }
    public int PowerConsumed { get; set; }
    public bool IsPaused { get; set; }
    public float TimeScale { get; set; } = 1f;
    public int PingMs { get; set; }
    public int BreachCount { get; set; }
    public bool CanSendInput { get; set; } = true;
    public List<SnapshotPlayerState> Players { get; } = new();

    public List<CoopPlayerRoleState> CoopRoles { get; } = new();
    public List<CoopLockState> ActiveLocks { get; } = new();
    public List<CoopVoteState> PendingVotes { get; } = new();
    public List<CoopAuditEntry> AuditTail { get; } = new();

    /// <summary>
    /// Scalar fields are overwritten and each list is refilled in place, so code holding these list
    /// instances sees the new contents. IsConnected, LocalPlayerId, IsSpectator, IsHostAdmin,
    /// CanSendInput and PingMs are not touched here.
    /// </summary>
    public void ApplySnapshot(WorldSnapshotV2 snapshot)
    {
        TickId = snapshot.TickId;
        GameMinute = snapshot.GameMinute;
        GameDay = snapshot.GameDay;
        SiteThreatLevel = snapshot.SiteThreatLevel;
        SiteAuditRating = snapshot.SiteAuditRating;
        Balance = snapshot.Balance;
        PowerGenerated = snapshot.PowerGenerated;
        PowerConsumed = snapshot.PowerConsumed;
        IsPaused = snapshot.IsPaused;
        TimeScale = snapshot.TimeScale;
        BreachCount = snapshot.BreachCount;
        Players.Clear();
        Players.AddRange(snapshot.Players);
        CoopRoles.Clear();
        CoopRoles.AddRange(snapshot.CoopRoles);
        ActiveLocks.Clear();
        ActiveLocks.AddRange(snapshot.ActiveLocks);
        PendingVotes.Clear();
        PendingVotes.AddRange(snapshot.PendingVotes);
        AuditTail.Clear();
        AuditTail.AddRange(snapshot.AuditTail);
    }
}
