/*
 * Holds one in-progress MTF deployment for saving, as a mutable property bag with no logic.
 * Enum-backed fields are kept as member-name strings, so a new instance starts in the Staging
 * phase of a Recall mission.
 */
namespace FendeZa.Core.Save;

public sealed class ActiveMtfDeploymentSave
{
    public Guid DeploymentId { get; set; }
    public Guid SquadId { get; set; }
    public string ScpDefinitionId { get; set; } = "";
    /// <summary>
    /// The default comes from nameof, so the stored text always matches the enum member's current
    /// name in code.
    /// </summary>
    public string MissionKind { get; set; } = nameof(Mtf.MtfMissionKind.Recall);
    public Guid? TargetRoomId { get; set; }
    public List<Guid> TrappedPersonIds { get; set; } = new();
    public string Phase { get; set; } = nameof(Mtf.MtfDeploymentPhase.Staging);
    public float HoldSeconds { get; set; }
    public bool IsRecallMission { get; set; }
    public long RescueDeadlineMinute { get; set; }
    public float CoordinatedBonus { get; set; }
    public bool IsCoordinatedMission { get; set; }
    public float EntryDelayRemainingSeconds { get; set; }
    public long DeploymentStartedMinute { get; set; }
    public float SustainedAmmoAccumulator { get; set; }
    public float FriendlyFireCheckAccumulator { get; set; }
    public bool UseVehicle { get; set; }
    public bool VehicleAttentionApplied { get; set; }
    public bool VehicleSurfaceAttentionApplied { get; set; }
}
