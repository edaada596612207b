/*
 * Uploads a save slot in parts when its UTF-8 size exceeds 524,288 bytes. An init call returns an
 * upload id and a part size. Each part is then sent as Base64 JSON with up to three attempts, and
 * a complete call attaches the extras. TryUpload blocks on each API task and returns false both
 * for content small enough for a single upload and for any failure, so callers that need to tell
 * these apart should check ShouldUseChunked first.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace FendeZa.Platform.Account;

/// <summary>大存档分片上传（>512KB），与官网 .../upload/init、parts、complete 接口配合。</summary>
public sealed class ChunkedCloudUploader
{
    private readonly FoundationAccountService _account;
    private readonly string _gameRoot;
    private const int ChunkThreshold = 524288;
    private const int MaxRetries = 3;

    public ChunkedCloudUploader(FoundationAccountService account, string gameRoot)
    {
        _account = account;
        _gameRoot = gameRoot;
    }

    public bool ShouldUseChunked(string content) =>
        Encoding.UTF8.GetByteCount(content) > ChunkThreshold;

    public bool TryUpload(string slotKey, string content, UploadExtras extras)
    {
        if (!ShouldUseChunked(content))
            return false;

        var bytes = Encoding.UTF8.GetBytes(content);
        try
        {
            var init = _account.Api.PostJsonAsync<InitResponse>(
                $"/api/game/cloud/slots/{slotKey}/upload/init",
                new { totalSize = bytes.Length },
                CancellationToken.None).GetAwaiter().GetResult();

            // A missing upload id or a non-positive part size aborts before any part is sent. The
            // size check also keeps the division below from dividing by zero.
            if (init?.UploadId is null || init.PartSize <= 0)
                return false;

            var partSize = init.PartSize;
            // Ceiling division: 1,200,000 bytes with a part size of 524,288 gives (1,200,000 +
            // 524,287) / 524,288 = 3 parts, and the last part holds 1,200,000 − 1,048,576 =
            // 151,424 bytes.
            var totalParts = (bytes.Length + partSize - 1) / partSize;
            // Part numbers are 1-based, matching the part number in the URL.
            for (var part = 1; part <= totalParts; part++)
            {
                var offset = (part - 1) * partSize;
                var take = Math.Min(partSize, bytes.Length - offset);
                var chunk = bytes.AsSpan(offset, take).ToArray();
                var bodyBase64 = Convert.ToBase64String(chunk);
                if (!UploadPartWithRetry(slotKey, init.UploadId!, part, bodyBase64))
                    return false;
            }

            var payload = BuildCompletePayload(extras);
            // The complete response is discarded. Getting past this call without an exception
            // counts as success.
            _ = _account.Api.PostJsonAsync<CompleteResponse>(
                $"/api/game/cloud/slots/{slotKey}/upload/{init.UploadId}/complete",
                payload,
                CancellationToken.None).GetAwaiter().GetResult();

            // The meta/upload_state_{slotKey}.json file is removed only after the complete call
            // succeeds.
            ClearUploadState(slotKey);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private bool UploadPartWithRetry(string slotKey, string uploadId, int partNumber, string bodyBase64)
    {
        for (var attempt = 0; attempt < MaxRetries; attempt++)
        {
            try
            {
                _ = _account.Api.PutJsonAsync<object>(
                    $"/api/game/cloud/slots/{slotKey}/upload/{uploadId}/parts/{partNumber}",
                    new { body = bodyBase64 },
                    CancellationToken.None).GetAwaiter().GetResult();
                return true;
            }
            catch when (attempt < MaxRetries - 1)
            {
                // Waits 200 ms after the first failure and 400 ms after the second.
                Thread.Sleep(200 * (attempt + 1));
            }
        }

        return false;
    }

    private static object BuildCompletePayload(UploadExtras extras) => new
    {
        thumbnailBase64 = extras.ThumbnailBase64,
        displayName = extras.DisplayName,
        clientPlatform = extras.ClientPlatform,
        gameVersion = extras.GameVersion,
        meta = extras.Meta
    };

    private void ClearUploadState(string slotKey)
    {
        var path = System.IO.Path.Combine(_gameRoot, "meta", $"upload_state_{slotKey}.json");
        if (System.IO.File.Exists(path))
            System.IO.File.Delete(path);
    }

    private sealed class InitResponse
    {
        public string? UploadId { get; set; }
        public int PartSize { get; set; }
    }

    private sealed class CompleteResponse
    {
        public object? Slot { get; set; }
    }
}
