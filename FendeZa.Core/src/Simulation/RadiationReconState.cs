/*
 * Holds recon progress: an optional active squad id and sector key, a completion minute, an
 * intro-mail flag, a queue of pending sector keys and retry counts per key.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

public sealed class RadiationReconState
{
    public Guid? ActiveSquadId { get; set; }
    public string? ActiveSectorKey { get; set; }
    public long CompleteAtMinute { get; set; }
    public bool IntroMailSent { get; set; }
    public List<string> PendingSectorKeys { get; } = new();
    /// <summary>
    /// Keys are compared ordinally, so case matters.
    /// </summary>
    public Dictionary<string, int> SectorRetryCount { get; } = new(StringComparer.Ordinal);

    public void Reset()
    {
        // Collections are cleared in place, because they are get-only and the same instances are
        // kept.
        PendingSectorKeys.Clear();
        SectorRetryCount.Clear();
        ActiveSquadId = null;
        ActiveSectorKey = null;
        CompleteAtMinute = 0;
        IntroMailSent = false;
    }
}
