using System.Security.Cryptography;
using FendeZa.Platform.Account;

namespace FendeZa.Tests;

public class AccountTests
{
    [Fact]
    public void CloudSave_EncryptedAndDecryptedBack_WrongKeyRefused()
    {
        var key = CloudSaveCrypto.DeriveKey("user-1", "salt", "passphrase");
        var envelope = CloudSaveCrypto.Encrypt("{\"day\":12}", key);

        Assert.True(CloudSaveCrypto.IsEncryptedPayload(envelope));
        Assert.False(CloudSaveCrypto.IsEncryptedPayload("{\"day\":12}"));
        Assert.Equal("{\"day\":12}", CloudSaveCrypto.Decrypt(envelope, key));
        var otherUsersKey = CloudSaveCrypto.DeriveKey("user-2", "salt", "passphrase");
        Assert.ThrowsAny<CryptographicException>(() => CloudSaveCrypto.Decrypt(envelope, otherUsersKey));
    }

    [Fact]
    public void SessionStore_KeepsAndClearsSession_DropsExpiredOne()
    {
        var store = new AccountSessionStore(Directory.CreateTempSubdirectory().FullName);
        store.Save(Session(DateTime.UtcNow.AddHours(1)));
        Assert.Equal("tok", store.Load()?.Token);

        store.TryDelete();
        Assert.Null(store.Load());

        store.Save(Session(DateTime.UtcNow.AddMinutes(-1)));
        Assert.Null(store.Load());
    }

    private static AccountSession Session(DateTime expires) => new()
    {
        Token = "tok", ExpiresAtUtc = expires, UserId = "u1", Username = "alice", DisplayName = "Alice"
    };
}
