/*
 * Resolves a per-install launcher ID from three sources in order: the MachineId in
 * launcher_binding.json, then launcher_instance_id.txt, then a new GUID. When the ID comes from
 * the text file or is newly made, it is written back into the binding file, and any existing
 * UserId and BoundAtUtc are kept.
 */
using System.Security.Cryptography;
using System.Text;

namespace FendeZa.Platform.Multiplayer;

public static class MachineIdProvider
{
    private const string InstanceFileName = "launcher_instance_id.txt";

    /// <summary>
    /// 获取启动器实例 ID。返回的是某个启动器数据目录的实例 ID，不是真实的 PC 硬件 ID。
    /// </summary>
    public static string GetOrCreate(string rootDir)
    {
        var existing = LauncherBindingFile.Load(rootDir);
        if (!string.IsNullOrWhiteSpace(existing?.MachineId))
        {
            return existing.MachineId;
        }

        var instancePath = Path.Combine(rootDir, InstanceFileName);

        if (File.Exists(instancePath))
        {
            var fileId = File.ReadAllText(instancePath).Trim();
            if (!string.IsNullOrWhiteSpace(fileId))
            {
                PersistMachineId(rootDir, fileId, existing);
                return fileId;
            }
        }

        // Format "N" gives 32 hex digits without hyphens. The directory is created before the
        // instance file is written, so both writes succeed on a fresh root.
        var machineId = Guid.NewGuid().ToString("N");
        Directory.CreateDirectory(rootDir);
        File.WriteAllText(instancePath, machineId);
        PersistMachineId(rootDir, machineId, existing);
        return machineId;
    }

    private static void PersistMachineId(string rootDir, string machineId, LauncherBinding? existing)
    {
        LauncherBindingFile.Save(rootDir, new LauncherBinding
        {
            MachineId = machineId,
            UserId = existing?.UserId,
            BoundAtUtc = existing?.BoundAtUtc
        });
    }

    /// <summary>
    /// 已废弃：旧版机器特征 ID。请使用 <see cref="GetOrCreate"/> 获取实例 ID。
    /// </summary>
    [Obsolete("Use GetOrCreate for per-instance random IDs.")]
    public static string ComputeMachineId()
    {
        // Hashes machine name, user name and OS version with SHA-256 and keeps the first 32 of the
        // 64 hex characters, lowercased.
        var raw = $"{Environment.MachineName}|{Environment.UserName}|{Environment.OSVersion}";
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(raw));
        return Convert.ToHexString(hash)[..32].ToLowerInvariant();
    }
}
