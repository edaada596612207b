/*
 * Holds pending dual-authorization entries and network-isolation state; Reset clears both in
 * place, so references held elsewhere stay valid.
 */
using System.Text.Json.Serialization;

namespace FendeZa.Core.Simulation;

/// <summary>网络隔离与双人授权运行时状态。</summary>
public sealed class ContainmentProcedureState
{
    public List<DualAuthPendingEntry> DualAuthPending { get; } = new();
    public NetworkIsolationState NetworkIsolation { get; } = new();

    public void Reset()
    {
        DualAuthPending.Clear();
        NetworkIsolation.Reset();
    }
}
