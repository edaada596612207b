/*
 * Moves each roaming SCP up through escalation stages 1 to 5. The triggers are days loose scaled
 * by difficulty, how many SCPs are loose at once, sector casualties, and being on the surface or
 * in the perimeter band. Every stage change sends a mail, raises the incident's peak and logs an
 * event. Stages 2, 4 and 5 also add site threat and start ethics, sector-fallen, surface and GOC
 * reactions. Stages only rise here, and a GOC joint-operation freeze blocks them entirely.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Goc;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Stage 1–5 escalation for loose SCPs.
/// </summary>
public static class BreachEscalationSystem
{
    private const long MinutesPerDay = 1440;

    public static void Update(GameWorld world)
    {
        int looseCount = ScpBreachQuery.CountRoamingEntities(world);
        if (looseCount == 0) return;

        // ToList fixes the set being looped over, since each stage trigger changes world state.
        foreach (var entity in ScpBreachQuery.GetRoamingEntities(world).ToList())
        {
            var scp = world.ScpRegistry.Get(entity.ScpDefinitionId);
            if (scp == null) continue;

            int daysLoose = GetLooseDays(world, entity);
            // Days are floored before scaling; e.g. 47 hours loose is 1 day, and with a 1.5
            // multiplier that gives 1.5, enough for stage 1 but not stage 2.
            float effectiveDays = daysLoose * DifficultyModifierSystem.GetBreachEscalationMultiplier(world);

            // The checks run in order inside one pass, so an entity can climb several stages at
            // once, each with its own mail. With three roaming SCPs, a freshly loose one skips
            // stage 1 and reaches stages 2 and 3 immediately.
            if (entity.EscalationStage < 1 && effectiveDays >= 1f)
                TriggerStage(world, entity, scp, stage: 1, daysLoose);

            if (entity.EscalationStage < 2 && (effectiveDays >= 2f || looseCount >= 2))
                TriggerStage(world, entity, scp, stage: 2, daysLoose);

            if (entity.EscalationStage < 3 && (effectiveDays >= 3f || looseCount >= 3))
                TriggerStage(world, entity, scp, stage: 3, daysLoose);

            if (entity.EscalationStage < 4 && (effectiveDays >= 4f || SectorFallenSystem.HasCasualtyThresholdInSector(world, entity)))
                TriggerStage(world, entity, scp, stage: 4, daysLoose, looseCount);

            // Stage 5 needs stage 4 first, which may have been reached a moment earlier in this
            // same pass.
            if (entity.EscalationStage < 5 && entity.EscalationStage >= 4
                && (entity.Floor == SiteFloor.Surface || PerimeterDefenseSystem.IsInPerimeterBand(world, entity)))
                TriggerStage(world, entity, scp, stage: 5, daysLoose, looseCount);
        }
    }

    public static int GetLooseDays(GameWorld world, ScpMapEntity entity)
    {
        if (!entity.IsLoose || entity.LooseSinceMinute < 0) return 0;
        // Integer division floors the result, e.g. 2,000 minutes is 1 day. A negative start means
        // no loose time is recorded, so the result is 0.
        return (int)((world.GameMinute - entity.LooseSinceMinute) / MinutesPerDay);
    }

    /// <summary>Required guards scales with threat level.</summary>
    public static int GetRequiredGuards(ScpDefinition scp) =>
        Math.Max(1, scp.ThreatLevel / 2);

    /// <summary>
    /// Emergency MTF unlocks as soon as any roaming SCP reaches stage 3.
    /// </summary>
    public static bool IsEmergencyMtfUnlocked(GameWorld world) =>
        ScpBreachQuery.GetRoamingEntities(world).Any(e => e.EscalationStage >= 3);

    /// <summary>
    /// Sets stage 2 directly instead of calling TriggerStage, so no mail, threat bonus, incident
    /// peak or event is produced.
    /// </summary>
    public static void OnSurfaceBreach(GameWorld world)
    {
        foreach (var entity in ScpBreachQuery.GetRoamingEntities(world).Where(e => e.Floor == SiteFloor.Surface))
            entity.EscalationStage = Math.Max(entity.EscalationStage, 2);
    }

    private static void TriggerStage(
        GameWorld world,
        ScpMapEntity entity,
        ScpDefinition scp,
        int stage,
        int daysLoose,
        int looseCount = 1)
    {
        // A frozen SCP keeps its stage and gets no effects, so later checks in Update can try
        // again without result.
        if (GocJointOperationSystem.IsStageFrozen(world, scp.Id))
            return;

        entity.EscalationStage = stage;
        BreachIncidentTracker.UpdatePeakEscalation(world, scp.Id, stage);
        // The stage and minute in the Id keep each escalation mail distinct.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.breach.escalation.{scp.Id}.{stage}.{world.GameMinute}",
            Sender = stage switch
            {
                1 => "站点安保部",
                2 => "伦理委员会",
                3 => "O5 议会",
                4 => "伦理委员会",
                _ => "O5 议会"
            },
            Subject = stage switch
            {
                1 => $"突破升级通报 — {scp.Name}",
                2 => $"伦理关注 — {scp.Name} 持续失控",
                3 => $"O5 紧急通报 — {scp.Name}",
                4 => $"区域沦陷预警 — {scp.Name}",
                _ => $"地表渗透 — {scp.Name}"
            },
            Body = NarrativeCatalog.FormatBreachEscalationMail(scp.Name, stage, daysLoose),
            GameMinute = world.GameMinute
        });

        // Stages 2 and 4 each add one site threat and open an accountability case. Stage 4 also
        // marks the entity's current sector as fallen.
        if (stage == 2)
        {
            world.SiteThreatBonus += 1;
            EthicsSystem.OpenBreachAccountability(world, scp.Name, scp.Id, daysLoose);
        }
        if (stage == 4)
        {
            world.SiteThreatBonus += 1;
            var sectorKey = SectorHelper.BuildSectorKey(world, entity.Floor, entity.PosX, entity.PosY);
            SectorFallenSystem.MarkSectorFallen(world, sectorKey, scp.Name);
            EthicsSystem.OpenBreachAccountability(world, scp.Name, scp.Id, daysLoose);
        }
        if (stage == 5)
        {
            world.SiteThreatBonus += 1;
            SurfaceDisguiseSystem.OnSurfaceLooseScp(world);
            world.SatelliteAttention += 12f;
            CivilianCasualtySystem.OnEscalationStage5(world);
        }

        // High-threat SCPs at stage 4 or above also notify the GOC observer.
        if (stage >= 4 && scp.ThreatLevel >= 5)
            GocObserverSystem.OnHighThreatStageEscalation(world, stage);

        if (stage >= 4)
            GocObserverSystem.OnStage4BreachDuringObservation(world);

        if (stage >= 3)
            GocJointOperationSystem.OnEscalationStage(world, entity, stage);

        // The loose count shown at stage 5 is real only because stage 4 and 5 calls pass it, while
        // the others default to 1. Stages 1 and 2 are Warnings and higher stages are Critical.
        world.AddEvent("突破升级", stage >= 5
            ? $"阶段 {stage}：{scp.Name} 地表渗透升级（{looseCount} 处同时失控）。"
            : stage >= 4
            ? $"阶段 {stage}：{scp.Name} 所在区域沦陷。"
            : $"阶段 {stage}：{scp.Name} 已失控 {daysLoose} 天。",
            stage switch
            {
                1 or 2 => GameEventSeverity.Warning,
                _ => GameEventSeverity.Critical
            },
            GameEventCategory.Breach);
    }
}
