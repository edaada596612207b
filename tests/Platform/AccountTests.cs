using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using FendeZa.Core.Save;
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

    /// <summary>Only the fendeza://auth/callback link sets a session; another game link carrying a token is refused.</summary>
    [Fact]
    public void AuthCallback_OnlyTheCallbackLinkSetsASession()
    {
        var account = new FoundationAccountService(Directory.CreateTempSubdirectory().FullName);
        var expires = Uri.EscapeDataString(DateTime.UtcNow.AddHours(1).ToString("O"));

        Assert.False(account.TryHandleAuthCallbackUri($"fendeza://open/save?token=t&expiresAt={expires}", out _));
        Assert.False(account.IsLoggedIn);
        Assert.True(account.TryHandleAuthCallbackUri($"fendeza://auth/callback?token=t&expiresAt={expires}&username=alice", out var error), error);
        Assert.Equal("alice", account.CurrentSession?.Username);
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

    /// <summary>
    /// The main menu's refresh (pushPendingFirst) asks the site about the manual save first: a
    /// newer cloud copy is left alone, a newer local save is uploaded before the slot list is pulled.
    /// </summary>
    [Fact]
    public async Task BackgroundRefresh_PushesOnlyANewerLocalSave_BeforeItPulls()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(SavePaths.GetSavesDirectory(root));
        SaveFileWriter.WriteGameSave(SavePaths.Manual(root), """{"version":1,"gameMinute":2880}""");
        var conflictKind = "remoteNewer";
        using var site = SignedInWithSite(root, request => request.EndsWith("conflict-check") ? $$"""{"kind":"{{conflictKind}}"}""" : "{}", out var requests);
        // A provider runs one background refresh at a time, so each step uses its own.
        void Refresh() => new RemoteCloudSaveProvider(new FoundationAccountService(root), root, encryptionEnabled: false)
            .ScheduleBackgroundRefresh(pushPendingFirst: true);

        Refresh();
        await WaitFor(() => requests.Contains("GET /api/game/cloud/slots"));
        await Task.Delay(1000); // an upload, were one made, would come within this
        Assert.Equal(["POST /api/game/cloud/slots/0/conflict-check", "GET /api/game/cloud/slots"], requests);

        lock (requests) requests.Clear();
        conflictKind = "localNewer";
        Refresh();
        await WaitFor(() => requests.Contains("PUT /api/game/cloud/slots/0"));
        Assert.Equal("POST /api/game/cloud/slots/0/conflict-check", requests[0]);
    }

    /// <summary>
    /// A save over the 512 KB threshold goes up in parts; its cloud copy is cached as a small one's
    /// is, which the startup conflict dialog reads.
    /// </summary>
    [Fact]
    public void LargeSaveUploadedInParts_IsCachedAsTheCloudCopy()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(SavePaths.GetSavesDirectory(root));
        SaveFileWriter.WriteGameSave(SavePaths.Manual(root), $$"""{"version":1,"saveLabel":"{{new string('x', 600_000)}}"}""");
        using var site = SignedInWithSite(root, request => request.EndsWith("upload/init") ? """{"uploadId":"u1","partSize":524288}""" : "{}", out var requests);

        var provider = new RemoteCloudSaveProvider(new FoundationAccountService(root), root, encryptionEnabled: false);
        Assert.True(provider.TryUpload("0", SavePaths.Manual(root)));

        Assert.Contains("POST /api/game/cloud/slots/0/upload/u1/complete", requests);
        Assert.Equal(SaveFileWriter.ReadGameSave(SavePaths.Manual(root)), File.ReadAllText(Path.Combine(root, "CloudCache", "slot_0.json")));
    }

    /// <summary>A signed-in game root whose site is a loopback listener that answers each request.</summary>
    internal static HttpListener SignedInWithSite(string root, Func<string, string> answer, out List<string> requests)
    {
        var site = WithSite(root, answer, out requests);
        new AccountSessionStore(root).Save(Session(DateTime.UtcNow.AddHours(1)));
        return site;
    }

    /// <summary>A game root whose site is a loopback listener that answers each "METHOD /path" request.</summary>
    internal static HttpListener WithSite(string root, Func<string, string> answer, out List<string> requests)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var site = new HttpListener();
        site.Prefixes.Add($"http://127.0.0.1:{port}/");
        site.Start();
        Directory.CreateDirectory(Path.Combine(root, "meta"));
        File.WriteAllText(Path.Combine(root, "meta", "site_config.json"), $$"""{"siteBaseUrl": "http://127.0.0.1:{{port}}"}""");
        var seen = requests = [];
        _ = Task.Run(async () =>
        {
            while (site.IsListening)
            {
                var context = await site.GetContextAsync();
                var request = $"{context.Request.HttpMethod} {context.Request.Url!.AbsolutePath}";
                lock (seen) seen.Add(request);
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer(request)));
                context.Response.Close();
            }
        });
        return site;
    }

    internal static async Task WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(100);
    }

    private static AccountSession Session(DateTime expires) => new()
    {
        Token = "tok", ExpiresAtUtc = expires, UserId = "u1", Username = "alice", DisplayName = "Alice"
    };
}
