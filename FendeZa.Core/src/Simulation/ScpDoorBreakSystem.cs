/*
 * Lets an enraged door-breaking anomaly force open a passage. ShouldBreakDoors gates it, and
 * TryForceBreakPassage routes the break to the checkpoint or gate door system, logs a critical
 * event and lowers the audit rating.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

public static class ScpDoorBreakSystem
{
    public static bool ShouldBreakDoors(ScpMapEntity entity, ScpDefinition scp)
        => scp.MovementKind == ScpMovementKind.CalmEnrageBreaker
           && entity.MovementPhase == ScpMovementPhase.Enraged
           && (scp.BreaksDoorsWhenEnraged || scp.Id == "scp-096");

    public static bool TryForceBreakPassage(
        GameWorld world,
        ScpMapEntity entity,
        ScpDefinition scp,
        Guid passageId)
    {
        if (!ShouldBreakDoors(entity, scp))
            return false;

        var gate = world.FindStructure(passageId);
        if (gate is null)
            return false;

        if (CheckpointPlacementHelper.IsCheckpoint(gate))
            CheckpointDoorSystem.ForceBreakOpen(passageId);
        else
            GateDoorSystem.ForceBreakOpen(passageId);

        // Falls back to a fixed label when the structure's room definition is unknown. The event
        // and the 6-point rating loss come with every call that gets this far.
        var label = world.RoomRegistry.GetRoom(gate.DefinitionId)?.Name ?? "门禁";
        world.AddEvent("门禁损毁", $"{scp.Name} 狂暴中撕裂 {label}。", GameEventSeverity.Critical);
        AuditSystem.AdjustRating(world, -6, $"{scp.Name} 撕裂门禁");
        return true;
    }
}
