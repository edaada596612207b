/*
 * Writes text files through a temporary file that is read back and compared before it replaces the
 * target. Also wraps game saves with the local encryption helper on write and unwraps them on
 * read, and computes SHA-256 hashes of text.
 */
using System.Security.Cryptography;
using System.Text;

namespace FendeZa.Core.Save;

public static class SaveFileWriter
{
    public static string ComputeSha256(string content)
    {
        var bytes = Encoding.UTF8.GetBytes(content);
        // UTF-8 bytes hashed and rendered as lowercase hex, 64 characters.
        return Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
    }

    /// <summary>写入校验后的 UTF-8 文件（先写临时文件再替换）。</summary>
    public static void WriteAtomic(string path, string content)
    {
        var dir = Path.GetDirectoryName(path) ?? throw new InvalidOperationException("Invalid save path.");
        Directory.CreateDirectory(dir);
        var tempPath = path + ".tmp";

        File.WriteAllText(tempPath, content, Encoding.UTF8);
        // The temporary file is read back and compared with the intended text, so a mismatched
        // write never replaces the existing file.
        var written = File.ReadAllText(tempPath, Encoding.UTF8);
        if (!string.Equals(written, content, StringComparison.Ordinal))
        {
            TryDelete(tempPath);
            throw new IOException("存档写入校验失败。");
        }

        // The old file is deleted just before the move, because `File.Move` here is called without
        // overwrite.
        if (File.Exists(path))
            File.Delete(path);
        File.Move(tempPath, path);
    }

    public static void WriteGameSave(string path, string plaintextJson) =>
        WriteAtomic(path, LocalSaveCrypto.Encrypt(plaintextJson));

    public static string ReadGameSave(string path) =>
        LocalSaveCrypto.UnwrapIfNeeded(File.ReadAllText(path, Encoding.UTF8));

    private static void TryDelete(string path)
    {
        try { File.Delete(path); }
        catch { /* best-effort cleanup */ }
    }
}
