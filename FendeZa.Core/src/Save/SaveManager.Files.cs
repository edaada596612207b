/*
 * Turns a GameWorld into JSON and back, as a plain file or as gzip bytes, through one shared set
 * of serializer options. Building goes through BuildGameSave, which merges tags and then calls
 * BuildGameSaveCore. Loading goes through LoadFromJson and ApplyGameSave, which call
 * ApplyGameSaveCore. Progress callbacks are optional and report 0.06 when a file is read and 0.14
 * when state is applied. A file save also flushes narrative timeline data and rotates autosaves.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Cassie.Protocol;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.Events;
using FendeZa.Core.Modding;
using FendeZa.Core.MarshallCarter;
using FendeZa.Core.Modding.Declarative;
using FendeZa.Core.Mtf;
using FendeZa.Core.RandomCrises;
using FendeZa.Core.Simulation;
using FendeZa.Core.Warhead;

namespace FendeZa.Core.Save;

public static partial class SaveManager
{
    /// <summary>
    /// Used for both writing and reading, so property names stay camelCase in both directions and
    /// saves round-trip.
    /// </summary>
    public static readonly JsonSerializerOptions SerializerOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// Each sub-state is reset first and the saved fields are then copied onto it one by one.
    /// </summary>
    private static void LoadWaveE29C(GameWorld world, ScpWaveE29CSave e29c)
    {
        world.Scp001ExFactory.Reset();
        var ex = e29c.Scp001ExFactory;
        world.Scp001ExFactory.MailStage = ex.MailStage;
        world.Scp001ExFactory.LastMailDay = ex.LastMailDay;
        world.Scp001ExFactory.ChoiceTaken = ex.ChoiceTaken;
        // An unknown or renamed feeding mode string falls back to None instead of failing the whole
        // load.
        world.Scp001ExFactory.FeedingMode = Enum.TryParse<FactoryFeedingMode>(ex.FeedingMode, out var fm)
            ? fm
            : FactoryFeedingMode.None;
        world.Scp001ExFactory.LastChoiceDay = ex.LastChoiceDay;
        world.Scp001ExFactory.NextProposalDay = ex.NextProposalDay;
        world.Scp001ExFactory.MonthlyEventCooldownDay = ex.MonthlyEventCooldownDay;
        world.Scp001ExFactory.HiddenLiability = ex.HiddenLiability;
        world.Scp001ExFactory.ChoiceMailSent = ex.ChoiceMailSent;
        world.Scp001ExFactory.CrossNarrativeMailSent = ex.CrossNarrativeMailSent;

        world.Scp4000Naming.Reset();
        var nm = e29c.Scp4000Naming;
        world.Scp4000Naming.ViolationCount = nm.ViolationCount;
        world.Scp4000Naming.LastViolationMinute = nm.LastViolationMinute;
        world.Scp4000Naming.EpithetRotationIndex = nm.EpithetRotationIndex;
        world.Scp4000Naming.NomenclaturePressure = nm.NomenclaturePressure;
        // Appended rather than assigned, so the earlier Reset call sets what the list holds before
        // the saved hashes are added.
        world.Scp4000Naming.RecentEpithetHashes.AddRange(nm.RecentEpithetHashes);
        world.Scp4000Naming.EshuProtocolCooldownUntil = nm.EshuProtocolCooldownUntil;
        world.Scp4000Naming.EpithetRotatorUnlocked = nm.EpithetRotatorUnlocked;
        world.Scp4000Naming.LastEpithetRecordDay = nm.LastEpithetRecordDay;
    }

    /// <summary>
    /// Passes no slot id and no player tags, so only the difficulty preset tags end up in the
    /// snapshot.
    /// </summary>
    public static byte[] SerializeToGzipBytes(GameWorld world, string label = "coop-sync")
    {
        var game = BuildGameSave(world, label, null, null);
        var json = JsonSerializer.Serialize(game, SerializerOptions);
        var raw = Encoding.UTF8.GetBytes(json);
        // The inner using block disposes the gzip stream before ToArray, which writes out its
        // final compressed block. leaveOpen keeps the memory stream readable after that.
        using var ms = new MemoryStream();
        using (var gzip = new GZipStream(ms, CompressionLevel.Fastest, leaveOpen: true))
            gzip.Write(raw);

        return ms.ToArray();
    }

    /// <summary>
    /// Inverse of SerializeToGzipBytes. The span is copied into an array because MemoryStream needs
    /// one, then the decompressed text goes to LoadFromJson.
    /// </summary>
    public static void LoadFromGzipBytes(GameWorld world, ReadOnlySpan<byte> data, SessionLoadProgress? progress = null)
    {
        using var ms = new MemoryStream(data.ToArray());
        using var gzip = new GZipStream(ms, CompressionMode.Decompress);
        using var reader = new StreamReader(gzip, Encoding.UTF8);
        LoadFromJson(world, reader.ReadToEnd(), progress);
    }

    public static void LoadFromJson(GameWorld world, string json, SessionLoadProgress? progress = null)
    {
        // A JSON literal null deserializes to null and is turned into an InvalidOperationException
        // here. Malformed JSON throws from the serializer itself.
        var game = JsonSerializer.Deserialize<GameSave>(json, SerializerOptions)
                   ?? throw new InvalidOperationException("存档格式无效。");
        ApplyGameSave(world, game, progress);
    }

    public static void Save(GameWorld world, string path, string? label = null, int autosaveRotationCount = 5, string? saveSlotId = null, IReadOnlyList<string>? playerTags = null)
    {
        // The snapshot is built before ActiveSavePath and LastSaveLabel are updated below.
        var game = BuildGameSave(world, label, saveSlotId, playerTags);
        world.ActiveSavePath = path;
        world.LastSaveLabel = label;
        var gameRoot = NarrativeTimelineStore.GetGameRootFromSavePath(path);
        // Pending narrative data is flushed only when a game root can be derived from the path.
        if (!string.IsNullOrEmpty(gameRoot))
            NarrativeTimelineStore.FlushPending(world, gameRoot, path, label);
        var json = JsonSerializer.Serialize(game, SerializerOptions);
        SaveFileWriter.WriteGameSave(path, json);
        var rootForRotate = NarrativeTimelineStore.GetGameRootFromSavePath(path);
        // Rotation runs only after a write to the autosave slot. The paths are compared
        // case-insensitively, so manual and quicksave writes never rotate.
        if (!string.IsNullOrEmpty(rootForRotate)
            && string.Equals(path, SavePaths.Autosave(rootForRotate), StringComparison.OrdinalIgnoreCase))
            AutosaveRotator.RotateAfterSave(rootForRotate, path, autosaveRotationCount);
    }

    /// <summary>
    /// Reports 0.06 after reading starts, and ApplyGameSave later reports 0.14. A null progress is
    /// allowed because Report uses ?.Invoke.
    /// </summary>
    public static void Load(GameWorld world, string path, SessionLoadProgress? progress = null)
    {
        void Report(string message, float value)
        {
            progress?.Invoke(message, value);
        }

        Report("正在读取存档文件…", 0.06f);
        var json = SaveFileWriter.ReadGameSave(path);
        LoadFromJson(world, json, progress);
    }

    private static GameSave BuildGameSave(GameWorld world, string? label, string? saveSlotId, IReadOnlyList<string>? playerTags)
    {
        var presetTags = DifficultyModifierSystem.GetSaveTags(world.Difficulty).ToList();
        // Player tags come before preset tags, so they win when the cap of 8 is reached. Blank
        // tags are dropped, and the rest are trimmed and then de-duplicated ignoring case. For
        // example, ["Speedrun", " speedrun ", ""] plus preset ["Hard"] becomes ["Speedrun",
        // "Hard"].
        var unifiedTags = (playerTags ?? Array.Empty<string>())
            .Concat(presetTags)
            .Where(t => !string.IsNullOrWhiteSpace(t))
            .Select(t => t.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(8)
            .ToList();

        return BuildGameSaveCore(world, label, saveSlotId, unifiedTags);
    }

    /// <summary>
    /// The local Report closure is passed down, so the core load can report further progress
    /// through the same optional callback.
    /// </summary>
    private static void ApplyGameSave(GameWorld world, GameSave save, SessionLoadProgress? progress)
    {
        void Report(string message, float value)
        {
            progress?.Invoke(message, value);
        }

        Report("正在加载游戏状态…", 0.14f);
        ApplyGameSaveCore(world, save, Report);
    }
}
