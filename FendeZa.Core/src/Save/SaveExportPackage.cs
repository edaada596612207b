/*
 * Packs a save into a zip package and unpacks it again. `Export` writes a manifest carrying the
 * SHA-256 of the decrypted save JSON, the save itself, optional slot metadata and an optional
 * thumbnail. `Validate` reads a package, rechecks the hash and the save's version field, and
 * collects errors and warnings. `ImportValidated` accepts only a result that passed and writes its
 * save into a library slot.
 */
using System.IO.Compression;
using System.Text.Json;

namespace FendeZa.Core.Save;

public sealed class SaveExportManifest
{
    public int PackageVersion { get; set; } = 1;
    public int SaveSchemaVersion { get; set; }
    public string GameVersion { get; set; } = "";
    public string Platform { get; set; } = "";
    /// <summary>
    /// Lowercase hex SHA-256 of the plaintext JSON text, before `WriteGameSave` encrypts it again
    /// on import.
    /// </summary>
    public string Sha256 { get; set; } = "";
    public DateTime ExportedAtUtc { get; set; } = DateTime.UtcNow;
    public string? DisplayName { get; set; }
    public List<string> ModList { get; set; } = new();
}

public sealed class SaveExportValidationResult
{
    public bool IsValid { get; set; }
    public List<string> Warnings { get; } = new();
    public List<string> Errors { get; } = new();
    public SaveExportManifest? Manifest { get; set; }
    public string? SaveJson { get; set; }
    public SaveSlotMeta? Meta { get; set; }
}

public static class SaveExportPackage
{
    public const string Extension = ".sdsave";

    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public static void Export(
        string savePath,
        string outputPath,
        string gameVersion,
        string platform,
        SaveSlotMeta? meta = null,
        string? thumbnailPath = null)
    {
        if (!File.Exists(savePath))
            throw new FileNotFoundException("找不到存档文件。", savePath);

        // `ReadGameSave` unwraps the encrypted form when needed, so the package holds plaintext
        // JSON.
        var saveJson = SaveFileWriter.ReadGameSave(savePath);
        var sha = SaveFileWriter.ComputeSha256(saveJson);

        // A save whose metadata cannot be parsed is still exported, with schema version 0, no mods
        // and no label.
        SaveMetadataSummary summary;
        try
        {
            summary = SaveMetadataReader.ReadFromJson(saveJson, savePath);
        }
        catch
        {
            summary = new SaveMetadataSummary { SourcePath = savePath };
        }

        var manifest = new SaveExportManifest
        {
            GameVersion = gameVersion,
            Platform = platform,
            Sha256 = sha,
            ExportedAtUtc = DateTime.UtcNow,
            ModList = summary.ModSummary.ToList(),
            SaveSchemaVersion = summary.Version,
            DisplayName = meta?.DisplayName ?? summary.SaveLabel
        };

        // Removes any existing file first, because the zip is opened in create mode.
        if (File.Exists(outputPath))
            File.Delete(outputPath);

        using var zip = ZipFile.Open(outputPath, ZipArchiveMode.Create);
        WriteEntry(zip, "manifest.json", JsonSerializer.Serialize(manifest, Options));
        WriteEntry(zip, "save.json", saveJson);

        if (meta != null)
            WriteEntry(zip, "meta.json", JsonSerializer.Serialize(meta, Options));

        if (!string.IsNullOrEmpty(thumbnailPath) && File.Exists(thumbnailPath))
            zip.CreateEntryFromFile(thumbnailPath, "thumbnail.png", CompressionLevel.Optimal);
    }

    public static SaveExportValidationResult Validate(Stream packageStream)
    {
        var result = new SaveExportValidationResult();
        // `leaveOpen` keeps the caller's stream usable after the archive is disposed;
        // `ValidateFile` disposes it itself.
        using var zip = new ZipArchive(packageStream, ZipArchiveMode.Read, leaveOpen: true);

        var manifestEntry = zip.GetEntry("manifest.json");
        var saveEntry = zip.GetEntry("save.json");
        if (manifestEntry == null || saveEntry == null)
        {
            result.Errors.Add("导出包缺少 manifest.json 或 save.json。");
            result.IsValid = false;
            return result;
        }

        SaveExportManifest manifest;
        try
        {
            using var mStream = manifestEntry.Open();
            using var mReader = new StreamReader(mStream);
            // A manifest that deserializes to null is turned into an exception, so it takes the
            // same "invalid format" path as broken JSON.
            manifest = JsonSerializer.Deserialize<SaveExportManifest>(mReader.ReadToEnd(), Options)
                       ?? throw new InvalidOperationException();
        }
        catch
        {
            result.Errors.Add("manifest.json 格式无效。");
            result.IsValid = false;
            return result;
        }

        string saveJson;
        using (var sStream = saveEntry.Open())
        using (var sReader = new StreamReader(sStream))
            saveJson = sReader.ReadToEnd();

        var actualSha = SaveFileWriter.ComputeSha256(saveJson);
        // Case-insensitive, so a manifest with uppercase hex still matches the lowercase hash
        // computed here.
        if (!string.Equals(actualSha, manifest.Sha256, StringComparison.OrdinalIgnoreCase))
            result.Errors.Add("存档 SHA256 校验失败，文件可能已损坏。");

        SaveSlotMeta? meta = null;
        var metaEntry = zip.GetEntry("meta.json");
        // A broken `meta.json` only adds a warning and leaves `Meta` null, so it does not block
        // import.
        if (metaEntry != null)
        {
            try
            {
                using var stream = metaEntry.Open();
                using var reader = new StreamReader(stream);
                meta = JsonSerializer.Deserialize<SaveSlotMeta>(reader.ReadToEnd(), Options);
            }
            catch
            {
                result.Warnings.Add("meta.json 无法解析，将忽略标签信息。");
            }
        }

        try
        {
            var summary = SaveMetadataReader.ReadFromJson(saveJson);
            // Version 0 is also what the reader returns when the field is missing, so both cases
            // report the same error.
            if (summary.Version <= 0)
                result.Errors.Add("save.json 缺少有效 version 字段。");
        }
        catch
        {
            result.Errors.Add("save.json 不是有效的游戏存档。");
        }

        // Manifest and save text are filled in even when errors exist, so a caller can show
        // details for a failed package.
        result.Manifest = manifest;
        result.SaveJson = saveJson;
        result.Meta = meta;
        result.IsValid = result.Errors.Count == 0;
        return result;
    }

    public static string ImportValidated(
        SaveExportValidationResult validation,
        string gameRoot,
        string? targetSlotId = null,
        bool allowOverwrite = false)
    {
        // Guards against importing a result whose `Validate` reported errors.
        if (!validation.IsValid || validation.SaveJson == null)
            throw new InvalidOperationException("导出包未通过校验。");

        // Without a target slot, a new slot is named from the package's meta, then its manifest,
        // then "导入存档".
        var slotId = targetSlotId ?? SaveLibrary.CreateSlot(
            gameRoot,
            validation.Meta?.DisplayName ?? validation.Manifest?.DisplayName ?? "导入存档",
            validation.Meta?.Tags);

        var targetPath = SaveLibrary.GetSavePath(gameRoot, slotId);
        // The overwrite check applies to the resolved path, including a slot that was just
        // created.
        if (File.Exists(targetPath) && !allowOverwrite)
            throw new InvalidOperationException("目标槽位已有存档。");

        SaveFileWriter.WriteGameSave(targetPath, validation.SaveJson);
        if (validation.Meta != null)
        {
            // The imported meta is re-keyed to the destination slot before it is saved, replacing
            // whatever id the package carried.
            validation.Meta.Id = slotId;
            SaveLibrary.SaveMeta(gameRoot, validation.Meta);
        }

        return targetPath;
    }

    public static SaveExportValidationResult ValidateFile(string packagePath)
    {
        using var stream = File.OpenRead(packagePath);
        return Validate(stream);
    }

    private static void WriteEntry(ZipArchive zip, string name, string content)
    {
        var entry = zip.CreateEntry(name, CompressionLevel.Optimal);
        using var stream = entry.Open();
        using var writer = new StreamWriter(stream);
        writer.Write(content);
    }
}
