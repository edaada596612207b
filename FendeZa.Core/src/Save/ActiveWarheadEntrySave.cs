/*
 * Plain data holder with no logic for one warhead entry: a silo room Guid, a type kept as text, a
 * countdown end minute, optional target ids and a detonated flag.
 */
using System;

namespace FendeZa.Core.Save;

public sealed class ActiveWarheadEntrySave
{
    public Guid SiloRoomId { get; set; }
    public string Type { get; set; } = "Alpha";
    public long CountdownEndMinute { get; set; }
    public string? TargetScpId { get; set; }
    public string? TargetSectorKey { get; set; }
    public bool Detonated { get; set; }
}
