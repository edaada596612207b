/*
 * A lock-guarded in-memory FIFO of auth callback links. Each TryDequeue first pulls in links
 * stored on disk by AuthCallbackRelay, which join behind the links already queued.
 */
using System.Collections.Generic;

namespace FendeZa.Platform.Account;

/// <summary>接收 Windows 协议激活传入的授权链接，供 UI 线程消费。</summary>
public static class AuthCallbackQueue
{
    private static readonly Queue<string> Pending = new();

    public static void Enqueue(string uri)
    {
        // Blank links are dropped, so an empty argument never reaches a consumer.
        if (string.IsNullOrWhiteSpace(uri))
            return;
        lock (Pending)
            Pending.Enqueue(uri);
    }

    public static void DrainRelayed()
    {
        foreach (var uri in AuthCallbackRelay.DrainPending())
            Enqueue(uri);
    }

    public static bool TryDequeue(out string uri)
    {
        DrainRelayed();
        lock (Pending)
        {
            if (Pending.Count == 0)
            {
                uri = "";
                return false;
            }
            uri = Pending.Dequeue();
            return true;
        }
    }
}
