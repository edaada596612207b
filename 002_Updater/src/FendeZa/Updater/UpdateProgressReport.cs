namespace FendeZa.Updater
{
    /// <summary>
    /// Snapshot of one progress update; TotalBytes is null while the download size is unknown.
    /// </summary>
    internal sealed class UpdateProgressReport
    {
        public required string Stage { get; init; }
        public long BytesReceived { get; init; }
        public long? TotalBytes { get; init; }
        public double BytesPerSecond { get; init; }
    }
}
