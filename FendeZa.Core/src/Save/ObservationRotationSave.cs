/*
 * Observation rotation for one room and SCP: nullable current and override observer Guids, shift
 * end and vacancy minutes, and a last alert minute.
 */
using System;

namespace FendeZa.Core.Save;

public sealed class ObservationRotationSave
{
    public Guid RoomId { get; set; }
    public string ScpId { get; set; } = "";
    public Guid? CurrentObserverId { get; set; }
    public long ShiftEndsAtMinute { get; set; }
    public Guid? ManualOverrideObserverId { get; set; }
    public long VacancySinceMinute { get; set; }
    /// <summary>
    /// Starts at -1 rather than 0.
    /// </summary>
    public long LastAlertMinute { get; set; } = -1;
}
