/*
 * Stores the launcher's machine ID and optional account binding as indented camelCase JSON in
 * launcher_binding.json under a root directory. Load returns null when the file is missing or when
 * any read or parse error occurs, and Save overwrites the whole file.
 */
using System.Text.Json;

namespace FendeZa.Platform.Multiplayer;

/// <summary>启动器与账号绑定记录（本地或与平台同步）。</summary>
public sealed class LauncherBinding
{
    public required string MachineId { get; init; }

    public string? UserId { get; init; }

    public DateTime? BoundAtUtc { get; init; }
}

public static class LauncherBindingFile
{
    public const string FileName = "launcher_binding.json";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public static string GetPath(string rootDir) => Path.Combine(rootDir, FileName);

    public static LauncherBinding? Load(string rootDir)
    {
        var path = GetPath(rootDir);
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<LauncherBinding>(File.ReadAllText(path), JsonOptions);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Save does not create rootDir, so the directory must already exist.
    /// </summary>
    public static void Save(string rootDir, LauncherBinding binding)
    {
        File.WriteAllText(GetPath(rootDir), JsonSerializer.Serialize(binding, JsonOptions));
    }
}
