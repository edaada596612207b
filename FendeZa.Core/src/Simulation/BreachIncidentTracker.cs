/*
 * Opens an incident record when a breach starts and updates its peak stage and casualties while it
 * is active. On resolution, it closes the record, moves it to the front of a 20-entry archive and
 * passes it to the post-mortem, sample recovery, ethics review, recontain and export handlers.
 * Active records are keyed by SCP id, so each SCP has at most one active incident.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Goc;

namespace FendeZa.Core.Simulation;

/// <summary>Starts and resolves breach incident arcs. Coordinator system.</summary>
public static class BreachIncidentTracker
{
    public static void OnBreachStarted(GameWorld world, PlacedStructure room, string scpId, ScpDefinition scp, decimal fineAmount)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var sectorKey = SectorHelper.BuildSectorKeyForStructure(world, room, floor);

        var record = new BreachIncidentRecord
        {
            IncidentId = Guid.NewGuid(),
            ScpId = scpId,
            RoomId = room.InstanceId,
            StartedMinute = world.GameMinute,
            PeakEscalationStage = 0,
            FineAmount = fineAmount,
            SectorKey = sectorKey,
            ScpName = scp.Name
        };

        // A new breach of the same SCP replaces the active record without archiving the old one.
        world.ActiveBreachIncidents[scpId] = record;
        DailyChallengeSystem.OnBreachRecorded(world);
    }

    public static void UpdatePeakEscalation(GameWorld world, string scpId, int stage)
    {
        // Calls for an SCP with no active incident are ignored.
        if (!world.ActiveBreachIncidents.TryGetValue(scpId, out var record)) return;
        record.PeakEscalationStage = Math.Max(record.PeakEscalationStage, stage);
    }

    public static void RegisterCasualty(GameWorld world, string scpId)
    {
        if (!world.ActiveBreachIncidents.TryGetValue(scpId, out var record)) return;
        record.StaffCasualties++;
    }

    public static void OnBreachResolved(GameWorld world, string scpId, System.Guid roomId,
        BreachResolutionMethod method)
    {
        // A record already closed everywhere is not found, so a repeated resolution does nothing.
        if (!world.ActiveBreachIncidents.TryGetValue(scpId, out var record))
        {
            // Fallback: use the latest unclosed archived record for this SCP.
            record = world.BreachIncidentArchive.LastOrDefault(r => r.ScpId == scpId && !r.IsClosed);
            if (record is null) return;
        }

        record.EndedMinute = world.GameMinute;
        record.ResolutionMethod = method;
        record.IsClosed = true;

        // Sync peak from live entity (may have changed since the stage update).
        var entity = world.ScpEntities.FirstOrDefault(e => e.ScpDefinitionId == scpId);
        if (entity is not null)
            record.PeakEscalationStage = Math.Max(record.PeakEscalationStage, entity.EscalationStage);

        world.ActiveBreachIncidents.Remove(scpId);
        // The newest record goes first, so when the count passes 20 the oldest, at the end, is
        // dropped.
        world.BreachIncidentArchive.Insert(0, record);
        if (world.BreachIncidentArchive.Count > 20)
            world.BreachIncidentArchive.RemoveAt(world.BreachIncidentArchive.Count - 1);

        // The handlers run after archiving, so they see the closed record with its end minute and
        // final peak.
        IncidentNarrative.SendPostMortemReport(world, record);
        ReverseEngineeringSystem.TryRecoverSampleFromIncident(world, record);
        EthicsSystem.OpenPostBreachReviewCase(world, record);
        ScpRecontainFailureSystem.OnRecontainSuccess(world,scpId);
        BreachIncidentExportService.TryExport(world, record);
    }
}
