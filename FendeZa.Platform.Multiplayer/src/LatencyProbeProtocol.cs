namespace FendeZa.Platform.Multiplayer;

/// <summary>
/// The unconnected message a latency probe sends; a host echoes it back unchanged.
/// </summary>
public static class LatencyProbeProtocol
{
    public static readonly byte[] MagicBytes = "FZPROBE1"u8.ToArray();

    public static bool IsProbe(byte[]? data) =>
        data is not null && data.AsSpan().StartsWith(MagicBytes);
}
