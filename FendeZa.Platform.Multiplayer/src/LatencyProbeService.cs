/*
 * Measures round-trip time to game servers with LiteNetLib unconnected messages. ProbeBatchAsync
 * fans targets out under a semaphore to ProbeOneAsync, which runs the blocking ProbeOne on a pool
 * thread. ProbeOne starts its own NetManager, sends the probe payload and polls until its
 * LatencyProbeListener records a matching reply or the timeout passes. MarkSent must run before
 * the send so that elapsed time counts from it. A null result means no reply, a failed start or
 * any error other than cancellation.
 */
using System.Diagnostics;
using System.Net;
using LiteNetLib;
using LiteNetLib.Utils;

namespace FendeZa.Platform.Multiplayer;

public sealed record LatencyProbeTarget(string ServerId, string Host, int Port);

/// <summary>
/// 启动器用 LiteNetLib 未连接探测服务器列表中的实例。
/// </summary>
public static class LatencyProbeService
{
    /// <summary>
    /// Maps ServerId to latency in milliseconds, or to null when there is no reply; targets sharing
    /// a ServerId keep whichever probe finished last. maxParallel must be positive for
    /// SemaphoreSlim to be built. Cancellation raises an exception from Task.WhenAll, not a partial
    /// dictionary.
    /// </summary>
    public static async Task<Dictionary<string, int?>> ProbeBatchAsync(
        IEnumerable<LatencyProbeTarget> targets,
        int maxParallel = 8,
        int timeoutMs = 800,
        CancellationToken cancellationToken = default)
    {
        var list = targets.ToList();
        var results = new Dictionary<string, int?>(StringComparer.Ordinal);
        if (list.Count == 0)
        {
            return results;
        }

        using var gate = new SemaphoreSlim(maxParallel, maxParallel);
        await Task.WhenAll(list.Select(async target =>
        {
            await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var ms = await ProbeOneAsync(target.Host, target.Port, timeoutMs, cancellationToken).ConfigureAwait(false);
                // Probes finish on different threads, so writes to the shared dictionary are
                // serialized.
                lock (results)
                {
                    results[target.ServerId] = ms;
                }
            }
            finally
            {
                gate.Release();
            }
        })).ConfigureAwait(false);

        return results;
    }

    public static Task<int?> ProbeOneAsync(
        string host,
        int port,
        int timeoutMs = 800,
        CancellationToken cancellationToken = default)
    {
        return Task.Run(() => ProbeOne(host, port, timeoutMs, cancellationToken), cancellationToken);
    }

    private static int? ProbeOne(string host, int port, int timeoutMs, CancellationToken cancellationToken)
    {
        var listener = new LatencyProbeListener();
        var client = new NetManager(listener)
        {
            UnconnectedMessagesEnabled = true,
            DisconnectTimeout = timeoutMs,
            ReconnectDelay = 0,
            MaxConnectAttempts = 1
        };

        if (!client.Start())
        {
            return null;
        }

        try
        {
            var writer = new NetDataWriter();
            writer.Put(LatencyProbeProtocol.MagicBytes);
            listener.MarkSent();
            client.SendUnconnectedMessage(writer, host, port);

            var sw = Stopwatch.StartNew();
            // Polling every 5 ms holds this pool thread for up to timeoutMs, so with the default
            // an unreachable host costs about 800 ms.
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                cancellationToken.ThrowIfCancellationRequested();
                client.PollEvents();
                if (listener.LatencyMs.HasValue)
                {
                    return listener.LatencyMs.Value;
                }

                Thread.Sleep(5);
            }

            return null;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch
        {
            return null;
        }
        finally
        {
            client.Stop();
        }
    }

    private sealed class LatencyProbeListener : INetEventListener
    {
        private Stopwatch? _sentAt;

        public int? LatencyMs { get; private set; }

        public void MarkSent() => _sentAt = Stopwatch.StartNew();

        public void OnNetworkReceiveUnconnected(IPEndPoint remoteEndPoint, NetPacketReader reader, UnconnectedMessageType messageType)
        {
            try
            {
                // Only the first matching reply sets the latency; later packets are just recycled.
                if (LatencyMs.HasValue)
                {
                    return;
                }

                var data = reader.GetRemainingBytes();
                if (!LatencyProbeProtocol.IsProbe(data))
                {
                    return;
                }

                // A missing send mark falls back to 1, and Math.Max lifts a reply under one
                // millisecond to 1, so a reported latency is never 0.
                var elapsed = _sentAt?.ElapsedMilliseconds ?? 1;
                LatencyMs = Math.Max(1, (int)elapsed);
            }
            finally
            {
                reader.Recycle();
            }
        }

        /// <summary>
        /// The probe never keeps a connection: incoming requests are rejected and any peer that
        /// does connect is dropped at once.
        /// </summary>
        public void OnPeerConnected(NetPeer peer) => peer.Disconnect();

        public void OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo)
        {
        }

        public void OnNetworkError(IPEndPoint endPoint, System.Net.Sockets.SocketError socketError)
        {
        }

        public void OnNetworkReceive(NetPeer peer, NetPacketReader reader, byte channelNumber, DeliveryMethod deliveryMethod)
        {
            reader.Recycle();
        }

        public void OnNetworkLatencyUpdate(NetPeer peer, int latency)
        {
        }

        public void OnConnectionRequest(ConnectionRequest request) => request.Reject();
    }
}
