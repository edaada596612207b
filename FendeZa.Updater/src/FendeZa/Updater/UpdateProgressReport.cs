/*
 * One progress snapshot: stage text, bytes received, total (null if unknown) and average speed.
 */
namespace FendeZa.Updater
{
    internal sealed class UpdateProgressReport
    {
        public string Stage { get; set; }
        public long BytesReceived { get; set; }
        public long? TotalBytes { get; set; }
        public double BytesPerSecond { get; set; }
    }
}
