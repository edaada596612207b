/*
 * Holds the state of one ongoing task force deployment. Identity and mission parameters use init,
 * so they are fixed once the object is built, while phase, timers, accumulators and vehicle flags
 * use set and can change as the deployment runs.
 */
namespace FendeZa.Core.Mtf;

/// <summary>进行中的特遣队外勤。</summary>
public sealed class ActiveMtfDeployment
{
    /// <summary>
    /// A new Guid is generated for each instance unless an object initializer supplies one.
    /// </summary>
    public Guid DeploymentId { get; init; } = Guid.NewGuid();
    public required Guid SquadId { get; init; }
    public required string ScpDefinitionId { get; init; }
    public Guid? TargetRoomId { get; init; }
    public float HoldSeconds { get; set; }
    public bool IsRecallMission { get; init; }
    public MtfMissionKind MissionKind { get; init; }
    public long RescueDeadlineMinute { get; init; }
    public List<Guid> TrappedPersonIds { get; init; } = [];
    public float CoordinatedBonus { get; set; }
    public bool IsCoordinatedMission { get; init; }
    public MtfDeploymentPhase Phase { get; set; }
    public float EntryDelayRemainingSeconds { get; set; }
    public long DeploymentStartedMinute { get; set; }
    public float SustainedAmmoAccumulator { get; set; }
    public float FriendlyFireCheckAccumulator { get; set; }
    public bool UseVehicle { get; set; }
    public bool VehicleAttentionApplied { get; set; }
    public bool VehicleSurfaceAttentionApplied { get; set; }
}
