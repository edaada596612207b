/*
 * Moves save packages into and out of the game's Import and Export folders. Import takes the
 * newest package it finds, validates it through SaveExportPackage and reports the outcome in a
 * message. Export packs an existing save file into a new package with a timestamp in its name.
 */
using FendeZa.Core.Save;

namespace FendeZa.UI;

/// <summary>
/// Import/Export 目录下的存档导入导出辅助。
/// </summary>
public static class SaveImportExportHelper
{
    public static string GetImportDirectory(string gameRoot) =>
        Path.Combine(gameRoot, "Import");

    public static string GetExportDirectory(string gameRoot) =>
        Path.Combine(gameRoot, "Export");

    public static string? TryImportLatestPackage(string gameRoot, out string? message)
    {
        message = null;
        var importDir = GetImportDirectory(gameRoot);
        // The folder is created first, so the listing does not fail on a missing folder and the
        // hint message names a folder that exists.
        Directory.CreateDirectory(importDir);

        // Only .sdsave files at the top level count, and the most recently written one is used
        // when there are several.
        var pkg = Directory.GetFiles(importDir, "*.sdsave", SearchOption.TopDirectoryOnly)
            .OrderByDescending(File.GetLastWriteTimeUtc)
            .FirstOrDefault();
        if (pkg == null)
        {
            message = $"请将 .sdsave 文件放入 {importDir}";
            return null;
        }

        // Errors from validation or import become the message and a null result instead of
        // propagating to the caller.
        try
        {
            var validation = SaveExportPackage.ValidateFile(pkg);
            if (!validation.IsValid)
            {
                message = string.Join("; ", validation.Errors);
                return null;
            }

            var slot = SaveExportPackage.ImportValidated(validation, gameRoot);
            message = $"已从 {Path.GetFileName(pkg)} 导入。";
            return slot;
        }
        catch (Exception ex)
        {
            message = ex.Message;
            return null;
        }
    }

    public static string? ExportLatestSave(string gameRoot, string? savePath, SaveSlotMeta? meta = null)
    {
        if (savePath == null || !File.Exists(savePath))
            return null;

        var exportDir = GetExportDirectory(gameRoot);
        Directory.CreateDirectory(exportDir);
        var info = SaveManager.ReadSlotInfoFromPath("export", savePath);
        // The name combines the save's game day with the current UTC time, so day 42 gives
        // site-42-yyyyMMdd-HHmmss.sdsave with the time filled in.
        var name = $"site-{info.GameDay}-{DateTime.UtcNow:yyyyMMdd-HHmmss}.sdsave";
        var target = Path.Combine(exportDir, name);
        SaveExportPackage.Export(savePath, target, Core.GameMetadata.Version,
            Platform.GamePlatform.IsMobile ? "Android" : "Windows",
            meta: meta);
        return target;
    }
}
