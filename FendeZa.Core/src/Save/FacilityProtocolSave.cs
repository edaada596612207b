/*
 * Saved protocol state: active and evacuation flags, trigger text starting as None, countdown and
 * cooldown minutes, and a list of evacuated staff Guids.
 */
using System.Collections.Generic;

namespace FendeZa.Core.Save;

public sealed class FacilityProtocolSave
{
    public bool Active { get; set; }
    public string Trigger { get; set; } = "None";
    public long CountdownEndMinute { get; set; }
    public long ManualCooldownUntil { get; set; }
    public bool EvacuationActive { get; set; }
    /// <summary>
    /// Starts as an empty list, not null.
    /// </summary>
    public List<System.Guid> EvacuatedStaffIds { get; set; } = new();
}
