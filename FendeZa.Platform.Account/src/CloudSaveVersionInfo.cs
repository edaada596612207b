/*
 * Holds one server-side version of a cloud save slot, as ListVersions returns it for picking a
 * version to restore.
 */
namespace FendeZa.Platform.Account;

public sealed class CloudSaveVersionInfo
{
    public required string Id { get; init; }
    public DateTime SavedAtUtc { get; init; }
    public int GameDay { get; init; }
    public int AuditRating { get; init; }
    public int ScpCount { get; init; }
    public bool IsEncrypted { get; init; }
}
