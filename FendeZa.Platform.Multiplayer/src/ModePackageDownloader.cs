/*
 * Defines the progress and result shapes for mode package downloads: a snapshot of file and byte
 * counts overall and for the current file, and an outcome holding an error and the paths that
 * failed.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using FendeZa.Platform.Account;

namespace FendeZa.Platform.Multiplayer;

public sealed class DownloadProgressReport
{
    public int TotalFiles { get; init; }

    public int CompletedFiles { get; init; }

    public long TotalBytes { get; init; }

    public long DownloadedBytes { get; init; }

    public long CurrentFileBytes { get; init; }

    public long? CurrentFileTotalBytes { get; init; }

    public string? CurrentFilePath { get; init; }

    public string? CurrentFileStatus { get; init; }

    /// <summary>
    /// Defaults to an empty array, so readers need no null check unless a caller sets null.
    /// </summary>
    public IReadOnlyList<string> FailedFiles { get; init; } = Array.Empty<string>();
}

public sealed class ModePackageDownloadResult
{
    public bool Ok { get; init; }

    public string? Error { get; init; }

    public IReadOnlyList<string> FailedFiles { get; init; } = Array.Empty<string>();
}
