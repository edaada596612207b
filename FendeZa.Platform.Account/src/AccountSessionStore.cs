/*
 * Persists one AccountSession as camel-case JSON in meta/account_session.json, creating the meta
 * folder when the store is constructed. Load returns null for a missing, unreadable or expired
 * file.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FendeZa.Platform.Account;

public sealed class AccountSessionStore
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
    private readonly string _path;

    public AccountSessionStore(string gameRoot)
    {
        var metaRoot = Path.Combine(gameRoot, "meta");
        Directory.CreateDirectory(metaRoot);
        _path = Path.Combine(metaRoot, "account_session.json");
    }

    public AccountSession? Load()
    {
        if (!File.Exists(_path))
            return null;
        try
        {
            var session = JsonSerializer.Deserialize<AccountSession>(File.ReadAllText(_path), Options);
            // Null or expired content is deleted, so the next Load finds no file.
            if (session is null || session.IsExpired)
            {
                TryDelete();
                return null;
            }
            return session;
        }
        catch
        {
            // A parse failure returns null but leaves the file in place until Save overwrites it
            // or TryDelete removes it.
            return null;
        }
    }

    public void Save(AccountSession session)
    {
        // Save overwrites the file without checking whether the session is valid or expired.
        File.WriteAllText(_path, JsonSerializer.Serialize(session, Options));
    }

    public void TryDelete()
    {
        if (File.Exists(_path))
            File.Delete(_path);
    }
}
