/*
 * Gates construction of containment rooms on the deep heavy-containment zone behind a timed
 * engineering assessment, and damages deep structures at random while that assessment is missing.
 * CanStartAssessment checks the prerequisite tech, the in-progress flag, the assessed-key set and
 * staffing. TryStartAssessment then sets the in-progress flag and a fixed completion minute on
 * GameWorld. Update finishes the assessment by adding the zone key to DeepStructuralAssessedKeys.
 * UpdateSubsidenceRisk reads that same key once per game day and, while it is absent, may hand one
 * deep structure to TriggerSubsidence.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Deep HCZ expansion requires a completed engineering assessment (prerequisite tech) before construction.
/// If neglected, random subsidence damages existing deep facilities.
/// </summary>
public static class DeepStructuralAssessmentSystem
{
    /// <summary>
    /// 48 hours expressed in game minutes (2880), the fixed span between starting and the earliest
    /// possible completion.
    /// </summary>
    private const long AssessmentDurationMinutes = 48 * 60;
    private const float EngineerProximity = 200f;

    public static bool IsAssessed(GameWorld world, SiteFloor floor, SiteZone zone)
        => world.DeepStructuralAssessedKeys.Contains(TopologyHelper.BuildDeepStructuralKey(floor, zone));

    /// <summary>
    /// Returns false for a null definition, any other floor or zone, and any room without the
    /// Containment tag.
    /// </summary>
    public static bool RequiresAssessment(SiteFloor floor, SiteZone zone, RoomDefinition? def)
        => floor == SiteFloor.Deep && zone == SiteZone.HeavyContainment
           && def is { Tags: var tags } && tags.HasFlag(RoomTags.Containment);

    public static (bool Ok, string? Message) CanStartAssessment(GameWorld world)
    {
        if (!world.UnlockedTechs.Contains("tech.deep.foundation"))
            return (false, "需先完成「深层承压评估」科研。");
        if (world.DeepStructuralAssessmentInProgress)
            return (false, "承重评估已在进行中。");
        if (IsAssessed(world, SiteFloor.Deep, SiteZone.HeavyContainment))
            return (false, "深层 HCZ 已完成承重评估。");
        // Starting only needs one non-evacuated engineer anywhere on site; Update separately
        // requires a working one on the deep floor before it will finish.
        if (!world.Personnel.Any(p => p.Type == PersonnelType.Engineer && !p.Evacuated))
            return (false, "需要至少一名在编工程师。");
        return (true, null);
    }

    public static bool TryStartAssessment(GameWorld world)
    {
        var (ok, msg) = CanStartAssessment(world);
        if (!ok)
        {
            if (msg is not null)
                world.AddEvent("深层承压", msg, FendeZa.Core.Events.GameEventSeverity.Warning);
            return false;
        }

        world.DeepStructuralAssessmentInProgress = true;
        // The deadline is fixed here and never pushed back, so time keeps counting while no
        // engineer is present; absence only blocks the completion check itself.
        world.DeepStructuralAssessmentCompleteAtMinute = world.GameMinute + AssessmentDurationMinutes;
        world.AddEvent("深层承压",
            $"深层 HCZ 承重评估已启动，需工程师驻场 {ConstructionSystem.FormatDuration((int)AssessmentDurationMinutes)}。");
        return true;
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (!world.DeepStructuralAssessmentInProgress)
            return;

        // Evaluated on every tick while in progress, but it only gates the completion step below;
        // it does not pause or extend the countdown.
        bool engineerPresent = world.Personnel.Count(p =>
            p.Type == PersonnelType.Engineer &&
            p.State == Personnel.PersonnelState.Working &&
            p.Floor == SiteFloor.Deep &&
            !p.Evacuated) >= 1;

        if (!engineerPresent)
            return;

        // Example: started at minute 1000, so the deadline is 3880; completion happens on the
        // first tick at or after 3880 that has a working deep-floor engineer.
        if (world.GameMinute >= world.DeepStructuralAssessmentCompleteAtMinute)
        {
            world.DeepStructuralAssessmentInProgress = false;
            // Once this key is present, IsAssessed and UpdateSubsidenceRisk treat the deep HCZ as
            // safe, and CanStartAssessment refuses any new run.
            world.DeepStructuralAssessedKeys.Add(
                TopologyHelper.BuildDeepStructuralKey(SiteFloor.Deep, SiteZone.HeavyContainment));
            world.AddEvent("深层承压", "深层 HCZ 承重评估完成，可安全开展深层扩建。");
            AuditSystem.AdjustRating(world, 2, "完成深层结构合规评估");
        }
    }

    public static void UpdateSubsidenceRisk(GameWorld world, Random rng)
    {
        // Rolls only on ticks whose GameMinute lands exactly on a multiple of 1440, so there is at
        // most one roll per game day.
        if (world.GameMinute % 1440 != 0)
            return;
        if (IsAssessed(world, SiteFloor.Deep, SiteZone.HeavyContainment))
            return;

        // Risk exists only if at least one deep HCZ room is still being built or carries the
        // Containment tag.
        bool hasDeepFacility = world.GetAllRoomsWithFloor().Any(p =>
            p.Floor == SiteFloor.Deep &&
            world.Site.GetZoneMap(p.Floor).GetRoomZone(p.Room) == SiteZone.HeavyContainment &&
            (p.Room.IsUnderConstruction || p.Room.TagsContainment(world.RoomRegistry)));

        // NextDouble returns a value in [0,1), so subsidence fires on roughly 15% of the eligible
        // daily rolls.
        if (!hasDeepFacility || rng.NextDouble() > 0.15)
            return;

        TriggerSubsidence(world, rng);
    }

    private static void TriggerSubsidence(GameWorld world, Random rng)
    {
        // Keeps finished structures and those flagged under construction whose kind is still None,
        // so one already carrying a construction job is not picked again.
        var deepStructures = world.Site.GetMap(SiteFloor.Deep).Structures
            .Where(s => !s.IsUnderConstruction || s.ConstructionKind == ConstructionKind.None)
            .ToList();
        if (deepStructures.Count == 0)
            return;

        var target = deepStructures[rng.Next(deepStructures.Count)];
        // The target becomes a new-build job with 720 minutes (12 hours) of work and its progress
        // reset to zero, so engineers must redo it.
        target.ConstructionKind = ConstructionKind.NewBuild;
        target.WorkRequiredMinutes = 720;
        target.WorkDoneMinutes = 0;

        AuditSystem.AdjustRating(world, -4, "深层结构沉降");
        var name = world.RoomRegistry.GetRoom(target.DefinitionId)?.Name ?? "设施";
        world.AddEvent("结构沉降", $"深层 {name} 发生结构沉降，须工程师抢修。", FendeZa.Core.Events.GameEventSeverity.Warning);
        // The mail id embeds the game minute, which stays unique because subsidence fires at most
        // once per day boundary.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.subsidence.{world.GameMinute}",
            Sender = "站点安保部",
            Subject = "深层结构沉降通报",
            Body = "未完成的深层 HCZ 承重评估导致随机结构损伤。请立即派遣工程组抢修，并完成承重评估流程。",
            GameMinute = world.GameMinute
        });
    }
}

/// <summary>
/// TagsContainment supports the subsidence scan: corridors never count, and a structure whose
/// definition is not found in the registry returns false.
/// </summary>
internal static class PlacedStructureTopologyExtensions
{
    public static bool TagsContainment(this PlacedStructure structure, RoomRegistry registry)
    {
        if (structure.IsCorridor)
            return false;
        var def = registry.GetRoom(structure.DefinitionId);
        return def is not null && def.Tags.HasFlag(RoomTags.Containment);
    }
}
