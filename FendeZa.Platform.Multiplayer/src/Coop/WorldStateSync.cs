/*
 * Moves a world-state byte blob in pieces. The sender compresses the blob with gzip, hashes it
 * with SHA-256 and splits it into fixed-size chunks under a sync ID. On the receiving side,
 * WorldSyncAssembler must be given Begin with the part count and hash before parts arrive; it
 * stores parts by index, joins them in order, and checks the hash before handing back the payload.
 */
using System.IO.Compression;
using System.Security.Cryptography;

namespace FendeZa.Platform.Multiplayer.Coop;

public static class WorldStateSync
{
    /// <summary>
    /// 48 KiB, that is 49152 bytes per chunk.
    /// </summary>
    public const int DefaultChunkSize = 48 * 1024;

    public static byte[] CompressGzip(ReadOnlySpan<byte> data)
    {
        using var output = new MemoryStream();
        // The gzip stream is closed in its own block so its final data is written into output
        // before ToArray. leaveOpen keeps output usable after the gzip stream is closed.
        using (var gzip = new GZipStream(output, CompressionLevel.Fastest, leaveOpen: true))
            gzip.Write(data);
        return output.ToArray();
    }

    public static byte[] DecompressGzip(ReadOnlySpan<byte> data)
    {
        using var input = new MemoryStream(data.ToArray());
        using var gzip = new GZipStream(input, CompressionMode.Decompress);
        using var output = new MemoryStream();
        gzip.CopyTo(output);
        return output.ToArray();
    }

    public static string ComputeSha256Hex(ReadOnlySpan<byte> data) =>
        Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant();

    /// <summary>
    /// Worked example: 100000 bytes give chunks of 49152, 49152 and 1696 bytes. Empty input still
    /// gives one empty chunk, so a transfer always has at least one part.
    /// </summary>
    public static IReadOnlyList<byte[]> SplitChunks(ReadOnlySpan<byte> data, int chunkSize = DefaultChunkSize)
    {
        var chunks = new List<byte[]>();
        for (var offset = 0; offset < data.Length; offset += chunkSize)
        {
            var len = Math.Min(chunkSize, data.Length - offset);
            var chunk = data.Slice(offset, len).ToArray();
            chunks.Add(chunk);
        }

        if (chunks.Count == 0)
            chunks.Add(Array.Empty<byte>());
        return chunks;
    }

    public static byte[] CombineChunks(IEnumerable<byte[]> chunks)
    {
        using var output = new MemoryStream();
        foreach (var chunk in chunks)
            output.Write(chunk);
        return output.ToArray();
    }

    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens.
    /// </summary>
    public static string BuildSyncId() => Guid.NewGuid().ToString("N");
}

public sealed class WorldSyncAssembler
{
    private readonly Dictionary<int, byte[]> _parts = new();
    private string? _syncId;
    private int _totalParts;
    private string? _sha256;

    /// <summary>
    /// True only after Begin has set a positive part count and every index from 0 to totalParts−1
    /// has arrived.
    /// </summary>
    public bool IsComplete => _totalParts > 0 && _parts.Count == _totalParts;

    /// <summary>
    /// Clears any parts from an earlier transfer, so calling it again restarts the transfer.
    /// </summary>
    public void Begin(string syncId, int totalParts, string sha256)
    {
        _syncId = syncId;
        _totalParts = totalParts;
        _sha256 = sha256;
        _parts.Clear();
    }

    /// <summary>
    /// Rejects parts before Begin and indices out of range. A repeated index overwrites the earlier
    /// bytes. The return value reports whether the set is now complete.
    /// </summary>
    public bool AddPart(int index, byte[] data)
    {
        if (_syncId == null)
            return false;
        if (index < 0 || index >= _totalParts)
            return false;
        _parts[index] = data;
        return IsComplete;
    }

    public bool TryComplete(out byte[]? payload, out string? error)
    {
        payload = null;
        error = null;
        if (!IsComplete)
        {
            error = "分块未收齐";
            return false;
        }

        var ordered = Enumerable.Range(0, _totalParts).Select(i => _parts[i]).ToArray();
        payload = WorldStateSync.CombineChunks(ordered);
        // ComputeSha256Hex returns lowercase hex, so the expected hash matches in either case. On
        // a mismatch no payload is returned, but the stored parts remain until Reset or Begin.
        if (!string.Equals(WorldStateSync.ComputeSha256Hex(payload), _sha256, StringComparison.OrdinalIgnoreCase))
        {
            error = "世界同步校验失败";
            payload = null;
            return false;
        }

        return true;
    }

    public void Reset()
    {
        _parts.Clear();
        _syncId = null;
        _totalParts = 0;
        _sha256 = null;
    }
}
