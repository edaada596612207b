/*
 * Encode and EncodeV2 serialize a snapshot with MessagePack and put their version's four-byte
 * magic in front. Each TryDecode checks that prefix before reading the rest, so TryDecodeV2
 * refuses a V1 buffer and TryDecode refuses a V2 one.
 */
using MessagePack;

namespace FendeZa.Platform.Multiplayer.Net;

/// <summary>
/// A world snapshot on the wire: a four-byte magic that names the version, then the snapshot as
/// MessagePack.
/// </summary>
public static class SnapshotCodec
{
    public static readonly byte[] Magic = "FZS1"u8.ToArray();

    public static readonly byte[] MagicV2 = "FZS2"u8.ToArray();

    public static byte[] Encode(WorldSnapshotV1 snapshot) => Concat(Magic, MessagePackSerializer.Serialize(snapshot));

    public static byte[] EncodeV2(WorldSnapshotV2 snapshot) => Concat(MagicV2, MessagePackSerializer.Serialize(snapshot));

    public static bool TryDecode(byte[] bytes, out WorldSnapshotV1? snapshot) => TryDecode(bytes, Magic, out snapshot);

    public static bool TryDecodeV2(byte[] bytes, out WorldSnapshotV2? snapshot) => TryDecode(bytes, MagicV2, out snapshot);

    private static bool TryDecode<T>(byte[] bytes, byte[] magic, out T? snapshot) where T : class
    {
        snapshot = null;
        // A buffer that is shorter than the magic or starts with another prefix fails here without
        // throwing.
        if (!bytes.AsSpan().StartsWith(magic))
            return false;
        try
        {
            // Only the bytes after the magic are deserialized. If the payload is malformed, the
            // exception is caught below, the method returns false and snapshot stays null.
            snapshot = MessagePackSerializer.Deserialize<T>(bytes.AsMemory(magic.Length));
            return snapshot is not null;
        }
        catch (MessagePackSerializationException)
        {
            return false;
        }
    }

    private static byte[] Concat(byte[] magic, byte[] payload)
    {
        var result = new byte[magic.Length + payload.Length];
        magic.CopyTo(result, 0);
        payload.CopyTo(result, magic.Length);
        return result;
    }
}
