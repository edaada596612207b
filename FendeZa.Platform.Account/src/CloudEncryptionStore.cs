/*
 * Reads and writes a CloudEncryptionState as indented JSON in meta/cloud_encryption.json. Load
 * returns a fresh empty state when the file is missing, holds null or cannot be parsed, so callers
 * always get an instance. The state keeps the passphrase as Base64 of its UTF-8 bytes, and
 * Unprotect reverses this exactly.
 */
using System;
using System.IO;
using System.Text.Json;

namespace FendeZa.Platform.Account;

public static class CloudEncryptionStore
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true
    };

    public static string GetPath(string gameRoot) =>
        Path.Combine(gameRoot, "meta", "cloud_encryption.json");

    public static CloudEncryptionState Load(string gameRoot)
    {
        var path = GetPath(gameRoot);
        if (!File.Exists(path))
            return new CloudEncryptionState();
        try
        {
            return JsonSerializer.Deserialize<CloudEncryptionState>(File.ReadAllText(path), Options)
                ?? new CloudEncryptionState();
        }
        catch
        {
            return new CloudEncryptionState();
        }
    }

    public static void Save(string gameRoot, CloudEncryptionState state)
    {
        var path = GetPath(gameRoot);
        // Save creates the meta folder if it is missing, so it works before any other store has
        // made it.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(state, Options));
    }
}

public sealed class CloudEncryptionState
{
    /// <summary>
    /// TryGetPassphrase looks only at ProtectedPassphrase and not at this flag.
    /// </summary>
    public bool PassphraseConfigured { get; set; }

    /// <summary>Base64 编码后的口令。</summary>
    public string? ProtectedPassphrase { get; set; }

    public void SetPassphrase(string passphrase)
    {
        PassphraseConfigured = true;
        ProtectedPassphrase = Protect(passphrase);
    }

    public string? TryGetPassphrase()
    {
        if (string.IsNullOrWhiteSpace(ProtectedPassphrase))
            return null;
        // Unprotect throws FormatException when the stored text is not valid Base64, and nothing
        // here catches it.
        return Unprotect(ProtectedPassphrase);
    }

    private static string Protect(string value) =>
        Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));

    private static string Unprotect(string protectedValue) =>
        System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(protectedValue));
}
