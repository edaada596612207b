/*
 * Saved state of one SCP instance: definition id and optional pack, floor and position with a move
 * target, loose and stasis flags, escalation and timer minutes, optional room, hunt and witness
 * Guids, two float cooldowns and a movement trail.
 */
using System.Collections.Generic;

namespace FendeZa.Core.Save;

public sealed class ScpEntitySave
{
    public System.Guid InstanceId { get; set; }
    public System.Guid? PackId { get; set; }
    public string ScpDefinitionId { get; set; } = "";
    public int Floor { get; set; } = 1;
    public float PosX { get; set; }
    public float PosY { get; set; }
    public float TargetX { get; set; }
    public float TargetY { get; set; }
    public bool IsLoose { get; set; }
    public bool IsChemStasis { get; set; }
    public long LooseSinceMinute { get; set; }
    public long BreachChaosUntilMinute { get; set; }

    public int EscalationStage { get; set; }
    public System.Guid? ContainmentRoomId { get; set; }
    public System.Guid? HuntTargetPersonId { get; set; }
    public int MovementPhase { get; set; }
    public long EnragedUntilMinute { get; set; }
    public long DistressUntilMinute { get; set; }
    public System.Guid? PrimaryWitnessId { get; set; }
    public System.Guid? SecondaryWitnessId { get; set; }
    public float TeleportCooldown { get; set; }
    public float ErraticCooldown { get; set; }
    /// <summary>
    /// The trail is two coordinate lists plus a separate count; nothing here keeps their lengths
    /// equal or ties TrailCount to them.
    /// </summary>
    public List<float> TrailX { get; set; } = new();
    public List<float> TrailY { get; set; } = new();
    public int TrailCount { get; set; }
}
