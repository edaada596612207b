/*
 * Encrypts and decrypts cloud save text with AES-GCM and wraps the result in a camel-case JSON
 * envelope. The envelope holds the version flag enc = 1 and the Base64 nonce, ciphertext and tag.
 * The key comes from PBKDF2-SHA256 over a secret, salted with the user id followed by the cloud
 * key salt, so both sides must pass the same three inputs to DeriveKey.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FendeZa.Platform.Account;

/// <summary>云端存档加解密。</summary>
public static class CloudSaveCrypto
{
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int KeySize = 32;
    private const int Pbkdf2Iterations = 100_000;
    private static readonly JsonSerializerOptions EnvelopeOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public static bool IsEncryptedPayload(string content)
    {
        try
        {
            using var doc = JsonDocument.Parse(content);
            // Unparsable text, a non-object root or a non-integer enc all give false. For example,
            // plain save JSON without "enc" is treated as unencrypted.
            return doc.RootElement.TryGetProperty("enc", out var enc) && enc.GetInt32() == 1;
        }
        catch
        {
            return false;
        }
    }

    public static byte[] DeriveKey(string userId, string cloudKeySalt, string secret)
    {
        // The two parts are joined with no separator between them.
        var salt = Encoding.UTF8.GetBytes($"{userId}{cloudKeySalt}");
        return Rfc2898DeriveBytes.Pbkdf2(
            secret,
            salt,
            Pbkdf2Iterations,
            HashAlgorithmName.SHA256,
            KeySize);
    }

    public static string Encrypt(string plaintext, byte[] key)
    {
        // A fresh random 12-byte nonce is made on every call, so encrypting the same text twice
        // gives different envelopes.
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var plainBytes = Encoding.UTF8.GetBytes(plaintext);
        // GCM ciphertext is the same length as the plaintext, and the 16-byte tag is kept
        // separately.
        var cipher = new byte[plainBytes.Length];
        var tag = new byte[TagSize];
        // DeriveKey returns 32 bytes, which selects AES-256 here.
        using var aes = new AesGcm(key, TagSize);
        aes.Encrypt(nonce, plainBytes, cipher, tag);
        var envelope = new EncryptedEnvelope
        {
            Enc = 1,
            Nonce = Convert.ToBase64String(nonce),
            Cipher = Convert.ToBase64String(cipher),
            Tag = Convert.ToBase64String(tag)
        };
        return JsonSerializer.Serialize(envelope, EnvelopeOptions);
    }

    public static string Decrypt(string envelopeJson, byte[] key)
    {
        var envelope = JsonSerializer.Deserialize<EncryptedEnvelope>(envelopeJson, EnvelopeOptions)
            ?? throw new InvalidOperationException("无效的加密存档格式");
        if (envelope.Enc != 1)
            throw new InvalidOperationException("不支持的加密版本");
        var nonce = Convert.FromBase64String(envelope.Nonce);
        var cipher = Convert.FromBase64String(envelope.Cipher);
        var tag = Convert.FromBase64String(envelope.Tag);
        var plain = new byte[cipher.Length];
        using var aes = new AesGcm(key, TagSize);
        // Throws a CryptographicException when the key is wrong or any envelope field was altered,
        // and Decrypt does not catch it.
        aes.Decrypt(nonce, cipher, tag, plain);
        return Encoding.UTF8.GetString(plain);
    }

    private sealed class EncryptedEnvelope
    {
        public int Enc { get; set; }
        public string Nonce { get; set; } = "";
        public string Cipher { get; set; } = "";
        public string Tag { get; set; } = "";
    }
}
