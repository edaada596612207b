/*
 * Stores one ongoing recontainment: the SCP definition, the target room and a hold time in
 * seconds.
 */
namespace FendeZa.Core.Save;

public sealed class ActiveRecontainmentSave
{
    public string ScpDefinitionId { get; set; } = "";
    public Guid TargetRoomId { get; set; }
    public float HoldSeconds { get; set; }
}
