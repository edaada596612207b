/*
 * Wraps save text in AES-GCM under a 256-bit key and stores the result as a camelCase JSON
 * envelope with base64 nonce, ciphertext and tag. Encrypt draws a fresh random 12-byte nonce on
 * every call, and Decrypt reverses the process. On the reading path, UnwrapIfNeeded first asks
 * IsEncryptedPayload whether the text is an envelope: plain text comes back unchanged, and a
 * failed tag check is rethrown as InvalidOperationException. The key is shared static state,
 * derived on the first Encrypt or Decrypt and reused afterwards.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FendeZa.Core.Save;

/// <summary>
/// 本地单机存档包装（非安全边界；防旁路/误改；密钥随分发进程序集）。
/// v1 envelope：{ "sdEnc": 1, "nonce": base64(12), "cipher": base64, "tag": base64 }。
/// </summary>
public static class LocalSaveCrypto
{
    public const int EnvelopeVersion = 1;

    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int KeySize = 32;
    private const int Pbkdf2Iterations = 120_000;

    /// <summary>
    /// The camelCase policy writes SdEnc as "sdEnc", which is the exact name IsEncryptedPayload
    /// probes for, so envelopes written here are recognised when read back.
    /// </summary>
    private static readonly JsonSerializerOptions EnvelopeOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// Lazy postpones the 120,000-iteration PBKDF2 run until first use and runs it once; the
    /// default Lazy mode is thread-safe.
    /// </summary>
    private static readonly Lazy<byte[]> Key = new(DeriveKey);

    private sealed class LocalEncryptedEnvelope
    {
        public int SdEnc { get; set; }
        public string Nonce { get; set; } = "";
        public string Cipher { get; set; } = "";
        public string Tag { get; set; } = "";
    }

    /// <summary>
    /// 判断磁盘内容是否为本地加密包装（仅 JSON 含 sdEnc:1，不做 AEAD 校验）。
    /// </summary>
    public static bool IsEncryptedPayload(string content)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return false;
        }

        try
        {
            using var doc = JsonDocument.Parse(content);
            // A JSON root that is not an object makes TryGetProperty throw, and a non-integral
            // number makes GetInt32 throw; both are caught below and read as not encrypted, as are
            // a string "1" and any version other than 1.
            return doc.RootElement.TryGetProperty("sdEnc", out var enc)
                   && enc.ValueKind == JsonValueKind.Number
                   && enc.GetInt32() == EnvelopeVersion;
        }
        catch
        {
            return false;
        }
    }

    public static string Encrypt(string plaintext)
    {
        ArgumentNullException.ThrowIfNull(plaintext);

        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var plain = Encoding.UTF8.GetBytes(plaintext);
        // GCM adds no padding, so the ciphertext is exactly as long as the UTF-8 plaintext, and
        // the authentication tag is kept separately.
        var cipher = new byte[plain.Length];
        var tag = new byte[TagSize];

        // The tag size given to AesGcm must match the 16-byte tag buffer.
        using var gcm = new AesGcm(Key.Value, TagSize);
        gcm.Encrypt(nonce, plain, cipher, tag);

        var env = new LocalEncryptedEnvelope
        {
            SdEnc = EnvelopeVersion,
            Nonce = Convert.ToBase64String(nonce),
            Cipher = Convert.ToBase64String(cipher),
            Tag = Convert.ToBase64String(tag)
        };
        return JsonSerializer.Serialize(env, EnvelopeOptions);
    }

    public static string Decrypt(string envelopeJson)
    {
        // A JSON literal null deserializes to null and is rejected here.
        var env = JsonSerializer.Deserialize<LocalEncryptedEnvelope>(envelopeJson, EnvelopeOptions)
                  ?? throw new InvalidOperationException("无效的加密存档格式。");

        if (env.SdEnc != EnvelopeVersion)
        {
            throw new InvalidOperationException("不支持的本地存档加密版本。");
        }

        var nonce = Convert.FromBase64String(env.Nonce);
        var cipher = Convert.FromBase64String(env.Cipher);
        var tag = Convert.FromBase64String(env.Tag);
        var plain = new byte[cipher.Length];

        using var gcm = new AesGcm(Key.Value, TagSize);
        // On a tag mismatch this throws a CryptographicException before any plaintext is returned,
        // and UnwrapIfNeeded turns that into its corrupt-save message.
        gcm.Decrypt(nonce, cipher, tag, plain);

        return Encoding.UTF8.GetString(plain);
    }

    /// <summary>
    /// 若 content 为 v1 本地加密包装则解密，否则原样返回；解密失败抛 <see cref="InvalidOperationException"/>。
    /// </summary>
    public static string UnwrapIfNeeded(string content)
    {
        if (!IsEncryptedPayload(content))
        {
            return content;
        }

        try
        {
            return Decrypt(content);
        }
        catch (CryptographicException)
        {
            throw new InvalidOperationException("存档已损坏或被篡改，无法读取。");
        }
    }

    /// <summary>
    /// PBKDF2 with HMAC-SHA256 and 120,000 iterations over a fixed passphrase and salt yields 32
    /// bytes for AES-256. Because the inputs are constants, every run derives the same key.
    /// </summary>
    private static byte[] DeriveKey()
    {
        var pass = string.Concat("<LOCAL_SAVE_PASSPHRASE_PART_1>", "<LOCAL_SAVE_PASSPHRASE_PART_2>");
        var salt = Encoding.UTF8.GetBytes("<LOCAL_SAVE_SALT>");
        return Rfc2898DeriveBytes.Pbkdf2(
            pass,
            salt,
            Pbkdf2Iterations,
            HashAlgorithmName.SHA256,
            KeySize);
    }
}
