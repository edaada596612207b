/*
 * Records offline incident replays: `Tick` takes one map snapshot per new game minute into a queue
 * that holds only the latest five frames. `OnBreach` copies that queue as the "before" frames and
 * starts an "after" list, which later ticks fill. Once five after-frames exist,
 * `FlushActiveCapture` writes everything under the replays folder and prunes old replays to the
 * newest ten. The queue, the last sampled minute and the pending capture are static state shared
 * by all calls, and `ResetSession` clears them. `ListReplays` and `LoadReplay` read the saved
 * folders back and skip unreadable files.
 */
using System.Text.Json;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Save;

/// <summary>本地离线回放：事故前 5 分钟环形缓冲 + 事故后 5 分钟快照。</summary>
public static class ReplayRingBuffer
{
    public const int MaxReplays = 10;
    public const int BufferMinutes = 5;
    public const int AfterCaptureMinutes = 5;

    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// Ring of the most recent per-minute frames; `Tick` trims it to `BufferMinutes` after each
    /// enqueue.
    /// </summary>
    private static readonly Queue<MapReplaySnapshot> _minuteBuffer = new();
    /// <summary>
    /// Starts at -1 so the first tick of a session always samples, since no game minute equals it.
    /// </summary>
    private static long _lastSampleMinute = -1;
    /// <summary>
    /// At most one capture is pending; a new breach overwrites this reference, so any earlier
    /// unflushed session is dropped unwritten.
    /// </summary>
    private static ReplaySession? _activeCapture;
    private static int _afterFramesRemaining;

    public static string GetReplaysDirectory(string gameRoot) =>
        Path.Combine(SavePaths.GetSavesDirectory(gameRoot), "replays");

    /// <summary>
    /// Clears every piece of static state, so no buffered frame or pending capture carries over
    /// into the next session.
    /// </summary>
    public static void ResetSession()
    {
        _minuteBuffer.Clear();
        _activeCapture = null;
        _lastSampleMinute = -1;
        _afterFramesRemaining = 0;
    }

    /// <summary>每分钟采样一次（含事故后 5 分钟）。</summary>
    public static void Tick(GameWorld world)
    {
        // Once the outcome leaves `Playing`, no frames are sampled and a pending capture receives
        // no more after-frames, so it is not flushed.
        if (world.Outcome != GameOutcome.Playing)
            return;

        // Several calls within the same game minute produce a single frame.
        if (world.GameMinute == _lastSampleMinute)
            return;
        _lastSampleMinute = world.GameMinute;

        var frame = MapReplaySnapshot.Capture(world, null);
        _minuteBuffer.Enqueue(frame);
        // With `BufferMinutes` = 5, a sixth enqueue removes the oldest frame, leaving the five
        // most recent minutes.
        while (_minuteBuffer.Count > BufferMinutes)
            _minuteBuffer.Dequeue();

        // Each sampled minute after a breach adds one frame tagged with the SCP id; the flush runs
        // on the tick that brings the counter to zero.
        if (_activeCapture != null && _afterFramesRemaining > 0)
        {
            _activeCapture.AfterFrames.Add(MapReplaySnapshot.Capture(world, _activeCapture.Meta.ScpId));
            _afterFramesRemaining--;
            if (_afterFramesRemaining <= 0)
                FlushActiveCapture(world);
        }
    }

    public static void OnBreach(GameWorld world, string scpId, Guid roomInstanceId)
    {
        // Without an active save path there is nowhere to write, so no capture starts.
        var gameRoot = GetGameRootFromWorld(world);
        if (string.IsNullOrEmpty(gameRoot))
            return;

        var room = world.GetAllRooms().FirstOrDefault(r => r.InstanceId == roomInstanceId);
        // The folder id is the UTC wall-clock time to the second; replays are later listed by
        // `RecordedAtUtc`, not by this id.
        var id = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");
        _activeCapture = new ReplaySession
        {
            Meta = new ReplaySessionMeta
            {
                Id = id,
                ScpId = scpId,
                GameDay = world.GameDay,
                RoomLabel = room?.DefinitionId,
                RecordedAtUtc = DateTime.UtcNow
            },
            BeforeFrames = _minuteBuffer.ToList()
        };
        // The breach moment itself is the first after-frame. That is why only `AfterCaptureMinutes
        // - 1` (4) more are counted down, for 5 after-frames in total.
        _activeCapture.AfterFrames.Add(MapReplaySnapshot.Capture(world, scpId));
        _afterFramesRemaining = AfterCaptureMinutes - 1;
    }

    public static IReadOnlyList<ReplaySessionMeta> ListReplays(string gameRoot)
    {
        var dir = GetReplaysDirectory(gameRoot);
        if (!Directory.Exists(dir))
            return Array.Empty<ReplaySessionMeta>();

        // Subfolders without a readable `meta.json` are skipped here, and the result is ordered
        // newest first.
        return Directory.GetDirectories(dir)
            .Select(d =>
            {
                var metaPath = Path.Combine(d, "meta.json");
                if (!File.Exists(metaPath))
                    return null;
                try
                {
                    return JsonSerializer.Deserialize<ReplaySessionMeta>(File.ReadAllText(metaPath), Options);
                }
                catch
                {
                    return null;
                }
            })
            .OfType<ReplaySessionMeta>()
            .OrderByDescending(m => m.RecordedAtUtc)
            .ToList();
    }

    public static ReplaySession? LoadReplay(string gameRoot, string replayId)
    {
        var dir = Path.Combine(GetReplaysDirectory(gameRoot), replayId);
        if (!Directory.Exists(dir))
            return null;
        try
        {
            var meta = JsonSerializer.Deserialize<ReplaySessionMeta>(
                File.ReadAllText(Path.Combine(dir, "meta.json")), Options);
            if (meta == null)
                return null;
            var before = LoadFrames(Path.Combine(dir, "before"));
            var after = LoadFrames(Path.Combine(dir, "after"));
            return new ReplaySession { Meta = meta, BeforeFrames = before, AfterFrames = after };
        }
        catch
        {
            return null;
        }
    }

    private static void FlushActiveCapture(GameWorld world)
    {
        if (_activeCapture == null)
            return;

        // If the save path has disappeared since the breach, the capture is discarded rather than
        // kept for a later flush.
        var gameRoot = GetGameRootFromWorld(world);
        if (string.IsNullOrEmpty(gameRoot))
        {
            _activeCapture = null;
            return;
        }

        var replayDir = Path.Combine(GetReplaysDirectory(gameRoot), _activeCapture.Meta.Id);
        Directory.CreateDirectory(replayDir);

        SaveFileWriter.WriteAtomic(
            Path.Combine(replayDir, "meta.json"),
            JsonSerializer.Serialize(_activeCapture.Meta, Options));

        SaveFrames(Path.Combine(replayDir, "before"), _activeCapture.BeforeFrames);
        SaveFrames(Path.Combine(replayDir, "after"), _activeCapture.AfterFrames);

        // Pruning runs after the new folder is written, so the newly saved replay counts toward
        // the limit.
        PruneOldReplays(gameRoot);
        _activeCapture = null;
    }

    private static void PruneOldReplays(string gameRoot)
    {
        var list = ListReplays(gameRoot);
        // The list is newest first, so skipping `MaxReplays` (10) leaves only the older folders,
        // which are then deleted.
        foreach (var stale in list.Skip(MaxReplays).ToList())
        {
            var dir = Path.Combine(GetReplaysDirectory(gameRoot), stale.Id);
            if (Directory.Exists(dir))
            {
                try { Directory.Delete(dir, recursive: true); } catch { /* best-effort */ }
            }
        }
    }

    private static void SaveFrames(string directory, List<MapReplaySnapshot> frames)
    {
        Directory.CreateDirectory(directory);
        // Names are zero-padded to three digits (frame-000, frame-001…), so the ordinal sort in
        // `LoadFrames` restores the original order.
        for (var i = 0; i < frames.Count; i++)
        {
            SaveFileWriter.WriteAtomic(
                Path.Combine(directory, $"frame-{i:D3}.json"),
                JsonSerializer.Serialize(frames[i], Options));
        }
    }

    private static List<MapReplaySnapshot> LoadFrames(string directory)
    {
        if (!Directory.Exists(directory))
            return new List<MapReplaySnapshot>();
        // Ordinal order on the padded names reproduces write order; frames that fail to parse are
        // silently left out.
        return Directory.GetFiles(directory, "frame-*.json")
            .OrderBy(f => f, StringComparer.Ordinal)
            .Select(f =>
            {
                try { return JsonSerializer.Deserialize<MapReplaySnapshot>(File.ReadAllText(f), Options); }
                catch { return null; }
            })
            .OfType<MapReplaySnapshot>()
            .ToList();
    }

    private static string? GetGameRootFromWorld(GameWorld world)
    {
        if (string.IsNullOrEmpty(world.ActiveSavePath))
            return null;
        return NarrativeTimelineStore.GetGameRootFromSavePath(world.ActiveSavePath);
    }
}
