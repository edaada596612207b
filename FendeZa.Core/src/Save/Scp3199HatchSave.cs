/*
 * Plain serializable record whose OriginSectorKey and OriginRoomId start null.
 */
using System;

namespace FendeZa.Core.Save;

public sealed class Scp3199HatchSave
{
    public string OriginSectorKey { get; set; }
    public Guid? OriginRoomId { get; set; }
    public int ActiveJuvenileCount { get; set; }
    public bool HatchAlertSent { get; set; }
}
