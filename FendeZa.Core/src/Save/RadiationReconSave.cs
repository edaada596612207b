/*
 * Recon queue state: pending sector keys, an optional active squad and sector, a completion
 * minute, per-sector retry counts and an intro mail flag.
 */
using System;
using System.Collections.Generic;

namespace FendeZa.Core.Save;

public sealed class RadiationReconSave
{
    public List<string> PendingSectorKeys { get; set; } = new();
    public Guid? ActiveSquadId { get; set; }
    public string? ActiveSectorKey { get; set; }
    public long CompleteAtMinute { get; set; }
    /// <summary>
    /// The ordinal comparer makes keys match only by exact characters and case, so "A1" and "a1"
    /// are two entries.
    /// </summary>
    public Dictionary<string, int> SectorRetryCount { get; set; } = new(StringComparer.Ordinal);
    public bool IntroMailSent { get; set; }
}
