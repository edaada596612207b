/*
 * Optional metadata sent with the complete call of a chunked upload. ChunkedCloudUploader copies
 * these fields into that payload unchanged.
 */
using System.Collections.Generic;

namespace FendeZa.Platform.Account;

public sealed class UploadExtras
{
    public string? ThumbnailBase64 { get; init; }
    public string? DisplayName { get; init; }
    public string? ClientPlatform { get; init; }
    public string? GameVersion { get; init; }
    public UploadMeta? Meta { get; init; }
}

public sealed class UploadMeta
{
    public int GameDay { get; init; }
    public int AuditRating { get; init; }
    public int ScpCount { get; init; }
    public string? SaveLabel { get; init; }
    public List<string>? ModList { get; init; }
    /// <summary>
    /// A plain string whose format is not checked in this code.
    /// </summary>
    public string? SavedAtUtc { get; init; }
}
